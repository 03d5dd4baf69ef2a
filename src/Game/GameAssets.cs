/*
 * Groups the prefabs, effects, meshes, materials, sprites and audio mixer that other game code
 * spawns or applies; it is created as an asset from the Game menu.
 */
using UnityEngine;
using UnityEngine.Audio;
using Game.Entities;

namespace Game
{
	[CreateAssetMenu(fileName = "GameAssets", menuName = "Game/GameAssets", order = 1)]
	public class GameAssets : ScriptableObject
	{
		public AudioMixer audioMixer;

		public Player playerPrefab;
		public Block blockPrefab;
        public BlockLine blockLinePrefab;
        public Life lifePrefab;
		public Wall wallPrefab;
        /// <summary>
        /// Death walls are built with the same Wall component type as regular walls.
        /// </summary>
        public Wall deathWallPrefab;
		public Slope slopePrefab;
		public Arch archPrefab;
		public GameObject ballExplosionFx;
        public GameObject blockExplosionFx;

		public Sprite[] skinSprites;
		public Material[] skinMaterials;

        public Mesh lifeMesh;
        public Mesh blockLineMesh;

        public Material tranparentMat;
	}
}
