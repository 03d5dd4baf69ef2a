/*
 * Checks smaller parts of the scene one at a time. These are the remote settings read from the
 * file named by REMOTE_SETTINGS, the ConfigureFake previews of walls and slopes, the life pickup's
 * label in and out of play mode, the lava's texture cycle with the camera follow, the power-up
 * trigger and the triangle explosion. Most tests start a scene only for its assets, then build
 * objects straight from the prefabs and check mesh vertices, labels and object counts rather than
 * playing a run.
 */
using System;
using System.IO;
using System.Linq;
using Game.Entities;
using MainScene;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;
using Element = Game.GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element;

namespace Game.Tests
{
	/// <summary>
	/// Remote settings, the level-design previews and the smaller scripts of the scene.
	/// </summary>
	public class PiecesTests
	{
		[Fact]
		public void RemoteSettingsApplyAtStartAndOnAnUpdate()
		{
			var host = Start();
			// With no remote file the defaults hold: a life of 6 and a sensitivity of 1.25.
			Assert.Equal(6, host.player.life);
			Assert.Equal(1.25f, host.config.game.player.sensitivity);

			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "{\"PlayerBaseLife\": 9}");
				// Load reads the JSON file that this variable names. The finally block clears both
				// the variable and the file, so no later scene picks them up.
				Environment.SetEnvironmentVariable("REMOTE_SETTINGS", file);
				host = MainSceneHost.Load();
				Assert.Equal(9, host.player.life);
				// The snake's label reads 8 for a life of 9.
				Assert.Equal("8", host.player.GetComponentInChildren<TextMeshPro>().text);
				// ReviveTimer is absent from the file, so the revive time keeps its value of 5.
				Assert.Equal(5f, host.config.game.reviveTime);

				File.WriteAllText(file, "{\"PlayerBaseLife\": 9, \"ReviveTimer\": 2.5}");
				// ForceUpdate rereads the file and changes the loaded host's config in place, with
				// no new Load.
				RemoteSettings.ForceUpdate();
				Assert.Equal(2.5f, host.config.game.reviveTime);
			}
			finally
			{
				Environment.SetEnvironmentVariable("REMOTE_SETTINGS", null);
				File.Delete(file);
			}
		}

		[Fact]
		public void LevelDesignPreviewsBuildStraightMeshesAndShowARandomLifeAsItsRange()
		{
			var host = Start();
			Wall wall = UnityEngine.Object.Instantiate(host.assets.wallPrefab);
			// These values give a box 2 wide, from x −0.5 to 1.5, that is 1 high and 10 long, with
			// 12 vertices.
			wall.ConfigureFake(0f, 10f, 1f, 2f, 0.5f);
			Vector3[] vertices = wall.GetComponent<MeshFilter>().sharedMesh.vertices;
			Assert.Equal(12, vertices.Length);
			Assert.Equal(-0.5f, vertices.Min(v => v.x));
			Assert.Equal(1.5f, vertices.Max(v => v.x));
			Assert.Equal(1f, vertices.Max(v => v.y));
			Assert.Equal(10f, vertices.Max(v => v.z));

			AnimationCurve line = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
			AnimationCurve one = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
			// With curves the mesh has 52 vertices. The rising curve moves the outer edge from x
			// 0.5 at z 0 to 1.5 at z 10.
			wall.ConfigureFake(0f, 10f, line, one, one);
			vertices = wall.GetComponent<MeshFilter>().sharedMesh.vertices;
			Assert.Equal(12 * 4 + 4, vertices.Length);
			Assert.Equal(1.5f, vertices.Where(v => v.z == 10f).Max(v => v.x), 4);
			Assert.Equal(0.5f, vertices.Where(v => v.z == 0f).Max(v => v.x), 4);
			// A null first curve is accepted, and the height stays at 1.
			wall.ConfigureFake(0f, 10f, null, line, one);
			Assert.Equal(1f, wall.GetComponent<MeshFilter>().sharedMesh.vertices.Max(v => v.y), 4);

			Slope slope = UnityEngine.Object.Instantiate(host.assets.slopePrefab);
			// The slope rises from y 0 at its start to 2 at z 10, and its UVs must stay finite.
			slope.ConfigureFake(0f, 10f, 2f, 1f, 0f);
			vertices = slope.GetComponent<MeshFilter>().sharedMesh.vertices;
			Assert.Equal(8, vertices.Length);
			Assert.All(vertices.Where(v => v.z == 0f), v => Assert.Equal(0f, v.y));
			Assert.Equal(2f, vertices.Where(v => v.z == 10f).Max(v => v.y));
			Assert.All(slope.GetComponent<MeshFilter>().sharedMesh.uv, uv => Assert.True(float.IsFinite(uv.x)));

			Life life = UnityEngine.Object.Instantiate(host.assets.lifePrefab);
			Element element = new Element { type = Element.ElementType.Life, value = 0, minValue = 1, maxValue = 5 };
			// Outside play mode the label shows the range as "min?max". In play mode it shows a
			// drawn value, which here stays from 1 to 4.
			Application.isPlaying = false;
			life.Configure(element, 0f);
			Assert.Equal("1?5", life.GetComponentInChildren<TextMeshPro>().text);
			Application.isPlaying = true;
			life.Configure(element, 0f);
			Assert.InRange(int.Parse(life.GetComponentInChildren<TextMeshPro>().text), 1, 4);
		}

		[Fact]
		public void LavaCyclesItsFramesAndTheCameraFollowsItsTargetAndSnapsOnReset()
		{
			var host = Start(Empty);
			// At speed 2 over four textures the frame index is floor(time × 2) mod 4. This is
			// checked at two different times.
			host.lava.speed = 2f;
			Transform target = host.player.GetComponentsInChildren<Transform>().Single(t => t.name == "CameraTarget");
			Transform camera = host.cameraFollow.transform;
			Assert.Equal(target.position, camera.position);

			host.Tap();
			host.Do("frames 100");
			Assert.Same(host.lava.textures[(int)(Time.timeSinceLevelLoad * 2f) % 4], host.lava.lavaMat.mainTexture);
			host.Do("frames 30");
			Assert.Same(host.lava.textures[(int)(Time.timeSinceLevelLoad * 2f) % 4], host.lava.lavaMat.mainTexture);
			// While the snake moves, the camera trails its target by 0.05 to 2. ResetPosition then
			// removes the lag at once.
			float lag = Vector3.Distance(target.position, camera.position);
			Assert.InRange(lag, 0.05f, 2f);

			host.cameraFollow.ResetPosition();
			Assert.Equal(target.position, camera.position);
		}

		[Fact]
		public void APowerUpVanishesWhenAPlayerTaggedColliderEntersIt()
		{
			Start();
			GameObject powerUp = new GameObject("PowerUp");
			powerUp.AddComponent<SphereCollider>().isTrigger = true;
			powerUp.AddComponent<PowerUp>();
			GameObject probe = new GameObject("Probe");
			probe.AddComponent<Rigidbody>();
			probe.AddComponent<SphereCollider>();
			probe.transform.position = new Vector3(0f, 100f, 0f);
			Engine.Frames(5);
			Assert.True(powerUp != null);

			// An untagged body inside the trigger leaves the power-up alive.
			probe.transform.position = new Vector3(0.5f, 0f, 0f);
			Engine.Frames(5);
			Assert.True(powerUp != null);

			// Once tagged, the probe is moved out and back in so that it enters the trigger again.
			// Unity's overloaded == then reports the destroyed power-up as null.
			probe.tag = "Player";
			probe.transform.position = new Vector3(0f, 100f, 0f);
			Engine.Frames(2);
			probe.transform.position = new Vector3(0.5f, 0f, 0f);
			Engine.Frames(5);
			Assert.True(powerUp == null);
		}

		[Fact]
		public void ATriangleExplosionMakesOneFragmentPerTriangleAndClearsThemWithin1Second()
		{
			var host = Start();
			Wall wall = UnityEngine.Object.Instantiate(host.assets.wallPrefab);
			wall.ConfigureFake(0f, 10f, 1f, 2f, 0f);
			int triangles = wall.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3;

			// Each triangle becomes a rigidbody named "Triangle …", and the wall's own renderer is
			// turned off.
			wall.gameObject.AddComponent<TriangleExplosion>().SplitMesh(false, Vector3.zero, 10f, 5f);
			Assert.Equal(triangles, UnityEngine.Object.FindObjectsOfType<Rigidbody>().Count(body => body.name.StartsWith("Triangle ")));
			Assert.False(wall.GetComponent<Renderer>().enabled);

			// After 65 frames every fragment is gone, while the wall object itself remains.
			Engine.Frames(65);
			Assert.Equal(0, UnityEngine.Object.FindObjectsOfType<Rigidbody>().Count(body => body.name.StartsWith("Triangle ")));
			Assert.True(wall != null);
		}
	}
}
