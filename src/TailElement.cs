using UnityEngine;

public class TailElement : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private Renderer renderer;
    [SerializeField] private Transform graphics;

    void Awake()
    {
        // One-off 20 degree tilt around local z.
        graphics.Rotate(0, 0, 20);

    }

    public void SetSkin(Material material)
    {
        renderer.material = material;
    }

    public void PlayAnimation(string triggerName)
    {
        animator.SetTrigger(triggerName);
    }

    internal void Rotate(Vector3 rotationAxis, float angle)
    {
        // Pivoting on its own position turns it in place; world-space axis, angle in degrees.
        graphics.RotateAround(graphics.position, rotationAxis, angle);
    }
}
