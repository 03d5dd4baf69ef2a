/*
 * Cycles the lava material's texture through the frame list, advancing speed frames per second.
 */
using UnityEngine;

public class LavaAnimation : MonoBehaviour {
	
	public Material lavaMat;
	public Texture[] textures;
	public float speed = 1.0f;

	void Update()
	{
		// Speed 2 at 1.6 seconds gives frame 3, wrapping around the frame count.
		lavaMat.mainTexture = textures[(int)(Time.timeSinceLevelLoad * speed) % textures.Length];
	}
}
