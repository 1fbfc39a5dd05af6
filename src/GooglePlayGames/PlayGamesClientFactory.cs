using System.Runtime.InteropServices;
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.Native;
using GooglePlayGames.OurUtils;

namespace GooglePlayGames 
{
	/// <summary>
	/// A factory class to create a new IPlayGamesClient based on the configuration and platform.
	/// </summary>
	internal class PlayGamesClientFactory
	{

		/// <summary>
		/// Gets the platform-specific IPlayGamesClient instance.
		/// </summary>
		/// <description>
		/// Given the platform and provided configuration, this factory method
		/// will create and return a concrete IPlayGamesClient initialized to
		/// use the configuration provided.
        /// 
        /// In the editor a dummy client is returned, otherwise the Android client.
        /// </description>
        /// <param name="config">Config.</param>
        internal static GooglePlayGames.BasicApi.IPlayGamesClient GetPlatformPlayGamesClient(
            GooglePlayGames.BasicApi.PlayGamesClientConfiguration config)
        {
            // Application.isEditor alone picks the client. The editor gets DummyClient, so it
            // never reaches the games service. Every player build gets the native client over the
            // Android layer.
            if (Application.isEditor)
            {
                GooglePlayGames.OurUtils.Logger.d("Creating IPlayGamesClient in editor, using DummyClient.");
                return new GooglePlayGames.BasicApi.DummyClient();
            }
            else
            {
                GooglePlayGames.OurUtils.Logger.d("Creating Android IPlayGamesClient Client");
                // Only the native client receives config. The editor client ignores it.
                return new GooglePlayGames.Native.NativeClient(config,
                    new GooglePlayGames.Android.AndroidClient());
            }
        }
	} // PlayGamesClientFactory
} // GooglePlayGames
