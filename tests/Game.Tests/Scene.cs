using System;
using System.Linq;
using MainScene;
using UnityEngine;
using Xunit;
using static Game.GameConfig.GameSettings.LevelDesign;
using Element = Game.GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element;
using BlocInfo = Game.GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element.BlocInfo;

// The engine's state is static: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the main scene through the host, as the program does, with a fixed seed and,
	/// unless kept, no saved data; given patterns replace the shipped level design.
	/// </summary>
	static class Scene
	{
		public static MainSceneHost Start(params ObstacleDesign[] designs)
		{
			PlayerPrefs.DeleteAll();
			return Restart(designs);
		}

		public static MainSceneHost Restart(params ObstacleDesign[] designs)
		{
			Environment.SetEnvironmentVariable("REMOTE_SETTINGS", null);
			UnityEngine.Random.InitState(7);
			return MainSceneHost.Load(designs.Length == 0 ? null : config => config.game.levelDesign.designs = designs.ToList());
		}

		/// <summary>
		/// Runs commands that print nothing.
		/// </summary>
		public static void Do(this MainSceneHost host, params string[] commands)
		{
			foreach (string command in commands)
			{
				Assert.Equal("", host.Run(command));
			}
		}

		/// <summary>
		/// A tap on the slide area, which starts a run.
		/// </summary>
		public static void Tap(this MainSceneHost host)
		{
			host.Do("touch", "frames 1", "release");
		}

		/// <summary>
		/// Runs frames until the snake reaches the distance, or the frames run out.
		/// </summary>
		public static void RunTo(this MainSceneHost host, float splineDist, int maxFrames = 1200)
		{
			for (int i = 0; i < maxFrames && host.player.splineDist < splineDist && !host.player.isDead; i++)
			{
				Engine.Frame();
			}
		}

		/// <summary>
		/// A pattern that every distance may take; its elements start 15 along a new road.
		/// </summary>
		public static ObstacleDesign Pattern(float length, params Element[] elements)
		{
			return new ObstacleDesign("Pattern " + length) { weight = 1, minDist = 0f, maxDist = 1e6f, lenght = length, elements = elements.ToList() };
		}

		public static Element Line(float dist, bool complete, params BlocInfo[] blocks)
		{
			return new Element { type = Element.ElementType.BlockLine, dist = dist, completeBlockLine = complete, blockInfos = blocks };
		}

		/// <summary>
		/// A line with one block of that life in the middle lane, where the snake starts.
		/// </summary>
		public static Element Line(float dist, bool complete, int life, bool special = false)
		{
			return Line(dist, complete, Absent, Absent, new BlocInfo { isPresent = true, life = life, isSpecial = special }, Absent, Absent);
		}

		public static BlocInfo Absent => new BlocInfo();

		public static Element Item(Element.ElementType type, float dist, float length, float height, float width, float positionX)
		{
			return new Element { type = type, dist = dist, lenght = length, height = height, width = width, positionX = positionX };
		}

		public static Element LifeItem(float dist, int value)
		{
			return new Element { type = Element.ElementType.Life, dist = dist, value = value };
		}

		/// <summary>
		/// A road with nothing on it but empty complete lines.
		/// </summary>
		public static ObstacleDesign Empty => Pattern(10f, Line(5f, true, Absent, Absent, Absent, Absent, Absent));
	}
}
