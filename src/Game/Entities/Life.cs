/*
 * A collectible carrying a life amount. Configure picks the amount and writes it into the text
 * label. The first trigger contact from a rigidbody tagged Player adds that amount to the player,
 * spawns a short-lived explosion effect and hides the object. ShowValue fires the reveal animation
 * once, and SetSkin swaps the shared material.
 */
using UnityEngine;
using TMPro;

namespace Game.Entities
{
    public class Life : ACollectibles
    {
        [SerializeField]
        TextMeshPro m_text = default;
        [SerializeField]
        new Renderer renderer = default;
        [SerializeField]
        Animator m_animator = default;

        int life {
            get;
            set;
        }
        public float dist {
            get;
            private set;
        }

        /// <summary>
        /// A non-zero element.value is used as is. Zero means a range: in play mode an integer is
        /// drawn from minValue up to but not including maxValue, while in the editor the label
        /// shows both bounds and life stays 0.
        /// </summary>
        public void Configure(GameConfig.GameSettings.LevelDesign.ObstacleDesign.Element element, float dist)
        {
            int toSet = element.value;

            if (toSet == 0) {
                if (Application.isPlaying) {
                    toSet = Random.Range(element.minValue, element.maxValue);
                    m_text.text = toSet.ToString();
                } else {
                    m_text.text = element.minValue + "?" + element.maxValue;
                }
            } else {
                m_text.text = toSet.ToString();
            }

            life = toSet;
            this.dist = dist;
        }

        private void OnTriggerEnter(Collider collision)
        {
            // Colliders without a rigidbody are ignored, and the tag is read from the rigidbody
            // rather than from the collider.
            if (collision.attachedRigidbody != null) {
                switch (collision.attachedRigidbody.tag) {
                    case "Player":
                        Player player = collision.attachedRigidbody.GetComponent<Player>();
                        player.AddLife(life);
                        // The effect instance is destroyed after one second, while the collectible
                        // itself is only deactivated.
                        Destroy(Instantiate(GameManager.assets.ballExplosionFx, transform.position, Quaternion.identity), 1f);
                        gameObject.SetActive(false);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Guards ShowValue so the Show trigger is set only the first time.
        /// </summary>
        bool shown;

        public void ShowValue()
        {
            if (!shown)
            {
                shown = true;
                m_animator.SetTrigger("Show");
            }
        }

        public void SetSkin(Material material)
        {
            renderer.sharedMaterial = material;
        }
    }
}
