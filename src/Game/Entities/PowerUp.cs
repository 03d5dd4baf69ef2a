/*
 * A collectible that destroys its game object when a collider tagged Player enters its trigger.
 * Unlike Life, it checks the collider's own tag and gives the player nothing itself.
 */
using UnityEngine;

namespace Game.Entities
{
    public class PowerUp : ACollectibles
    {
        public enum Type
        {
            PowerUp,
            CadencyUp,
            Invincibility,
            Magnet
        }

        Type type {
            get; set;
        }

        private void OnTriggerEnter(Collider collision)
        {
            switch (collision.tag) {
                case "Player":
                    Destroy(gameObject);
                    break;
                default:
                    break;
            }
        }
    }
}
