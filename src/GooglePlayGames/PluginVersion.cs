using System;

namespace GooglePlayGames {
	/// <summary>
	/// Plugin version.
	/// Informs the plugin version to java binaries (to handle to JarResolver old plugin version on AdMob).
	/// Informs the version to backend as well.
	/// 
	/// This is a fixed string/value and SHOULD remain as is on every release !
	/// </summary>
	public class PluginVersion {

		// Version Keys
		public const string VersionKeyCPP       = "00911";	// first CPP version
		public const string VersionKeyU5        = "00915";	// CPP version to fix U5
		public const string VersionKey27Patch	= "00927a";	// CPP version for 2.7 features
		public const string VersionKeyJarResolver = "00928";	// Support to Jar Resolver plugin on AdMob
		public const string VersionKeyNativeCRM = "00930";	// Support to Real Time Multiplayer and setFrinendPickerPopupForGravity()
		public const string VersionKeyJNIStats = "00934";	// JNI Method calls statistics
		public const string VersionKeyJarResolverDLL = "00935"; // Support to Jar Resolver DLL plugin on AdMob
		/// <summary>
		/// This is the same release as VersionString 0.9.36, written as zero-padded digits. The
		/// older keys keep earlier releases in that same form, and each stays fixed once released.
		/// </summary>
		public const string VersionKey  		= "00936";	// Main version for future 3.0 release
		
		// Version Number
		public const int VersionInt    = 2358;                // Major(1 byte).Minor(1 byte).Patch(1 byte).Build(2 byte)  
	    /// <summary>
	    /// Keep this in step with VersionKey when the release changes.
	    /// </summary>
	    public const string VersionString = "0.9.36";	// Human readable version 'Major.Minor.Patch'
		
		// Minimum GMS Code Version
		public const int MinGmsCoreVersionCode = 8487000;
		
		// PlayServices Version constraint for Android lib project
		public const string PlayServicesVersionConstraint = "9+";                           
	}
} // GooglePlayGames
