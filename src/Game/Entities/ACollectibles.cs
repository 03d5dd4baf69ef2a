/*
 * Marker component that forces a Collider on its object.
 */
using UnityEngine;

namespace Game.Entities
{
    [RequireComponent(typeof(Collider))]
    public class ACollectibles : MonoBehaviour
    {

    }
}
