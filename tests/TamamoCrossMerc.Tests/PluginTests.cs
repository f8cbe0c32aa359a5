/*
 * Tests the plug-in through the host: the skin it adds to the Merc body, the skin's name string
 * after language loads, the voice volume slider reaching the sound engine, and a body without a
 * sword mesh, which is logged and gets no skin.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameHost;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using UnityEngine;
using Xunit;

// The plug-in's state is static: it is loaded once, and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TamamoCrossMerc.Tests
{
	public class PluginTests
	{
		public PluginTests() => Game.Load();

		[Fact]
		public void SkinIsOnMercBodyWithTheSwappedShaderAndBothMeshes()
		{
			var skins = Game.SkinController(Game.bodyPrefab).skins;
			// The added skin is last, and the default skin is its only base skin.
			var skin = skins.Last();
			Assert.Equal(2, skins.Length);
			Assert.Equal("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME", skin.nameToken);
			Assert.Same(skins[0], skin.baseSkins.Single());
			var rendererInfo = skin.skinDefParams.rendererInfos.Single();
			Assert.Equal(("MercMesh", "matTamamoCrossMerc", "HGStandard"), (rendererInfo.renderer.name, rendererInfo.defaultMaterial.name, rendererInfo.defaultMaterial.shader.name));
			// Assert.Equal compares the two sequences in order.
			Assert.Equal(new[] { "MercMesh: TamamoCrossMesh", "MercSwordMesh: MercSwordMesh" }, skin.skinDefParams.meshReplacements.Select(m => $"{m.renderer.name}: {m.mesh.name}"));
		}

		[Fact]
		public void NameStringIsSetAfterTheGamesOwnLoadAndKeptOnReload()
		{
			var language = new Language("de");
			// LoadStrings here empties the table, so the name can only survive each call if it is
			// set again after every load.
			language.LoadStrings();
			Assert.Equal("Tamamo Cross", language.GetLocalizedStringByToken("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME"));
			language.LoadStrings();
			Assert.Equal("Tamamo Cross", language.GetLocalizedStringByToken("JALLANOR_SKIN_DEFTAMAMOCROSSMERC_NAME"));
		}

		[Fact]
		public void VolumeReachesTheRtpcAtLoadFinishAndOnChange()
		{
			var volume = ModSettingsManager.options.OfType<SliderOption>().Single().configEntry;
			volume.Value = 55f;
			Assert.Equal(55f, AkSoundEngine.rtpcValues["Volume_TamamoCross_Voice"]);
			// Clearing the recorded values proves that onLoadFinished writes the value again.
			AkSoundEngine.rtpcValues.Clear();
			RoR2Application.onLoadFinished();
			Assert.Equal(55f, AkSoundEngine.rtpcValues["Volume_TamamoCross_Voice"]);
		}

		[Fact]
		public void MercBodyWithoutSwordMeshLogsTheFieldAndGetsNoSkin()
		{
			// The catalog holds only this body while the method runs, so its lookup finds this
			// body. The finally block puts Game.bodyPrefab back for the other tests.
			var body = Game.MakeBody(Game.MakeModel(null, false));
			var output = new StringWriter();
			var console = Console.Out;
			BodyCatalog.SetBodyPrefabs(new[] { body });
			Console.SetOut(output);
			try
			{
				// The private setup is called through reflection. It must log and return without
				// throwing, or the call would fail the test.
				typeof(TamamoCrossMercPlugin).GetMethod("AddMercBodyDefTamamoCrossMercSkin", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			}
			finally
			{
				Console.SetOut(console);
				BodyCatalog.SetBodyPrefabs(new[] { Game.bodyPrefab });
			}
			Assert.Contains("[Warning:TamamoCrossMerc] Field causing issue: Mesh Replacements", output.ToString());
			// The body keeps only the one skin it had.
			Assert.Single(Game.SkinController(body).skins);
		}
	}
}
