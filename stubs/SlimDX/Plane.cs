// Stand-in for SlimDX: a plane n.p + D = 0 (fields Normal, D), computing as D3DX does.
using System.Runtime.InteropServices;

namespace SlimDX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Plane
	{
		public Vector3 Normal;
		public float D;

		/// <summary>
		/// The plane through point with the given normal (kept as given).
		/// </summary>
		public Plane(Vector3 point, Vector3 normal)
		{
			Normal = normal;
			D = -Vector3.Dot(normal, point);
		}

		/// <summary>
		/// Where the line through start and end meets the plane; false only when the line is parallel
		/// to it. The point may lie beyond start or end.
		/// </summary>
		public static bool Intersects(Plane plane, Vector3 start, Vector3 end, out Vector3 point)
		{
			Vector3 dir = end - start;
			float dot = Vector3.Dot(plane.Normal, dir);
			if (dot == 0f)
			{
				point = Vector3.Zero;
				return false;
			}
			float t = (plane.D + Vector3.Dot(plane.Normal, start)) / dot;
			point = start - t * dir;
			return true;
		}
	}
}
