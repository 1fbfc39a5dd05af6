// Stand-in for the Google Play Games plug-in (GooglePlayGames): just the clients its factory in src/GooglePlayGames creates; none signs in.
namespace GooglePlayGames.BasicApi
{
    public interface IPlayGamesClient
    {
    }

    public class PlayGamesClientConfiguration
    {
    }

    public class DummyClient : IPlayGamesClient
    {
    }
}

namespace GooglePlayGames.Native
{
    public interface IClientImpl
    {
    }

    public class NativeClient : GooglePlayGames.BasicApi.IPlayGamesClient
    {
        public NativeClient(GooglePlayGames.BasicApi.PlayGamesClientConfiguration configuration, IClientImpl clientImpl)
        {
        }
    }
}

namespace GooglePlayGames.Android
{
    public class AndroidClient : GooglePlayGames.Native.IClientImpl
    {
    }
}

namespace GooglePlayGames.OurUtils
{
    public static class Logger
    {
        public static void d(string msg) { UnityEngine.Debug.Log(msg); }
    }
}
