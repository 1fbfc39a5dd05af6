/*
 * Tests ServerConnection against a raw loopback socket that plays the server. Frames are built
 * here by hand as a 4-byte header followed by a FlatBuffers payload. The connection only reads and
 * writes when Update is called, so the test sends bytes, then polls Update until the expected
 * event has fired. It checks partial headers, several frames in one read, a corrupt frame, and
 * that outgoing requests wait for the next Update.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FlatBuffers;
using Xunit;
using Zeus.Messaging;

namespace Zeus.Tests.Messaging
{
    public class ServerConnectionTests
    {
        /// <summary>
        /// The header is the payload length, then the event ID, each a little-endian ushort from
        /// BinaryWriter. The casts keep only the low 16 bits, so payloads must be under 65536
        /// bytes.
        /// </summary>
        static byte[] Frame(int id, byte[] payload)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((ushort)payload.Length);
            writer.Write((ushort)id);
            writer.Write(payload);
            return stream.ToArray();
        }

        static void UpdateUntil(ServerConnection connection, Func<bool> done)
        {
            // Up to 200 rounds of 5 ms sleep followed by Update, which is roughly a second, before
            // the final check fails the test.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Thread.Sleep(5);
                connection.Update();
            }
            Assert.True(done());
        }

        [Fact]
        public void ReadsSplitAndJoinedFramesThenSendsTheQueue()
        {
            // Port 0 lets the operating system pick a free port, which is read back for
            // TryConnect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var connection = new ServerConnection();
            Faction faction = Faction.Unassigned;
            long requestTicks = 0;
            int synchronised = 0;
            connection.OnFactionAssigned += f => faction = f;
            connection.OnConnectionQualityUpdate += (request, server) => requestTicks = request;
            connection.OnSynchronised += () => synchronised++;
            connection.TryConnect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // AcceptSocket blocks until TryConnect's connection arrives. The listener is then
            // stopped, because one client is all the test needs.
            using var server = listener.AcceptSocket();
            listener.Stop();

            var builder = new FlatBufferBuilder(1);
            AssignPlayerResponse.StartAssignPlayerResponse(builder);
            // The server clock is set an hour ahead, and ServerClientDelta must come out at about
            // 60 minutes. Player ID 2 maps to Faction.Player2.
            AssignPlayerResponse.AddServerTimeTicks(builder, DateTime.UtcNow.Ticks + TimeSpan.TicksPerHour);
            AssignPlayerResponse.AddPlayerID(builder, 2);
            AssignPlayerResponse.FinishAssignPlayerResponseBuffer(builder, AssignPlayerResponse.EndAssignPlayerResponse(builder));
            var assign = Frame(Zeus.Simulation.EventCode.AssignPlayer, builder.SizedByteArray());

            // The header arrives split across two reads.
            server.Send(assign, 0, 3, SocketFlags.None);
            Thread.Sleep(20);
            connection.Update();
            // Three bytes are less than the 4-byte header, so Update must wait and dispatch
            // nothing.
            Assert.Equal(Faction.Unassigned, faction);
            server.Send(assign, 3, assign.Length - 3, SocketFlags.None);
            UpdateUntil(connection, () => faction == Faction.Player2);
            Assert.InRange(connection.ServerClientDelta.TotalMinutes, 59, 61);

            // Three frames arrive in one read: a broken one is logged and skipped, an empty one
            // still counts.
            builder = new FlatBufferBuilder(1);
            ConnectionQualityResponse.FinishConnectionQualityResponseBuffer(builder, ConnectionQualityResponse.CreateConnectionQualityResponse(builder, 1234, 5678));
            var stream = new MemoryStream();
            // The two-byte AssignPlayer payload {9, 9} is not a valid buffer. It must be skipped
            // without stopping the frames after it.
            stream.Write(Frame(Zeus.Simulation.EventCode.AssignPlayer, new byte[] { 9, 9 }));
            stream.Write(Frame(Zeus.Simulation.EventCode.ConnectionQualityResponse, builder.SizedByteArray()));
            // A zero-length payload is still a whole frame, and it still fires OnSynchronised.
            stream.Write(Frame(Zeus.Simulation.EventCode.SyncAndStart, new byte[0]));
            server.Send(stream.ToArray());
            UpdateUntil(connection, () => synchronised == 1);
            // OnConnectionQualityUpdate passes the request ticks first, so 1234 and not 5678.
            Assert.Equal(1234, requestTicks);
            // The faction is unchanged, showing the broken AssignPlayer frame assigned nothing.
            Assert.Equal(Faction.Player2, faction);

            // A request is only queued; the next Update sends it.
            connection.RequestPlayCard(7, new Zeus.Simulation.GridVector(120, 340), 3);
            Thread.Sleep(20);
            // Nothing is on the wire 20 ms after the request is queued.
            Assert.Equal(0, server.Available);
            connection.Update();
            var header = new byte[4];
            // A two-second timeout makes a missing send fail the test instead of hanging it.
            server.ReceiveTimeout = 2000;
            // The header is expected in a single read. The payload is then read in a loop, because
            // TCP may deliver it in pieces.
            Assert.Equal(4, server.Receive(header));
            var payload = new byte[BitConverter.ToUInt16(header, 0)];
            int read = 0;
            while (read < payload.Length)
            {
                read += server.Receive(payload, read, payload.Length - read, SocketFlags.None);
            }
            Assert.Equal(Zeus.Simulation.EventCode.PlayCard, BitConverter.ToUInt16(header, 2));
            var buffer = new ByteBuffer(payload);
            Assert.True(PlayCard.PlayCardBufferHasIdentifier(buffer));
            var playCard = PlayCard.GetRootAsPlayCard(buffer);
            Assert.Equal(7, playCard.CardId);
            // GridVector(120, 340) is (x, y), so the position's Y is 340.
            Assert.Equal(340, playCard.Position.Y);
            Assert.Equal(3, playCard.AssociatedId);
            connection.Disconnect();
        }
    }
}
