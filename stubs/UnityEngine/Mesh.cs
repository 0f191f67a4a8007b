// Stand-in for Unity's Mesh and MeshFilter (UnityEngine): geometry arrays kept (copied in and out, as in Unity), bounds and normals computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		Color[] m_Colors = new Color[0];
		// arrays are replaced, never changed in place, so a member-wise copy (Instantiate) shares nothing that changes
		int[][] subMeshes = new int[][] { new int[0] };
		Bounds m_Bounds;
		// the filter whose own copy this is (see MeshFilter.mesh)
		internal Object owner;

		public Mesh()
		{
			name = "";
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.m_Vertices = m_Vertices;
			m.m_Normals = m_Normals;
			m.m_Uv = m_Uv;
			m.m_Colors = m_Colors;
			m.subMeshes = subMeshes;
			m.m_Bounds = m_Bounds;
			return m;
		}

		// Setting the vertices recomputes the bounds, as in Unity.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

		// All sub-meshes' triangles; setting them leaves one sub-mesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] t in subMeshes)
				{
					all.AddRange(t);
				}
				return all.ToArray();
			}
			set
			{
				subMeshes = new int[][] { value == null ? new int[0] : (int[])value.Clone() };
			}
		}

		public int subMeshCount
		{
			get { return subMeshes.Length; }
			set
			{
				int[][] s = new int[Math.Max(value, 1)][];
				for (int i = 0; i < s.Length; i++)
				{
					s[i] = i < subMeshes.Length ? subMeshes[i] : new int[0];
				}
				subMeshes = s;
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0 || submesh >= subMeshes.Length)
			{
				throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			}
			int[][] s = (int[][])subMeshes.Clone();
			s[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
			subMeshes = s;
		}

		public Bounds bounds { get { return m_Bounds; } }

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Uv = new Vector2[0];
			m_Colors = new Color[0];
			subMeshes = new int[][] { new int[0] };
			m_Bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			m_Bounds = b;
		}

		// Area-weighted face normals summed at each vertex.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			foreach (int[] t in subMeshes)
			{
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
					Vector3 f = Vector3.Cross(b - a, c - a);
					n[t[i]] += f;
					n[t[i + 1]] += f;
					n[t[i + 2]] += f;
				}
			}
			for (int i = 0; i < n.Length; i++)
			{
				n[i] = n[i].normalized;
			}
			m_Normals = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;

		// Like Unity: reading mesh gives this filter its own mesh (a copy of a shared one, or a new one); sharedMesh never copies.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
					m_Mesh.owner = this;
				}
				else if (m_Mesh.owner != this)
				{
					m_Mesh = m_Mesh.Copy();
					m_Mesh.owner = this;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				if (value != null && value.owner == null)
				{
					value.owner = this;
				}
			}
		}

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}
}
