using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The road: a chain of cubic Bézier curves in local space, addressed by the distance along
	/// the road from where it began. Dropping the first curve leaves every other distance as it
	/// was; a distance outside the held curves is clamped to them.
	/// </summary>
	public class BezierSpline : MonoBehaviour
	{
		/// <summary>
		/// Samples per curve in the arc-length table.
		/// </summary>
		const int k_samples = 100;

		sealed class Curve
		{
			public Vector3 p0;
			public Vector3 p1;
			public Vector3 p2;
			public Vector3 p3;
			public float startDist;
			public float startAngle;
			public float endAngle;

			/// <summary>
			/// Arc length from the curve's start at t = i / k_samples.
			/// </summary>
			public float[] lengths = new float[k_samples + 1];

			public float length => lengths[k_samples];
			public float endDist => startDist + length;

			public Curve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float startDist, float startAngle, float endAngle)
			{
				this.p0 = p0;
				this.p1 = p1;
				this.p2 = p2;
				this.p3 = p3;
				this.startDist = startDist;
				this.startAngle = startAngle;
				this.endAngle = endAngle;

				Vector3 previous = p0;
				for (int i = 1; i <= k_samples; i++)
				{
					Vector3 point = GetPoint((float)i / k_samples);
					lengths[i] = lengths[i - 1] + Vector3.Distance(previous, point);
					previous = point;
				}
			}

			public Vector3 GetPoint(float t)
			{
				float u = 1f - t;
				return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
			}

			public Vector3 GetDerivative(float t)
			{
				float u = 1f - t;
				return (p1 - p0) * (3f * u * u) + (p2 - p1) * (6f * u * t) + (p3 - p2) * (3f * t * t);
			}

			/// <summary>
			/// The parameter t at a distance from the curve's start, read off the arc-length table.
			/// </summary>
			public float GetT(float dist)
			{
				int low = 0;
				int high = k_samples;
				while (high - low > 1)
				{
					int middle = (low + high) / 2;
					if (lengths[middle] < dist)
					{
						low = middle;
					}
					else
					{
						high = middle;
					}
				}
				float span = lengths[high] - lengths[low];
				float fraction = span > 0f ? (dist - lengths[low]) / span : 0f;
				return Mathf.Clamp01((low + fraction) / k_samples);
			}
		}

		List<Curve> m_curves = new List<Curve>();

		#region Accessors

		public float TotalLength
		{
			get
			{
				return m_curves[m_curves.Count - 1].endDist;
			}
		}

		public float FirstCurveEndDist
		{
			get
			{
				return m_curves[0].endDist;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Drops every curve and starts again at the local origin with one straight curve of that
		/// length along +Z, without bank; distances restart at 0.
		/// </summary>
		public void Reset(float length)
		{
			m_curves.Clear();
			m_curves.Add(new Curve(Vector3.zero, Vector3.forward * (length / 3f), Vector3.forward * (length * 2f / 3f), Vector3.forward * length, 0f, 0f, 0f));
		}

		/// <summary>
		/// Appends a curve from the current end through base1 and base2 to point; its bank goes
		/// from the previous end's angle to angle, in degrees.
		/// </summary>
		public void AddCurveAtEnd(Vector3 base1, Vector3 base2, Vector3 point, float angle)
		{
			Curve last = m_curves[m_curves.Count - 1];
			m_curves.Add(new Curve(last.p3, base1, base2, point, last.endDist, last.endAngle, angle));
		}

		/// <summary>
		/// Drops the first curve; the last one is always kept.
		/// </summary>
		public void RemoveFirstCurve()
		{
			if (m_curves.Count > 1)
			{
				m_curves.RemoveAt(0);
			}
		}

		public Vector3 GetPointFromDist(float dist)
		{
			Curve curve = Find(ref dist);
			return curve.GetPoint(curve.GetT(dist));
		}

		public Vector3 GetPointInWorldFromdist(float dist)
		{
			return transform.TransformPoint(GetPointFromDist(dist));
		}

		public Vector3 GetDirectionFromdist(float dist)
		{
			Curve curve = Find(ref dist);
			return curve.GetDerivative(curve.GetT(dist)).normalized;
		}

		public float GetAngleFromdist(float dist)
		{
			Curve curve = Find(ref dist);
			return Mathf.Lerp(curve.startAngle, curve.endAngle, dist / curve.length);
		}

		/// <summary>
		/// The side vector Cross(direction, up), before any bank; callers roll it themselves.
		/// </summary>
		public Vector3 GetNormalFromdist(float dist)
		{
			return Vector3.Cross(GetDirectionFromdist(dist), Vector3.up).normalized;
		}

		/// <summary>
		/// The curve holding the distance, which is clamped to the held curves and made relative
		/// to that curve's start.
		/// </summary>
		Curve Find(ref float dist)
		{
			dist = Mathf.Clamp(dist, m_curves[0].startDist, TotalLength);
			int i = 0;
			while (i < m_curves.Count - 1 && dist > m_curves[i].endDist)
			{
				i++;
			}
			dist -= m_curves[i].startDist;
			return m_curves[i];
		}

		#endregion
	}
}
