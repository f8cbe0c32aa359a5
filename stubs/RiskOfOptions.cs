/*
 * Stand-in for RiskOfOptions, the in-game mod settings menu: it keeps the options it is given.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;

namespace RiskOfOptions
{
	public static class ModSettingsManager
	{
		public static readonly List<BaseOption> options = new List<BaseOption>();

		public static void AddOption(BaseOption option) => options.Add(option);
	}
}

namespace RiskOfOptions.Options
{
	public abstract class BaseOption { }

	public class SliderOption : BaseOption
	{
		public readonly ConfigEntry<float> configEntry;

		public SliderOption(ConfigEntry<float> configEntry) => this.configEntry = configEntry;
	}
}
