/*
 * Stand-in for R2API's SkinIDRS: it records each skin's item display overrides; GetGroupOverride
 * is the game's side, which reads them.
 */
using System.Collections.Generic;
using RoR2;

namespace R2API
{
	public static class SkinIDRS
	{
		private static readonly Dictionary<(SkinDef, ItemDef), DisplayRuleGroup> groupOverrides = new Dictionary<(SkinDef, ItemDef), DisplayRuleGroup>();

		/// <summary>
		/// A later override for the same skin and item replaces the earlier one.
		/// </summary>
		public static void AddGroupOverride(SkinDef skinDef, ItemDef itemDef, DisplayRuleGroup displayRuleGroup) => groupOverrides[(skinDef, itemDef)] = displayRuleGroup;

		public static DisplayRuleGroup GetGroupOverride(SkinDef skinDef, ItemDef itemDef) => groupOverrides.GetValueOrDefault((skinDef, itemDef));
	}
}
