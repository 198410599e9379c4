/*
 * Catmull-Rom curve through a list of points, sampled by t from 0 (first point) to 1 (last point).
 */
using UnityEngine;

namespace Battlemass
{
	public static class Spline {
		/// <summary>
		/// The points are spread evenly over t, one segment between each pair; the ends are
		/// extended by repeating the first and last point.
		/// </summary>
		public static Vector3 Interp(Vector3[] pts, float t) {
			if(pts.Length == 1) {
				return pts[0];
			}
			int segments = pts.Length - 1;
			float pos = Mathf.Clamp01(t) * segments;
			int seg = Mathf.Min(Mathf.FloorToInt(pos), segments - 1);
			float u = pos - seg;

			Vector3 p0 = pts[Mathf.Max(seg - 1, 0)];
			Vector3 p1 = pts[seg];
			Vector3 p2 = pts[seg + 1];
			Vector3 p3 = pts[Mathf.Min(seg + 2, segments)];

			float u2 = u * u;
			float u3 = u2 * u;
			return 0.5f * (2f * p1
				+ (p2 - p0) * u
				+ (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2
				+ (3f * p1 - p0 - 3f * p2 + p3) * u3);
		}
	}
}
