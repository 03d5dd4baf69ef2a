using UnityEngine;

namespace Game
{
	/// <summary>
	/// Smooths towards the target each physics step. The lerp factor speed × fixedDeltaTime must
	/// stay below 1, or the camera overshoots.
	/// </summary>
	public class CameraFollow : MonoBehaviour
	{
		#region Members

		[SerializeField]
		Transform target = default;

		[SerializeField]
		Animator animator = default;

		public float pursuitSpeed = 10f;
		public float pursuitRotationSpeed = 2f;

		#endregion

		#region InternalMethods

		/// <summary>
		/// Raises the fixed update event.
		/// </summary>
		void FixedUpdate()
		{
			transform.position = Vector3.Lerp(transform.position, target.position, pursuitSpeed * Time.fixedDeltaTime);
			transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, pursuitRotationSpeed * Time.fixedDeltaTime);
		}

		#endregion

		#region PublicMethods

		/// <summary>
		/// Reset position.
		/// </summary>
		public void ResetPosition()
		{
			// Snaps straight to the target so the camera does not sweep across the map after a
			// restart.
			transform.position = target.position;
			transform.rotation = target.rotation;
		}

		/// <summary>
		/// Sets the fov.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void SetFov(bool value)
		{
			animator.SetBool("FovUp", value);
		}


		#endregion
	}
}
