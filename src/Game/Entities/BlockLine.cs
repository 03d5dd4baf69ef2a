/*
 * Builds a row of Block children from an array of block descriptions, spaces them along local X,
 * and tells how far a point crossing the row may move. Configure must run first. It records dist,
 * then instantiates and configures each block. It subscribes to each block's onDestroyed event so
 * the list drops that block, and finally applies the player life to every block through ResetLife.
 * GetLimmits then scans the blocks still in the list to narrow the lateral range or raise the
 * floor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Entities
{
    public class BlockLine : MonoBehaviour
    {
        [SerializeField]
        float m_spaceBetweenBlocks = default;
        [SerializeField]
        Block m_blockPrefab = default;

        /// <summary>
        /// Holds only blocks that have not raised onDestroyed, because OnBlockDestroyed removes
        /// them; ResetLife and GetLimmits iterate this list.
        /// </summary>
        List<Block> m_blocks = new List<Block>();

        public float dist {
            get;
            private set;
        }

        public bool complete {
            get;
            private set;
        }

        public void ResetLife(int playerLife)
        {
            for (int i = 0; i < m_blocks.Count; i++) {
                m_blocks[i].ResetLife(playerLife);
            }
        }

        List<int> GetRandomBlockPositions(int count)
        {
            List<int> indexes = new List<int>();

            for (int i = 0; i < count; i++)
            {
                int random = 0;

                do {
                    random = Random.Range(-2, 3);
                } while (indexes.Contains(random));

                indexes.Add(random);
            }

            return indexes;
        }

        public void Configure(float dist, int playerLife, GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element.BlocInfo[] blockInfos, int levelPerBand, List<Color> colorBands)
        {
            this.dist = dist;

            for (int i = 0; i < blockInfos.Length; i++)
            {
                GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element.BlocInfo info = blockInfos[i];

                Block b = Instantiate(m_blockPrefab, transform, false);
                // Block i sits at x = i * spacing - 1, so with spacing 0.5 the first three blocks
                // land at -1, -0.5 and 0, and all are pushed 0.25 forward.
                b.transform.localPosition = Vector3.right * (i * m_spaceBetweenBlocks - 1f) + Vector3.forward * 0.25f;
                b.Configure(dist, info, levelPerBand, colorBands);

                m_blocks.Add(b);
                b.onDestroyed += OnBlockDestroyed;
            }

            // Runs after the loop so every newly added block receives the life value.
            ResetLife(playerLife);
        }

        void OnBlockDestroyed(Block block)
        {
            m_blocks.Remove(block);
        }

        /// <summary>
        /// Returns min, max and height packed into a Vector3. Below height 0.5, an active block to
        /// the right of posX lowers max to its x minus 0.25, and one to the left raises min to its
        /// x plus 0.25; only a nearer block can tighten further. At or above 0.5, a block within
        /// 0.25 of posX sets height to 0.5. Example: posX 0, posY 0, blocks at -1 and 0.5 give
        /// (-0.75, 0.25, 0).
        /// </summary>
        public Vector3 GetLimmits(float posX, float posY)
        {
            float min = -3f;
            float max = 3f;
            float height = 0f;

            for (int i = 0; i < m_blocks.Count; i++) {
                if (m_blocks[i].gameObject.activeInHierarchy) {
                    float blockPosX = m_blocks[i].transform.localPosition.x;

                    if (posY < 0.5f) {
                        if (posX < blockPosX && max > blockPosX) {
                            max = blockPosX - 0.25f;
                        } else if (posX > blockPosX && min < blockPosX) {
                            min = blockPosX + 0.25f;
                        }
                    } else if (posX > blockPosX - 0.25f && posX < blockPosX + 0.25f) {
                        height = 0.5f;
                    }
                }
            }

            return new Vector3(min, max, height);
        }
    }
}
