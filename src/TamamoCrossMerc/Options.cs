using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;

namespace TamamoCrossMerc
{
	/// <summary>
	/// The skin's settings: the voice volume, a 0 to 100 slider in the mod settings menu, applied to
	/// the sound engine's voice volume parameter once loading has finished and on every change.
	/// </summary>
	internal static class Options
	{
		private static ConfigEntry<float> voiceVolume;

		/// <summary>
		/// Runs from Start, so the plugin's Config is there.
		/// </summary>
		internal static void Init()
		{
			voiceVolume = TamamoCrossMercPlugin.Instance.Config.Bind("Voice", "Volume", 100f, "Volume of the skin's voice lines, from 0 to 100.");
			ModSettingsManager.AddOption(new SliderOption(voiceVolume));
			voiceVolume.SettingChanged += (sender, args) => OnLoadFinished();
		}

		/// <summary>
		/// Subscribed to RoR2Application.onLoadFinished by MwSkinEvents.CreateVoiceGroups.
		/// </summary>
		internal static void OnLoadFinished()
		{
			AkSoundEngine.SetRTPCValue("Volume_TamamoCross_Voice", voiceVolume.Value);
		}
	}
}
