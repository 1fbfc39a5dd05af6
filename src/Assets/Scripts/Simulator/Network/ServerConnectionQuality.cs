/*
 * Measures link quality to the server by sending a connection-quality request at most every
 * quarter second from Update and logging each reply into a 24-slot ring buffer through
 * NotifyUpdateFromNetwork. Each started Update recomputes round-trip statistics over the logged
 * replies and sets CurrentQualityType from the time since the last reply. Start must be called
 * first; until then Update does nothing and GetLagInfo returns an empty string. ServerConnection
 * creates it, subscribes NotifyUpdateFromNetwork to its quality-update event and calls Update
 * after each send pass.
 */
using System;
using System.Text;
using Zeus;
using log4net;

namespace Assets.Scripts.Simulator.Network
{
    public class ServerConnectionQuality
    {
        private static ILog logger = LogManager.GetLogger( typeof( ServerConnectionQuality ) );

        /// <summary>
        /// A DateTime tick is 100 ns, so 2,500,000 ticks is 0.25 s between quality requests.
        /// </summary>
        private static readonly long tickFreq = 2500000;

        /// <summary>
        /// Listed from best to worst; GetCurrentQuality picks one from the seconds elapsed since
        /// the last reply.
        /// </summary>
        public enum QualityType
        {
            Okay,
            Slow,
            Bad,
            Critical
        }
        /// <summary>
        /// Stays at the default Okay until the first Update after Start.
        /// </summary>
        public QualityType CurrentQualityType { get; private set; }

        private readonly ServerConnection connection;

        private long currentReference;
        private long lastRequest;
        /// <summary>
        /// Server-minus-client clock estimate in milliseconds, recomputed by
        /// predictServerClientOffset before each new request.
        /// </summary>
        private long ServerClientOffset;

        private bool IsStarted;

        /// <summary>
        /// Ring of the 24 most recent replies; slots are null until first written, and every
        /// aggregation skips null slots.
        /// </summary>
        private LagEntry[] responseLog = new LagEntry[24];
        /// <summary>
        /// Increments on every reply without wrapping; mod turns it into a slot index from 0 to 23.
        /// </summary>
        private int responseLogPtr;

        /// <summary>
        /// Goes up by one per request and down by one per reply; the connection's OnSynchronised
        /// event sets it back to zero.
        /// </summary>
        private int outstandingResponses;

        #region Lag Info
        /// <summary>
        /// Statistics in milliseconds, rebuilt from the ring on every started Update by
        /// UpdateLagInfo.
        /// </summary>
        private long rtt;
        private long rttMin;
        private long rttMax;
        private long down, up;
        /// <summary>
        /// count400 and count1000 count logged replies whose round trip exceeds 400 and 1000 ms.
        /// </summary>
        private int count, count400, count1000;

        private const int InterruptThresholdResponses = 5;

        /// <summary>
        /// Set by Start and by each reply; the quality thresholds below are measured in seconds
        /// from this moment.
        /// </summary>
        private DateTime lastResponseTime;
        private const double CriticalResponseThreshold = 6.0;
        private const double BadResponseThreshold = 2.0;
        private const double SlowResponseThreshold = 1.0;


        /// <summary>
        /// Set by UpdateLagInfo and read only by GetLagInfo to append the Lag or Slow tag.
        /// </summary>
        private bool isSlow;
        private bool isCriticalSlow;
        #endregion

        public ServerConnectionQuality( ServerConnection connection )
        {
            this.connection = connection;
            this.connection.OnSynchronised += () => { this.outstandingResponses = 0; };
        }

        public void Update()
        {
            if ( !IsStarted ) return;
            long now = DateTime.UtcNow.Ticks;
            // lastRequest starts at zero, so the first Update after Start sends a request right
            // away.
            if ( this.lastRequest + tickFreq < now )
            {
                lastRequest = now;
                this.connection.RequestConnectionQuality();
                
                // The offset is estimated from replies already logged, before the reply to this
                // request can arrive.
                predictServerClientOffset();
                this.outstandingResponses++;
            }
            UpdateLagInfo();

            this.CurrentQualityType = GetCurrentQuality();
        }

        private QualityType GetCurrentQuality()
        {
            // Example: 2.5 s since the last reply is not above 6.0 but is above 2.0, so the result
            // is Bad; exactly 2.0 s gives Slow, because every comparison is strict.
            var delay = DateTime.UtcNow - lastResponseTime;
            var seconds = delay.TotalSeconds;
            if ( seconds > CriticalResponseThreshold )
            {
                return QualityType.Critical;
            }
            if ( seconds > BadResponseThreshold )
            {
                return QualityType.Bad;
            }
            if ( seconds > SlowResponseThreshold )
            {
                return QualityType.Slow;
            }
            return QualityType.Okay;
        }

        public void NotifyUpdateFromNetwork( long requestTime, long responseTime )
        {
            // The first two arguments become sendTime and serverTime, and the local receive time
            // is the current tick count; LagEntry divides all three by 10000, turning ticks into
            // milliseconds.
            this.responseLog[mod( responseLogPtr++, responseLog.Length )] = new LagEntry( requestTime, responseTime, DateTime.UtcNow.Ticks );
            // Can go negative if replies arrive after OnSynchronised has set the counter to zero.
            this.outstandingResponses--;
            lastResponseTime = DateTime.UtcNow;
        }

        public void Start()
        {
            IsStarted = true;
            // Without this, lastResponseTime would still be DateTime.MinValue and the first Update
            // would report Critical.
            lastResponseTime = DateTime.UtcNow;
        }

        //--------------------------------------------------
        private void predictServerClientOffset()
        {
            long sum = 0;
            int count = 0;
            for ( int i = 0; i < responseLog.Length; ++i )
            {
                var record = responseLog[i];
                if ( record == null ) continue;
                count++;
                // Per entry this is the server time minus the midpoint of send and receive;
                // example: send 1000, server 1600, received 1200 gives (600 + 400) / 2 = 500.
                sum += ( ( record.serverTime - record.sendTime ) + ( record.serverTime - record.recievedTime ) ) / 2;
            }

            // The sum is averaged over the filled slots; an empty ring leaves the offset at 0.
            if ( count > 1 )
                sum /= count;

            this.ServerClientOffset = sum;
        }

        //--------------------------------------------------
        private void UpdateLagInfo()
        {
            rtt = 0;
            // rttMin starts at long.MaxValue, so it stays there while no reply has been logged.
            rttMin = long.MaxValue;
            rttMax = 0;
            down = up = 0;
            count = count400 = count1000 = 0;

            foreach ( var record in this.responseLog )
            {
                if ( record == null ) continue;
                count++;
                var curRtt = ( record.recievedTime - record.sendTime );
                rtt += curRtt;
                rttMax = Math.Max( rttMax, curRtt );
                rttMin = Math.Min( rttMin, curRtt );

                down += record.serverTime - record.sendTime;
                // down uses server minus send and up uses receive minus server; their sum equals
                // the round trip curRtt.
                up += record.recievedTime - record.serverTime;

                if ( curRtt > 400 )
                    count400++;
                if ( curRtt > 1000 )
                    count1000++;
            }

            // With exactly one entry the totals already equal that entry's values, so no division
            // is needed.
            if ( count > 1 )
            {
                rtt /= count;
                up /= count;
                down /= count;
            }


            // Example: six replies at 450 ms and none above 1000 ms set only isSlow, while a
            // single reply above 1000 ms sets both flags.
            if ( count1000 > 0 )
            {
                isSlow = true;
                isCriticalSlow = true;
            }
            else if ( count400 > 5 )
            {
                isSlow = true;
                isCriticalSlow = false;
            }
            else
            {
                isSlow = false;
                isCriticalSlow = false;
            }
        }

        public string GetLagInfo()
        {
            if ( !IsStarted )
                return string.Empty;

            var builder = new StringBuilder();
            if ( count > 1 )
            {
                builder.Append( "RTTCur: " );
                // responseLogPtr - 1 is the slot written most recently; mod maps index -1 to 23,
                // for example.
                var lastEntry = responseLog[mod( responseLogPtr - 1, responseLog.Length )];
                long curRtt = ( lastEntry.recievedTime - lastEntry.sendTime );
                builder.Append( curRtt );
            }

            builder.Append( " RTT: " );
            builder.Append( rtt );
            builder.Append( " RTTMin: " );
            // Prints long.MaxValue when no reply has been logged yet.
            builder.Append( rttMin );
            builder.Append( " RTTMax " );
            builder.Append( rttMax );
            builder.Append( " UP: " );
            builder.Append( up );
            builder.Append( " DOWN " );
            builder.Append( down );

            if ( isCriticalSlow )
            {
                builder.Append( " Lag! " );
            }
            else if ( isSlow )
            {
                builder.Append( " Slow! " );
            }
            return builder.ToString();
        }

        private int mod( int x, int m )
        {
            // C# % keeps the sign of x, so m is added and the remainder taken again; example:
            // mod(-1, 24) = (-1 % 24 + 24) % 24 = 23.
            return ( x % m + m ) % m;
        }

        /// <summary>
        /// One request/reply sample with all three times in milliseconds, because the constructor
        /// divides each tick value by 10000 ticks per millisecond.
        /// </summary>
        public class LagEntry
        {
            public long sendTime;
            public long serverTime;
            public long recievedTime;

            public LagEntry( long sendTime, long serverTime, long recievedTime )
            {
                this.sendTime = sendTime / 10000;
                this.serverTime = serverTime / 10000;
                this.recievedTime = recievedTime / 10000;
            }
        }
    }
}
