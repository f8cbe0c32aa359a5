/*
 * Stand-in for RoR2BepInExPack's table of the game's asset keys: only the keys the plug-in reads.
 */
namespace RoR2BepInExPack.GameAssetPaths.Version_1_39_0
{
	/// <summary>
	/// Addressables keys for the assets and display prefabs of four items, one class per item.
	/// </summary>
	public static class RoR2_Base_CritGlasses
	{
		public const string DisplayGlasses_prefab = "RoR2/Base/CritGlasses/DisplayGlasses.prefab";
		public const string CritGlasses_asset = "RoR2/Base/CritGlasses/CritGlasses.asset";
	}

	public static class RoR2_DLC1_CritGlassesVoid
	{
		public const string DisplayGlassesVoid_prefab = "RoR2/DLC1/CritGlassesVoid/DisplayGlassesVoid.prefab";
		public const string CritGlassesVoid_asset = "RoR2/DLC1/CritGlassesVoid/CritGlassesVoid.asset";
	}

	public static class RoR2_Base_Hoof
	{
		public const string DisplayHoof_prefab = "RoR2/Base/Hoof/DisplayHoof.prefab";
		public const string Hoof_asset = "RoR2/Base/Hoof/Hoof.asset";
	}

	public static class RoR2_DLC1_LunarSun
	{
		public const string DisplaySunHead_prefab = "RoR2/DLC1/LunarSun/DisplaySunHead.prefab";
		public const string DisplaySunHeadNeck_prefab = "RoR2/DLC1/LunarSun/DisplaySunHeadNeck.prefab";
		public const string LunarSun_asset = "RoR2/DLC1/LunarSun/LunarSun.asset";
	}
}
