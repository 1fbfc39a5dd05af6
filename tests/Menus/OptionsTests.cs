/*
 * Opens the options popup from the global menu and checks that each toggle writes its preference
 * and moves the matching mixer volume, and that the notifications toggle updates the account.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Zeus.Tests.Menus
{
	[Collection("Engine")]
	public class OptionsTests : MenuHarness
	{
		[Fact]
		public void TheOptionsFromTheGlobalMenuPutSoundAndMusicIntoThePreferencesKeptOnQuitAndTheMixerAndRegisterNotifications()
		{
			LogIn();
			Frontend.Build("NewStartupUI");
			GlobalMenuController.Instance.OpenOptions();
			var options = Assert.IsType<OptionsUIPopupController>(PopupManager.Instance.CurrentPopup);
			var volumes = (Dictionary<string, float>)Get(Get(options, "audioMixer"), "parameters");
			EngineLoop.RunFrame();
			Assert.True(((GameObject)Get(options, "SoundEffectsBox")).activeSelf);
			Assert.False(options.FacebookButton.GetComponent<Button>().interactable);

			options.ToggleSoundEffects();
			// Each preference check passes the opposite of the expected value as the default, so a
			// pass proves the key was written; off puts the volume at -80 and on puts it at 0.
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

			// The music preference must survive quitting and the engine loop reset.
			Application.Quit();
			EngineLoop.RunFrame();
			EngineLoop.Reset();
			Assert.Equal(0, PlayerPrefs.GetInt("MusicPref", 1));
		}
	}
}
