/*
 * Plays whole runs through the host, using small level designs built with Scene's helpers, and
 * checks what the player would see. This covers the start, steering, blocks, pickups, slopes and
 * walls, arches, death and revive, the banking of a run's score, and pause. Each test taps to
 * start, advances frames with RunTo or Do, then reads the snake's distance, life, score and flags
 * along with the panels and the saved data.
 */
using System.Linq;
using Game.Entities;
using Game.Scene.MainScene.UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;
using ElementType = Game.GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element.ElementType;

namespace Game.Tests
{
	/// <summary>
	/// A run as the player plays it: start, steering, blocks, pickups, walls, arches, death,
	/// revive, the end of a run, pause.
	/// </summary>
	public class RunTests
	{
		[Fact]
		public void TheStartButtonAfterItsFirstSecondStartsARunThatSpeedsUpAlongAGrowingRoad()
		{
			var host = Start(Empty);
			BezierSpline spline = Object.FindObjectsOfType<BezierSpline>().Single();
			float length = spline.TotalLength;
			float firstCurveEnd = spline.FirstCurveEndDist;
			// Clicking StartButton within the first 30 frames does nothing: the snake stays at 4
			// and no run is playing.
			host.Do("click StartButton", "frames 30");
			Assert.Equal(4f, host.player.splineDist);
			Assert.False(host.sceneManager.gamePlaying);

			Transform head = host.player.GetComponentsInChildren<Transform>().Single(t => t.name == "Head");
			float start = head.position.z;
			// After 70 frames in all, the same click starts the run.
			host.Do("frames 40", "click StartButton", "frames 2");
			// The head rolls on from where it stood, and the balls trail behind it.
			Assert.InRange(head.position.z, start, start + 0.5f);
			float[] balls = Object.FindObjectsOfType<TailElement>().Select(ball => ball.transform.position.z).ToArray();
			Assert.Equal(balls.OrderByDescending(z => z), balls);
			Assert.All(balls, z => Assert.True(z < head.position.z));

			// About 600 frames later the snake is 90 to 110 along and faster than 10.4. The road
			// has grown longer, and its first curve now ends further along.
			host.Do("frames 598");

			Assert.True(host.sceneManager.gamePlaying);
			Assert.InRange(host.player.splineDist, 90f, 110f);
			Assert.True(host.player.speed > 10.4f);
			Assert.True(spline.TotalLength > length);
			Assert.True(spline.FirstCurveEndDist > firstCurveEnd);
			Vector3 road = spline.GetPointInWorldFromdist(host.player.splineDist);
			// The snake's world position stays on the road at its distance.
			Assert.True(Vector3.Distance(road, host.player.transform.position) < 0.01f);
		}

		[Fact]
		public void DragsAndKeysSteerWithinTheWallsAndOffTheEdgeTheSnakeFalls()
		{
			var host = Start(Pattern(60f, Item(ElementType.Wall, 0f, 60f, 0.5f, 0.25f, -0.75f), Line(50f, true, Absent, Absent, Absent, Absent, Absent)));
			host.Tap();
			host.RunTo(18f);
			// A drag of 40 puts the snake at posX 0.5.
			host.Do("touch", "drag 40", "frames 3");
			Assert.Equal(0.5f, host.player.posX, 3);

			host.Do("release", "key Horizontal -1", "frames 60", "key Horizontal 0");
			// The wall at -0.75, 0.25 wide, and half a ball hold the snake at -0.375.
			Assert.Equal(-0.375f, host.player.posX, 3);

			// Steering right, where no wall stands, carries the snake past 1.25 and off the edge.
			// It dies, and the game over popup opens.
			host.Do("key Horizontal 1", "frames 60");
			Assert.True(host.player.posX > 1.25f);
			Assert.True(host.player.isDead);
			Assert.True(host.Panel<GameOverPopup>().gameObject.activeSelf);
		}

		[Fact]
		public void BlocksCostBallsAndScoreUntilASpecialOneMakesTheSnakeBreakThemAtOnce()
		{
			var host = Start(Pattern(40f, Line(0f, false, 2), Line(10f, false, 1, true), Line(20f, true, 5)));
			host.Tap();
			// Lines at 0, 10 and 20 stand at 15, 25 and 35 on the road. The block of 2 costs two
			// of the six balls and scores 2.
			host.RunTo(16f);
			Assert.Equal(4, host.player.life);
			Assert.Equal(2, host.player.score);
			Assert.False(host.player.invincible);

			// The special block of 1 costs one ball and makes the snake invincible.
			host.RunTo(26f);
			Assert.Equal(3, host.player.life);
			Assert.Equal(3, host.player.score);
			Assert.True(host.player.invincible);

			// While invincible, the snake breaks the block of 5 for its 5 points with no ball
			// lost: 3 + 5 = 8, as the score line shows.
			host.RunTo(36f);
			Assert.Equal(3, host.player.life);
			Assert.Equal(8, host.player.score);
			Assert.Equal("8", host.Screen().Split('\n').Single(line => line.StartsWith("MainPanel/ScoreText")).Split(' ')[1]);
		}

		[Fact]
		public void ALifePickupAddsItsValueInBalls()
		{
			var host = Start(Pattern(20f, LifeItem(5f, 3), Line(15f, true, Absent, Absent, Absent, Absent, Absent)));
			Life life = Object.FindObjectsOfType<Life>().OrderBy(l => l.dist).First();
			host.Tap();
			host.RunTo(25f);

			// The 6 starting balls plus the pickup's 3 give 9, and the pickup is deactivated.
			Assert.Equal(9, host.player.life);
			Assert.False(life.gameObject.activeSelf);
		}

		[Fact]
		public void SlopesLiftTheSnakeAndDeathWallsKillItOrShatterWhenItIsInvincible()
		{
			var host = Start(Pattern(200f, Item(ElementType.Slope, 0f, 8f, 1f, 1f, 0f), Line(20f, false, 1, true), Item(ElementType.DeathWall, 30f, 1f, 0.5f, 1f, 0f), Item(ElementType.DeathWall, 150f, 1f, 0.5f, 1f, 0f), Line(190f, true, Absent, Absent, Absent, Absent, Absent)));
			host.Tap();
			// Just after the slope, which runs from 15 to 23 and is 1 high, the snake is still
			// about 1 up.
			host.RunTo(24f);
			Assert.True(host.player.posY > 0.95f);
			Assert.All(Object.FindObjectsOfType<Slope>().SelectMany(slope => slope.GetComponent<MeshFilter>().sharedMesh.uv), uv => Assert.True(float.IsFinite(uv.x)));

			// The special line at 35 makes the snake invincible, so the death wall at 45 shatters
			// instead of killing it.
			host.RunTo(50f);
			Assert.False(host.player.isDead);
			Wall shattered = Object.FindObjectsOfType<Wall>().Single(wall => wall.GetComponent<TriangleExplosion>() != null);
			Assert.Equal(45f, shattered.splineStartDist);

			// The second death wall, at 165, ends the run between 164 and 166.
			host.RunTo(200f);
			Assert.True(host.player.isDead);
			Assert.InRange(host.player.splineDist, 164f, 166f);
		}

		[Fact]
		public void PassingAnArchRaisesTheLevelChangesTheRoadColourAndStartsTheSpeedEffect()
		{
			var host = Start(Empty);
			host.Tap();
			host.RunTo(45f);
			Arch arch = Object.FindObjectsOfType<Arch>().Single();
			// The first arch shows 1, and the road takes the first colour band.
			Assert.Equal("1", arch.GetComponentInChildren<TMPro.TextMeshPro>().text);
			Assert.Equal(host.config.game.road.colorsBands[0], host.roadMaterial.color);

			host.RunTo(arch.dist);
			host.Do("frames 90");

			// Ninety frames after the arch, the level text reads Niveau 2, the road takes band 1,
			// the speed particles emit and the time scale is 1.
			Assert.Contains("MainPanel/LevelText: Niveau 2", host.Screen());
			Assert.Equal(host.config.game.road.colorsBands[1], host.roadMaterial.color);
			Assert.True(host.player.GetComponentsInChildren<ParticleSystem>().Single(fx => fx.name == "SpeedFx").emission.enabled);
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void DeathOffersARevive_AndWithoutOneTheRunEndsBankingItsScore()
		{
			var host = Start(Pattern(30f, Line(2f, false, 3), Item(ElementType.DeathWall, 10f, 1f, 0.5f, 1f, 0f), Line(20f, true, Absent, Absent, Absent, Absent, Absent)));
			BezierSpline spline = Object.FindObjectsOfType<BezierSpline>().Single();
			GameOverPopup popup = host.Panel<GameOverPopup>();
			host.Tap();
			// The line of 3 at 17 leaves 3 balls and a score of 3, and the death wall at 25 then
			// kills.
			host.RunTo(100f);
			Assert.True(host.player.isDead);
			Assert.True(popup.gameObject.activeSelf);
			string screen = host.Screen();
			Assert.Contains("GameOverPopup/ScoreText: 3", screen);
			Assert.Contains("GameOverPopup/BestScore: 3", screen);
			Assert.Contains("GameOverPopup/CoinText: +3", screen);

			// Reviving closes the popup, clears the death flag and the animator's PlayerDied, and
			// gives an invincible snake of 9 balls.
			host.Do("click ReviveButton", "frames 1");
			Assert.False(popup.gameObject.activeSelf);
			Assert.False(host.player.isDead);
			Assert.True(host.player.invincible);
			Assert.Equal(9, host.player.life);
			Assert.False(host.Panel<MainPanel>().GetComponent<Animator>().GetBool("PlayerDied"));

			host.RunTo(1000f);
			Assert.True(host.player.isDead);
			int score = host.player.score;
			int track = host.blockManager.currentArchID + 1;
			Assert.True(score > 3 && track > 1);
			// For 300 frames after the second death the popup still shows and nothing is banked.
			// Eighty more frames close it, add the score to coins, record the best score and
			// track, and reset the snake and the road: distance 4, with the first curve ending at
			// 5.
			host.Do("frames 300");
			Assert.True(popup.gameObject.activeSelf);
			Assert.Equal(0, GameManager.datas.coins);

			host.Do("frames 80");
			Assert.False(popup.gameObject.activeSelf);
			Assert.Equal(score, GameManager.datas.coins);
			Assert.Equal(score, GameManager.datas.bestScore);
			Assert.Equal(track, GameManager.datas.bestTrack);
			Assert.Contains("MainPanel/CoinsText: " + score, host.Screen());
			Assert.Equal(4f, host.player.splineDist);
			Assert.Equal(5f, spline.FirstCurveEndDist);
			Assert.False(host.sceneManager.gamePlaying);

			// A tap then starts a new run on the reset road.
			host.Tap();
			host.Do("frames 30");
			Assert.True(host.sceneManager.gamePlaying && host.player.splineDist > 6f);
		}

		[Fact]
		public void PauseStopsTheRunUntilATouchOrTheCloseButton_AndTheSliderIsSaved()
		{
			var host = Start(Empty);
			host.Tap();
			host.Do("frames 30", "click PauseButton");
			PausePopup popup = host.Panel<PausePopup>();
			float dist = host.player.splineDist;
			// While paused, 60 frames move nothing, and the sensitivity slider writes straight to
			// the saved data.
			host.Do("frames 60", "slider SensitivitySlider 1.5");
			Assert.Equal(dist, host.player.splineDist);
			Assert.True(popup.gameObject.activeSelf);
			Assert.False(host.sceneManager.gamePlaying);
			Assert.Equal(1.5f, GameManager.datas.sensitivity);

			// A tap closes the pause popup, and the run goes on.
			host.Tap();
			host.Do("frames 30");
			Assert.False(popup.gameObject.activeSelf);
			Assert.True(host.player.splineDist > dist);

			// CloseButton also resumes the run, with the time scale back at 1.
			host.Do("click PauseButton", "frames 10", "click CloseButton", "frames 30");
			Assert.True(host.sceneManager.gamePlaying);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(popup.gameObject.activeSelf);
		}
	}
}
