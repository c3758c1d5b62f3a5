// Part of the stand-in for the Unity engine: colliders and ray casts against them.
using System;

namespace UnityEngine
{
	public static partial class Physics
	{
		/// <summary>The nearest hit among the enabled colliders of active objects.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (Collider c in Object.Found<Collider>())
			{
				if (c.Raycast(ray, out RaycastHit hit, found ? hitInfo.distance : maxDistance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}
	}

	/// <summary>
	/// A shape that rays hit. As in the engine, a ray hits only surfaces facing it, so a ray that
	/// starts inside a sphere or box misses it.
	/// </summary>
	public abstract partial class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>World-space box around the shape.</summary>
		public Bounds bounds { get { return WorldBounds(); } }

		/// <summary>Tests this collider alone (a disabled one is never hit).</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!enabled || !Cast(ray, maxDistance, out float distance, out Vector3 normal))
				return false;
			if (Vector3.Dot(normal, ray.direction) > 0f)
				normal = -normal;
			hitInfo.point = ray.GetPoint(distance);
			hitInfo.normal = normal.normalized;
			hitInfo.distance = distance;
			hitInfo.collider = this;
			return true;
		}

		internal abstract bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal);
		internal abstract Bounds WorldBounds();

		/// <summary>
		/// The ray in local space. Its direction keeps the world length of one unit, so a distance
		/// along it is the world distance.
		/// </summary>
		internal void ToLocal(Ray ray, out Vector3 origin, out Vector3 direction)
		{
			Transform t = transform;
			origin = t.InverseTransformPoint(ray.origin);
			direction = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
		}

		/// <summary>A local surface normal in world space (its sign is set later).</summary>
		internal Vector3 NormalToWorld(Vector3 n)
		{
			Vector3 t1 = Vector3.Cross(n, Mathf.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up);
			Vector3 t2 = Vector3.Cross(n, t1);
			Transform t = transform;
			Vector3 o = t.TransformPoint(Vector3.zero);
			return Vector3.Cross(t.TransformPoint(t1) - o, t.TransformPoint(t2) - o);
		}
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		/// <summary>The sphere stays round: its radius grows with the largest scale axis.</summary>
		private float worldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center);
			float r = worldRadius;
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
			float disc = b * b - q;
			distance = -b - MathF.Sqrt(MathF.Max(disc, 0f));
			normal = ray.GetPoint(distance) - c;
			return q > 0f && disc >= 0f && distance >= 0f && distance <= maxDistance;
		}

		internal override Bounds WorldBounds()
		{
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * worldRadius));
		}
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			ToLocal(ray, out Vector3 o, out Vector3 d);
			Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			int axis = 0;
			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
						tNear = float.PositiveInfinity;
					continue;
				}
				float t0 = (lo[i] - o[i]) / d[i], t1 = (hi[i] - o[i]) / d[i];
				if (t0 > t1)
					(t0, t1) = (t1, t0);
				if (t0 > tNear)
				{
					tNear = t0;
					axis = i;
				}
				tFar = MathF.Min(tFar, t1);
			}
			distance = tNear;
			Vector3 n = Vector3.zero;
			n[axis] = 1f;
			normal = NormalToWorld(n);
			return tNear <= tFar && tNear >= 0f && tNear <= maxDistance;
		}

		internal override Bounds WorldBounds() { return transform.TransformBounds(new Bounds(center, size)); }
	}

	/// <summary>
	/// Rays hit the front faces of the triangles of sharedMesh as it was when assigned (the
	/// triangles are copied into a bounding volume tree then).
	/// </summary>
	public partial class MeshCollider : Collider
	{
		private Mesh m_sharedMesh;
		private TriangleTree m_tree;

		public Mesh sharedMesh
		{
			get { return m_sharedMesh; }
			set
			{
				m_sharedMesh = value;
				m_tree = value != null ? new TriangleTree(value.sharedVertices, value.sharedTriangles) : null;
			}
		}

		internal override bool Cast(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			if (m_tree == null)
				return false;
			ToLocal(ray, out Vector3 o, out Vector3 d);
			int tri = m_tree.Cast(o, d, maxDistance, out distance);
			if (tri < 0)
				return false;
			Transform t = transform;
			Vector3 a = t.TransformPoint(m_tree.vertices[m_tree.triangles[tri]]);
			Vector3 b = t.TransformPoint(m_tree.vertices[m_tree.triangles[tri + 1]]);
			Vector3 c = t.TransformPoint(m_tree.vertices[m_tree.triangles[tri + 2]]);
			normal = Vector3.Cross(b - a, c - a);
			return true;
		}

		internal override Bounds WorldBounds()
		{
			return m_tree != null ? transform.TransformBounds(m_tree.bounds) : new Bounds(transform.position, Vector3.zero);
		}

		/// <summary>A bounding volume hierarchy over the triangles, built once.</summary>
		private sealed class TriangleTree
		{
			private sealed class Node
			{
				public Vector3 min, max;
				public Node a, b; // the two halves, or null for a leaf
				public int start, count;
			}

			public readonly Vector3[] vertices;
			public readonly int[] triangles;
			public readonly Bounds bounds;
			private readonly int[] m_order; // index of each triangle's first corner, in leaf order
			private readonly float[] m_keys;
			private readonly Vector3[] m_centres;
			private readonly Node m_root;

			public TriangleTree(Vector3[] vertices, int[] triangles)
			{
				this.vertices = vertices;
				this.triangles = triangles;
				int n = triangles.Length / 3;
				m_order = new int[n];
				m_keys = new float[n];
				m_centres = new Vector3[n];
				for (int i = 0; i < n; i++)
				{
					m_order[i] = i * 3;
					m_centres[i] = (vertices[triangles[i * 3]] + vertices[triangles[i * 3 + 1]] + vertices[triangles[i * 3 + 2]]) / 3f;
				}
				m_root = Build(0, n);
				bounds.SetMinMax(m_root.min, m_root.max);
			}

			private Node Build(int start, int count)
			{
				Vector3 min = Vector3.one * float.PositiveInfinity, max = -min;
				Vector3 cmin = min, cmax = max;
				for (int i = start; i < start + count; i++)
				{
					int tri = m_order[i];
					for (int k = 0; k < 3; k++)
					{
						Vector3 v = vertices[triangles[tri + k]];
						min = Vector3.Min(min, v);
						max = Vector3.Max(max, v);
					}
					Vector3 c = m_centres[tri / 3];
					cmin = Vector3.Min(cmin, c);
					cmax = Vector3.Max(cmax, c);
				}
				var node = new Node { min = min, max = max, start = start, count = count };
				if (count > 4)
				{
					Vector3 ext = cmax - cmin;
					int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
					for (int i = start; i < start + count; i++)
						m_keys[i] = m_centres[m_order[i] / 3][axis];
					Array.Sort(m_keys, m_order, start, count);
					node.a = Build(start, count / 2);
					node.b = Build(start + count / 2, count - count / 2);
				}
				return node;
			}

			/// <summary>The first corner index of the nearest front-facing triangle hit, or -1.</summary>
			public int Cast(Vector3 o, Vector3 d, float maxDistance, out float distance)
			{
				distance = maxDistance;
				int best = -1;
				Cast(m_root, o, d, new Vector3(1f / d.x, 1f / d.y, 1f / d.z), ref distance, ref best);
				return best;
			}

			private void Cast(Node node, Vector3 o, Vector3 d, Vector3 inv, ref float distance, ref int best)
			{
				if (!HitsBox(node.min, node.max, o, inv, distance))
					return;
				if (node.a != null)
				{
					Cast(node.b, o, d, inv, ref distance, ref best);
					Cast(node.a, o, d, inv, ref distance, ref best);
					return;
				}
				for (int i = node.start; i < node.start + node.count; i++)
				{
					int tri = m_order[i];
					if (HitsTriangle(tri, o, d, distance, out float t))
					{
						distance = t;
						best = tri;
					}
				}
			}

			private static bool HitsBox(Vector3 min, Vector3 max, Vector3 o, Vector3 inv, float maxDistance)
			{
				float t0 = (min.x - o.x) * inv.x, t1 = (max.x - o.x) * inv.x;
				float tmin = MathF.Min(t0, t1), tmax = MathF.Max(t0, t1);
				t0 = (min.y - o.y) * inv.y;
				t1 = (max.y - o.y) * inv.y;
				tmin = MathF.Max(tmin, MathF.Min(t0, t1));
				tmax = MathF.Min(tmax, MathF.Max(t0, t1));
				t0 = (min.z - o.z) * inv.z;
				t1 = (max.z - o.z) * inv.z;
				tmin = MathF.Max(tmin, MathF.Min(t0, t1));
				tmax = MathF.Min(tmax, MathF.Max(t0, t1));
				// NaN (a zero direction component on a box face) counts as a hit.
				return !(tmax < tmin) && !(tmax < 0f) && !(tmin > maxDistance);
			}

			/// <summary>Front faces only: corners clockwise as seen from the ray's origin.</summary>
			private bool HitsTriangle(int tri, Vector3 o, Vector3 d, float maxDistance, out float t)
			{
				t = 0f;
				Vector3 a = vertices[triangles[tri]];
				Vector3 e1 = vertices[triangles[tri + 1]] - a, e2 = vertices[triangles[tri + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (!(det > 0f))
					return false;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p);
				if (u < 0f || u > det)
					return false;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q);
				if (v < 0f || u + v > det)
					return false;
				t = Vector3.Dot(e2, q) / det;
				return t >= 0f && t < maxDistance;
			}
		}
	}
}
