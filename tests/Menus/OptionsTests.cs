using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Zeus.Tests.Menus
{
	[Collection("Engine")]
	public class OptionsTests : MenuHarness
	{
		[Fact]
		public void SoundAndMusicGoIntoThePreferencesAndTheMixerAndNotificationsAreRegistered()
		{
			LogIn();
			var mixer = new AudioMixer();
			var volumes = (Dictionary<string, float>)Get(mixer, "parameters");
			var options = Build<OptionsUIPopupController>();
			options.FacebookButton.gameObject.AddComponent<Button>();
			Set(options, "audioMixer", mixer);
			PopupManager.LaunchPopup(options);
			EngineLoop.RunFrame();
			PlayerPrefs.SetInt("AudioPref", 1);
			PlayerPrefs.SetInt("MusicPref", 1);

			options.ToggleSoundEffects();
			Assert.Equal(0, PlayerPrefs.GetInt("AudioPref", 1));
			Assert.Equal(-80f, volumes["sfxVol"]);
			options.ToggleSoundEffects();
			Assert.Equal(1, PlayerPrefs.GetInt("AudioPref", 0));
			Assert.Equal(0f, volumes["sfxVol"]);
			options.ToggleMusic();
			Assert.Equal(0, PlayerPrefs.GetInt("MusicPref", 1));
			Assert.Equal(-80f, volumes["musicVol"]);
			Assert.False(((GameObject)Get(options, "MusicBox")).activeSelf);

			options.ToggleNotifications();
			AwaitRequests();
			Assert.Equal(1, Account().Profile.PushNotifs);
			Assert.True(options.NotificationsBox.activeSelf);
		}
	}
}
