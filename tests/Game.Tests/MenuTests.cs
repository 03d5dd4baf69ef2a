/*
 * Drives the main scene through its test host with text commands and checks what the menu, the
 * skin shop and the settings panel show. Start clears saved data before loading. Restart reloads
 * with GameManager.datas kept, so values written between the two calls reach the new menu. Screen
 * returns the visible UI as lines such as "Panel/Child: value", which the checks search, and Do
 * asserts that each command prints nothing.
 */
using System.Linq;
using Game.Scene.MainScene.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
	/// <summary>
	/// The menu, the skin shop and the settings panel.
	/// </summary>
	public class MenuTests
	{
		[Fact]
		public void TheMenuShowsTheSavedProgressAndARedDotWhenASkinIsAffordable()
		{
			Start();
			// Restart keeps the saved data, so the reloaded menu shows these values; skin 2 plus
			// the starting skin 0 give the 2/4 count.
			GameManager.datas.coins = 499;
			GameManager.datas.bestScore = 42;
			GameManager.datas.bestTrack = 3;
			GameManager.datas.UnlockSkin(2);

			var host = Restart();
			string screen = host.Screen();
			Assert.Contains("MainPanel/CoinsText: 499", screen);
			Assert.Contains("MainPanel/BestScoreText: 42", screen);
			Assert.Contains("MainPanel/BestTrackText: 3", screen);
			Assert.Contains("ShopButton/Text: 2/4", screen);
			// With two skins unlocked the next one costs 500, so 499 coins hide the red dot and
			// 500 show it.
			Assert.DoesNotContain("ShopRedDot", screen);

			GameManager.datas.coins = 500;
			Assert.Contains("MainPanel/ShopRedDot: shown", Restart().Screen());
		}

		[Fact]
		public void TheShopSellsARandomLockedSkinAndSelectsSkinsForTheSnakeThePickupsAndTheMenu()
		{
			var host = Start();
			// 350 coins cover the first price of 300. Shop cards are numbered from 1, so card 1 is
			// skin 0.
			GameManager.datas.coins = 350;
			host.Do("click ShopButton");
			string shop = host.Screen();
			Assert.Contains("BuySkinButton/Text: 300", shop);
			Assert.Contains("ShopCard 1: selected\nShopCard 2: locked\nShopCard 3: locked\nShopCard 4: locked\n", shop);

			// The purchase takes a random locked skin and selects it at once; 350 − 300 leaves 50.
			host.Do("click BuySkinButton");
			int skin = GameManager.datas.selectedSkinId;
			Assert.NotEqual(0, skin);
			Assert.True(GameManager.datas.IsSkinUnlocked(skin));
			Assert.Equal(2, GameManager.datas.unlockedSkinCount);
			Assert.Equal(50, GameManager.datas.coins);
			string screen = host.Screen();
			Assert.Contains("BuySkinButton/Text: 500", screen);
			Assert.Contains("ShopPanel/CoinsText: 50", screen);
			Assert.Contains("ShopCard 1: unlocked", screen);
			Assert.Contains("ShopCard " + (skin + 1) + ": selected", screen);
			AssertSkin(host, skin);

			// With 50 coins against the new price of 500, a second purchase changes nothing.
			host.Do("click BuySkinButton");
			Assert.Equal(2, GameManager.datas.unlockedSkinCount);
			Assert.Equal(50, GameManager.datas.coins);

			// This picks a skin from 1 to 3 that was not bought, so it is still locked, and
			// selecting it keeps the current skin.
			int locked = Enumerable.Range(1, 3).First(id => id != skin);
			host.Do("click SelectButton " + (locked + 1));
			Assert.Equal(skin, GameManager.datas.selectedSkinId);
			host.Do("click SelectButton 1");
			Assert.Equal(0, GameManager.datas.selectedSkinId);

			host.Do("click BackButton");
			screen = host.Screen();
			Assert.Contains("MainPanel/CoinsText: 50", screen);
			Assert.Contains("ShopButton/Text: 2/4", screen);
			AssertSkin(host, 0);
		}

		/// <summary>
		/// Uses Assert.Same, so the skin's material must be the very same object on every tail ball
		/// and on the life prefab, inactive children included. The skin's sprite must likewise be
		/// the one on the menu's Icon image.
		/// </summary>
		static void AssertSkin(MainScene.MainSceneHost host, int skin)
		{
			Material material = host.assets.skinMaterials[skin];
			Assert.All(Object.FindObjectsOfType<TailElement>(), tail => Assert.Same(material, tail.GetComponentInChildren<Renderer>().sharedMaterial));
			Assert.Same(material, host.assets.lifePrefab.GetComponentInChildren<Renderer>(true).sharedMaterial);
			Assert.Same(host.assets.skinSprites[skin], host.Panel<MainPanel>().GetComponentsInChildren<Image>(true).Single(image => image.name == "Icon").sprite);
		}

		[Fact]
		public void TheShopAndTheSettingsPanelOpenOverTheMenuAndCloseWithTheirBackButtons()
		{
			var host = Start();
			foreach (AUIPanelCase panel in new[] { new AUIPanelCase("ShopButton", host.Panel<ShopPanel>()), new AUIPanelCase("ConfigButton", host.Panel<ConfigPanel>()) })
			{
				host.Do("click " + panel.button);
				Assert.True(panel.panel.gameObject.activeSelf);
				Assert.False(host.Panel<MainPanel>().gameObject.activeSelf);
				// A tap while a panel covers the menu must not start a run.
				host.Tap();
				Assert.False(host.sceneManager.gamePlaying);

				host.Do("click BackButton");
				Assert.False(panel.panel.gameObject.activeSelf);
				Assert.True(host.Panel<MainPanel>().gameObject.activeSelf);
			}
			// Once every panel is closed, no BackButton is active, so Run prints this message
			// instead of the empty output that Do expects.
			Assert.Equal("no active button named BackButton\n", host.Run("click BackButton"));
		}

		record AUIPanelCase(string button, Game.UI.AUIPanel panel);
	}
}
