/*
 * Settings dialog that mirrors the music, sound-effect and notification preferences held by
 * RootController in three toggles, and shows a localized version line. Awake copies the stored
 * values into the toggles and then subscribes handlers, and each handler writes one toggle's new
 * value straight back to GamePreferences. OnDestroy unsubscribes the same handlers.
 */
using TCG.Controller;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using IXBERO.AlertSystem;
using IXBERO.Localization;
namespace TCG.UI
{
	public class SettingsAlert : Alert
	{ 
		[SerializeField]
		private Toggle musicToggle;

		[SerializeField]
		private Toggle soundfxToggle;

		[SerializeField]
		private Toggle notificationsToggle;

		[SerializeField]
		private TextMeshProUGUI version;

		protected override void Awake () 
		{
			base.Awake ();

			//Set the initial states based on GamePreferences
			musicToggle.isOn = RootController.Instance.GamePreferences.MusicOn;
			// These assignments run before the listeners are added, so setting the initial states
			// never writes back to GamePreferences.
			soundfxToggle.isOn = RootController.Instance.GamePreferences.SoundOn;
			notificationsToggle.isOn = RootController.Instance.GamePreferences.NotificationsOn;

			// From here on, each user change to a toggle is saved at once; the dialog has no
			// separate confirm step.
			musicToggle.onValueChanged.AddListener(OnMusicToggled);
			soundfxToggle.onValueChanged.AddListener(OnSoundToggled);
			notificationsToggle.onValueChanged.AddListener(OnNotificationsToggled);

			// Fills the localized "game_version" text with a literal version string.
			TextLocalizer.SetOriginalText(version, Localization.Format(Localization.Key("game_version"), Localization.Literal("1.4.5")));
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Don't forget to remove all listeners you've added to allow cleanup on UI unload.
			musicToggle.onValueChanged.RemoveListener(OnMusicToggled);
			soundfxToggle.onValueChanged.RemoveListener(OnSoundToggled);
			notificationsToggle.onValueChanged.RemoveListener(OnNotificationsToggled);
		}

		private void OnMusicToggled(bool value)
		{
			RootController.Instance.GamePreferences.MusicOn = value;
		}

		private void OnSoundToggled(bool value)
		{
			RootController.Instance.GamePreferences.SoundOn = value;
		}

		private void OnNotificationsToggled(bool value)
		{
			RootController.Instance.GamePreferences.NotificationsOn = value;
		}
	}
}
