/*
 * Holds the game's tunable settings as a ScriptableObject asset, grouped into application
 * switches, ad options and gameplay values that include obstacle layouts. Other code must call
 * Inititialize. When remote settings are enabled, it applies the server values at once and again
 * on every RemoteSettings update, overwriting the player and revive fields in this asset.
 * OnDisable removes the handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	[CreateAssetMenu(fileName = "GameConfig", menuName = "Game/GameConfig", order = 1)]
	public class GameConfig : ScriptableObject
	{
		public ApplicationConfig application;
		public AdsSettings ads;
		public GameSettings game;

		public void Inititialize()
		{
			// Nothing subscribes when remote settings are off, so the inspector values stay in
			// force.
			if (this.application.enableRemoteSettings)
			{
				RemoteSettings.Updated += OnRemoteSettingsUpdate;
				this.ApplyRemoteSettings();
			}
		}

		void OnDisable()
		{
			// This runs even when Inititialize never subscribed, because removing a handler that
			// was never added is harmless for a C# event.
			RemoteSettings.Updated -= OnRemoteSettingsUpdate;
		}

		private void OnRemoteSettingsUpdate()
		{
			Debug.Log("GameConfig - OnRemoteSettingsUpdate()");
			this.ApplyRemoteSettings();
		}

		[Serializable]
		public class ApplicationConfig
		{
			public bool enableRemoteSettings;

			public bool enablePurchasing;
			public bool enableAnalytics;
			public bool enableAds;
			public bool enableFacebook;

			/* This app's version number; 
               don't forget to also change it in the Android and iOS publishing settings and also in the server-side vending script!
               You have to modify it manually when submitting the game to the stores
            */
			public string version = "1.0";

			/*  On mobile devices, lets you set the frame rate at which the game runs. 
				You can choose between 80, 60, 45, 30, 20, 15, 5 frames per second.
			*/
			public int targetFrameRate = 60;
		}

		[Serializable]
		public sealed class AdsSettings
		{
			[Min(0)]
			public float delayBetweenInterstitials;

			public enum Banner { None, Bottom, Top }
            public Banner banner = Banner.None;
            public bool useSmartBanner;
		}

		[Serializable]
		public sealed class GameSettings
		{
			public Road road;
            public Blocks blocks;
			public Player player;
            public LevelDesign levelDesign;
            public int skinBasePrice = 100;
            public int skinPriceGrowth = 200;
            public float reviveTime = 5f;

			[Serializable]
            public sealed class Road
            {
                public List<Color> colorsBands;
                public float timePerBand = 10f;
                public float distBetweenArchs = 500f; 
            }

            [Serializable]
            public sealed class Blocks
            {
                public List<Color> colorsBands;
                public int levelsPerBand = 10;
            }

            [Serializable]
            public sealed class Player
			{
				public Camera camera;
				public int baseLife = 5;
				public float baseSpeed = 5;
				public float speedPerPoint = 0.05f;
				public float speedPerSeconds = 0.2f;

                public float invincibleSpeedMultiplier = 2f;


                public float sensitivity = 1.5f;

                [Serializable]
                public sealed class Camera
                {
                    public float distance = -4.55f;
                    public float height = 2.73f;
                    public float angle = 30f;
                }
            }

			[Serializable]
			public sealed class LevelDesign
			{
				public List<ObstacleDesign> designs;

				/// <summary>
				/// Returns every design whose range holds dist, with minDist inclusive and maxDist
				/// exclusive. At a shared boundary such as 100, a design spanning 0 to 100 is left
				/// out and one spanning 100 to 200 is kept. The result is a new list, empty when
				/// none match.
				/// </summary>
				public List<ObstacleDesign> GetLDs(float dist)
				{
					return designs.FindAll(x => dist >= x.minDist && dist < x.maxDist);
				}

				[Serializable]
				public sealed class ObstacleDesign : IComparable<ObstacleDesign>
				{

					public string name;
					public int weight;
					public float minDist;
					public float maxDist;
					public float lenght;
					public List<Element> elements = new List<Element>();

					public ObstacleDesign(string name)
					{
						this.name = name;
					}

					public int CompareTo(ObstacleDesign other)
					{
						// Orders by minDist first and by name second. The minDist sign is
						// multiplied by 10000 so it outweighs the name comparison; for example,
						// minDist 5 against 8 gives -10000 plus the name result.
						return this.minDist.CompareTo(other.minDist) * 10000 + this.name.CompareTo(other.name);
					}

					[Serializable]
					public class Element : IComparable<Element>
					{
						public ElementType type;
						public float positionX;
						public float dist;

						[Min(0.01f)]
						public float lenght;

						[Min(0.01f)]
						public float width;

						[Min(0.01f)]
						public float height;

						public bool useCurves;
						public AnimationCurve positionCurve;
						public AnimationCurve heightCurve;
						public AnimationCurve widthCurve;

						public int value;
						public int minValue = 1;
						public int maxValue = 10;

						public BlocInfo[] blockInfos = new BlocInfo[5];

						public int presenceChance;

						public bool completeBlockLine;

						#region Methods

						public int CompareTo(Element other)
						{
							// Sorts elements by their distance inside the design alone; equal
							// distances compare as equal.
							return dist.CompareTo(other.dist);
						}

						[Serializable]
						public class BlocInfo
						{
							public bool isPresent;
							public bool playerDependent;
							public int life;
							public int minLife;
							public int maxLife;

                            public bool isSpecial;
						}

						#endregion

						public enum ElementType
						{
							Life,
							Wall,
							BlockLine,
                            Slope,
                            DeathWall
						}
					}
				}
			}
		}

		#region Methods

		private void ApplyRemoteSettings()
		{
			// Each value is read by key, with the second argument as the fallback when the key is
			// absent. The fallbacks differ from the field defaults (base life 6 against 5, base
			// speed 10 against 5), so enabling remote settings changes gameplay even without
			// server values. In the Editor, values written to an asset during Play mode persist
			// after it ends.
			this.game.player.baseLife = RemoteSettings.GetInt("PlayerBaseLife", 6);
			this.game.player.baseSpeed = RemoteSettings.GetFloat("PlayerBaseSpeed", 10); 
			this.game.player.speedPerPoint = RemoteSettings.GetFloat("PlayerSpeedPerPoint", 0.05f);
			this.game.player.speedPerSeconds = RemoteSettings.GetFloat("PlayerSpeedPerSeconds", 0.05f);
			this.game.player.camera.angle = RemoteSettings.GetFloat("CameraAngle", 20f);
			this.game.player.camera.distance = RemoteSettings.GetFloat("CameraDistance", -3.5f);
			this.game.player.camera.height = RemoteSettings.GetFloat("CameraHeight", 1.35f);
			this.game.player.sensitivity = RemoteSettings.GetFloat("Sensitivity", 1.25f);
			this.game.reviveTime = RemoteSettings.GetFloat("ReviveTimer", 5f);
        }

		#endregion
	}
}
