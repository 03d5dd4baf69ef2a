/*
 * Checks the rules beneath play on objects built directly. These cover distances along
 * BezierSpline, the bounds that walls, slopes and block lines return from GetLimmits, the life and
 * colour each block takes, where patterns and arches land during a run, which patterns GetLDs
 * offers for a distance, and what GameDatas keeps. Block builds a BlocInfo with only the given
 * fields set, and Colour reads the shared material of a block's renderer.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Entities;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.GameConfig.GameSettings.LevelDesign;
using static Game.Tests.Scene;
using BlocInfo = Game.GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element.BlocInfo;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>
	/// The rules the jobs rest on: the road's distances, the limits of walls, slopes and block
	/// lines, block life and colour, pattern and arch placement, the level design's bounds and the
	/// saved data.
	/// </summary>
	public class RulesTests
	{
		[Fact]
		public void SplinePointsLieAtTheirArcLengthAndKeepTheirDistancesWhenTheFirstCurveGoes()
		{
			Start();
			BezierSpline spline = new GameObject("Spline").AddComponent<BezierSpline>();
			// Reset(5) makes a first curve that ends on the z axis at distance 5.
			spline.Reset(5f);
			spline.AddCurveAtEnd(new Vector3(0f, 0f, 20f), new Vector3(10f, 5f, 30f), new Vector3(30f, 5f, 40f), 30f);
			spline.AddCurveAtEnd(new Vector3(50f, 5f, 50f), new Vector3(60f, 0f, 70f), new Vector3(60f, 0f, 90f), 0f);
			Assert.Equal(5f, spline.FirstCurveEndDist);
			Assert.Equal(new Vector3(0f, 0f, 5f), spline.GetPointFromDist(5f));
			Assert.Equal(new Vector3(60f, 0f, 90f), spline.GetPointFromDist(spline.TotalLength));

			float walked = 0f;
			// 300 steps of 0.1 from 10 to 40 must add up to 30 in space, so distance is measured
			// along the arc and not by the curve parameter.
			for (int i = 0; i < 300; i++)
			{
				walked += Vector3.Distance(spline.GetPointFromDist(10f + i * 0.1f), spline.GetPointFromDist(10.1f + i * 0.1f));
			}
			Assert.Equal(30f, walked, 1);
			Vector3 step = (spline.GetPointFromDist(20.01f) - spline.GetPointFromDist(20f)) / 0.01f;
			Assert.True(Vector3.Distance(step, spline.GetDirectionFromdist(20f)) < 0.02f);
			Assert.Equal(Vector3.Cross(spline.GetDirectionFromdist(20f), Vector3.up).normalized, spline.GetNormalFromdist(20f));
			// The end of the last curve is found from its chord lengthened by 5%. The angle there
			// still reads 27 to 30, and at the very end it is 0.
			float curveEnd = spline.TotalLength - Vector3.Distance(new Vector3(30f, 5f, 40f), new Vector3(60f, 0f, 90f)) * 1.05f;
			Assert.InRange(spline.GetAngleFromdist(curveEnd), 27f, 30f);
			Assert.Equal(0f, spline.GetAngleFromdist(spline.TotalLength));

			Vector3 before = spline.GetPointFromDist(50f);
			float total = spline.TotalLength;
			// Removing the first curve keeps every distance and the total length. A distance
			// before the new start, or past the end, clamps to the first or last point.
			spline.RemoveFirstCurve();
			Assert.Equal(before, spline.GetPointFromDist(50f));
			Assert.Equal(total, spline.TotalLength);
			Assert.Equal(new Vector3(0f, 0f, 5f), spline.GetPointFromDist(0f));
			Assert.Equal(new Vector3(60f, 0f, 90f), spline.GetPointFromDist(total + 10f));
		}

		[Fact]
		public void WallsSlopesAndBlockLinesGiveTheSnakeItsLimits()
		{
			var host = Start();
			Wall wall = Object.Instantiate(host.assets.wallPrefab);
			wall.ConfigureFake(0f, 10f, 1f, 2f, 0f);
			// In each result, x and y are the left and right bounds (±3 when nothing stands in the
			// way), and z is a height.
			Assert.Equal(new Vector3(-3f, -1f, 0f), wall.GetLimmits(-1f, 0.5f, 5f));
			Assert.Equal(new Vector3(1f, 3f, 0f), wall.GetLimmits(1.5f, 0.5f, 5f));
			Assert.Equal(new Vector3(-3f, 3f, 0f), wall.GetLimmits(0f, 0.5f, 5f));
			// Above the wall's height of 1 the sides stay open, and the height reads 1.
			Assert.Equal(new Vector3(-3f, 3f, 1f), wall.GetLimmits(0.5f, 1.5f, 5f));
			// IsTouchingWall goes from true at 1.2 to false at 1.3, and is false above the wall.
			Assert.True(wall.IsTouchingWall(1.2f, 0.5f, 5f, 0.5f));
			Assert.False(wall.IsTouchingWall(1.3f, 0.5f, 5f, 0.5f));
			Assert.False(wall.IsTouchingWall(0f, 1f, 5f, 0.5f));

			AnimationCurve rising = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 2f, 2f, 2f));
			AnimationCurve one = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
			wall.ConfigureFake(0f, 10f, rising, one, one);
			Assert.Equal(new Vector3(-3f, 1.5f, 0f), wall.GetLimmits(0f, 0.5f, 10f));
			Assert.Equal(new Vector3(0.5f, 3f, 0f), wall.GetLimmits(1f, 0.5f, 0f));

			Slope slope = Object.Instantiate(host.assets.slopePrefab);
			slope.ConfigureFake(0f, 10f, 2f, 1f, 0f);
			// At distance 5 the slope, rising 2 over 10, stands 1 high. A snake on it or above it
			// gets a height of 1, and one beside it below the top is kept to its side.
			Assert.Equal(new Vector3(-3f, 3f, 1f), slope.GetLimmits(0f, 0f, 5f));
			Assert.Equal(new Vector3(-3f, -0.5f, 0f), slope.GetLimmits(-1f, 0.5f, 5f));
			Assert.Equal(new Vector3(0.5f, 3f, 0f), slope.GetLimmits(1f, 0.5f, 5f));
			Assert.Equal(new Vector3(-3f, 3f, 1f), slope.GetLimmits(1f, 1.5f, 5f));

			BlockLine line = Object.Instantiate(host.assets.blockLinePrefab);
			// Blocks fill lanes 0, 2 and 4 of five, so a position in a gap is bounded by the sides
			// of its neighbours, 0.5 apart.
			line.Configure(0f, 6, new[] { Block(1), Absent, Block(1), Absent, Block(1) }, 10, host.config.game.blocks.colorsBands);
			Assert.Equal(new Vector3(-0.75f, -0.25f, 0f), line.GetLimmits(-0.5f, 0f));
			Assert.Equal(new Vector3(0.25f, 0.75f, 0f), line.GetLimmits(0.2f, 0f));
			Assert.Equal(new Vector3(-3f, 3f, 0.5f), line.GetLimmits(0.1f, 0.5f));
			Assert.Equal(new Vector3(-3f, 3f, 0f), line.GetLimmits(0.5f, 0.5f));
			// The middle block of life 1 dies from one point of damage, and the two gaps merge
			// into one from −0.75 to 0.75.
			line.GetComponentsInChildren<Block>()[1].TakeDamages(1);
			Assert.Equal(new Vector3(-0.75f, 0.75f, 0f), line.GetLimmits(0.2f, 0f));
		}

		static BlocInfo Block(int life, bool playerDependent = false, int minLife = 0, int maxLife = 0)
		{
			return new BlocInfo { isPresent = true, life = life, playerDependent = playerDependent, minLife = minLife, maxLife = maxLife };
		}

		[Fact]
		public void BlocksTakeTheirLifeFromTheDesignAndTheSnakeAndTheirColourFromTheBands()
		{
			var host = Start();
			List<Color> bands = host.config.game.blocks.colorsBands;
			BlockLine line = Object.Instantiate(host.assets.blockLinePrefab);
			BlocInfo special = Block(1);
			special.isSpecial = true;
			// The snake starts with 6 balls, so player-dependent values of −2 and −20 give 4 and a
			// floor of 1. A fixed 80 comes out as 50, and a random range of 2 to 5 lands from 2 to
			// 4.
			line.Configure(0f, 6, new[] { Block(25), Block(0, false, 2, 5), Block(-2, true), Block(-20, true), Block(80), special }, 10, bands);
			Block[] blocks = line.GetComponentsInChildren<Block>();
			Assert.Equal(25, blocks[0].life);
			Assert.InRange(blocks[1].life, 2, 4);
			Assert.Equal(4, blocks[2].life);
			Assert.Equal(1, blocks[3].life);
			Assert.Equal(50, blocks[4].life);

			// A life of 25 sits halfway between bands 2 and 3, and 50 takes band 4. Damage
			// recolours the block and sets its label to 26.
			Assert.Equal(Color.Lerp(bands[2], bands[3], 0.5f), Colour(blocks[0]));
			Assert.Equal(bands[4], Colour(blocks[4]));
			blocks[4].TakeDamages(24);
			Assert.Equal(bands[2], Colour(blocks[4]));
			Assert.Equal("26", blocks[4].GetComponentInChildren<TextMeshPro>().text);
			Assert.Equal("SpecialBlock", blocks[5].GetComponentInChildren<Renderer>().sharedMaterial.name);

			// 7 over 5 bands of 1: the bands stretch to 2 each.
			BlockLine stretched = Object.Instantiate(host.assets.blockLinePrefab);
			stretched.Configure(0f, 6, new[] { Block(7) }, 1, bands);
			stretched.GetComponentInChildren<Block>().TakeDamages(1);
			Assert.Equal(bands[3], Colour(stretched.GetComponentInChildren<Block>()));

			// TakeDamages returns false while life remains and true on the blow that kills. A
			// block of 4 survives 3 and dies from the next 1. The dead block is deactivated, so
			// the lookup, which skips inactive objects, finds 5.
			Assert.False(blocks[2].TakeDamages(3));
			Assert.True(blocks[2].TakeDamages(1));
			Assert.False(blocks[2].gameObject.activeSelf);
			Assert.Equal(5, line.GetComponentsInChildren<Block>().Length);
		}

		static Color Colour(Block block)
		{
			return block.GetComponentInChildren<Renderer>().sharedMaterial.color;
		}

		[Fact]
		public void PatternsFollowTheirWeightsButNeverRepeatTheLastWhenAnotherIsLeft_AndArchesComeEveryThirdAddition()
		{
			// Each pattern holds one life pickup labelled with its value, so the labels show which
			// pattern was placed. Heavy weighs 1000 against light's 1.
			ObstacleDesign light = Pattern(10f, LifeItem(0f, 1), Line(5f, true, Absent, Absent, Absent, Absent, Absent));
			ObstacleDesign heavy = Pattern(10f, LifeItem(0f, 2), Line(5f, true, Absent, Absent, Absent, Absent, Absent));
			heavy.weight = 1000;
			var host = Start(light, heavy);
			Dictionary<Life, string> lives = new Dictionary<Life, string>();
			Dictionary<Arch, float> arches = new Dictionary<Arch, float>();
			host.Tap();
			while (host.player.splineDist < 140f)
			{
				foreach (Life life in Object.FindObjectsOfType<Life>())
				{
					lives.TryAdd(life, life.GetComponentInChildren<TextMeshPro>().text);
				}
				foreach (Arch arch in Object.FindObjectsOfType<Arch>())
				{
					arches.TryAdd(arch, arch.dist);
				}
				Engine.Frame();
			}

			List<string> picks = lives.OrderBy(life => life.Key.dist).Select(life => life.Value).ToList();
			Assert.True(picks.Count >= 8, string.Join(",", lives.Keys.Select(l => l.dist)));
			// The heavy pattern comes first, the light one follows it, and every later pick is
			// heavy.
			Assert.Equal(new[] { "2", "1" }, picks.Take(2));
			Assert.All(picks.Skip(2), pick => Assert.Equal("2", pick));

			float[] archDists = arches.Values.OrderBy(dist => dist).ToArray();
			// The first arch stands at 65 and the next between 115 and 118, with no life pickup
			// within 10 of the first.
			Assert.Equal(65f, archDists[0], 0);
			Assert.InRange(archDists[1], 115f, 118f);
			Assert.DoesNotContain(lives.Keys, life => life.dist > archDists[0] - 10f && life.dist < archDists[0] + 10f);

			// A run that ends between arches leaves the next road with no arch until it is played.
			host.RunTo(170f);
			// After the run ends, 450 frames return the snake to distance 4 on a fresh road that
			// carries no arch yet.
			host.player.Kill();
			host.Do("frames 450");
			Assert.Equal(4f, host.player.splineDist);
			Assert.Empty(Object.FindObjectsOfType<Arch>());
		}

		[Fact]
		public void TheLevelDesignOffersThePatternsWhoseRangeHoldsTheDistance()
		{
			var host = Start();
			GameConfig.GameSettings.LevelDesign design = host.config.game.levelDesign;
			ObstacleDesign early = Pattern(10f);
			early.maxDist = 500f;
			ObstacleDesign late = Pattern(10f);
			late.minDist = 500f;
			design.designs = new List<ObstacleDesign> { early, late };

			// minDist is inclusive and maxDist exclusive: 499.9 still gives early, 500 gives late,
			// and 1000 gives nothing once late ends there.
			Assert.Equal(new[] { early }, design.GetLDs(0f));
			Assert.Equal(new[] { early }, design.GetLDs(499.9f));
			Assert.Equal(new[] { late }, design.GetLDs(500f));
			late.maxDist = 1000f;
			Assert.Empty(design.GetLDs(1000f));
			// GetLDs returns a new list, so clearing it leaves both designs in place.
			design.GetLDs(0f).Clear();
			Assert.Equal(2, design.designs.Count);
		}

		[Fact]
		public void SavedDataStartsWithSkinZeroAndCountsEachUnlockOnce()
		{
			// Clearing PlayerPrefs first means the defaults are read: skin 0 unlocked and
			// selected, one skin counted, a sensitivity of 1 and no coins.
			PlayerPrefs.DeleteAll();
			GameDatas datas = new GameDatas();
			Assert.True(datas.IsSkinUnlocked(0));
			Assert.Equal(0, datas.selectedSkinId);
			Assert.Equal(1, datas.unlockedSkinCount);
			Assert.Equal(1f, datas.sensitivity);
			Assert.Equal(0, datas.coins);

			datas.selectedSkinId = 3;
			// Unlocking skin 3 twice counts it once, and a new GameDatas reads back both the count
			// and the selection.
			datas.UnlockSkin(3);
			datas.UnlockSkin(3);
			datas = new GameDatas();
			Assert.Equal(2, datas.unlockedSkinCount);
			Assert.True(datas.IsSkinUnlocked(3));
			Assert.False(datas.IsSkinUnlocked(2));
			Assert.Equal(3, datas.selectedSkinId);
		}
	}
}
