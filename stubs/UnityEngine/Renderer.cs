// Stand-in for Unity's Renderer, MeshRenderer, Light and Rigidbody (UnityEngine): state kept, world bounds from the mesh, nothing drawn; a Rigidbody only falls (Physics.Simulate).
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// Like Unity: reading material gives this renderer its own copy of a shared material.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0 || m_Materials[0] == null)
				{
					return null;
				}
				return Own(0);
			}
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
				if (value != null && value.owner == null)
				{
					value.owner = this;
				}
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] m = new Material[m_Materials.Length];
				for (int i = 0; i < m.Length; i++)
				{
					m[i] = m_Materials[i] == null ? null : Own(i);
				}
				return m;
			}
			set
			{
				m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
				foreach (Material m in m_Materials)
				{
					if (m != null && m.owner == null)
					{
						m.owner = this;
					}
				}
			}
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		Material Own(int i)
		{
			Material m = m_Materials[i];
			if (m.owner != this)
			{
				string n = m.name;
				m = new Material(m);
				m.name = n + " (Instance)";
				m.owner = this;
				m_Materials[i] = m;
			}
			return m;
		}

		// World-space box around the mesh of this object's MeshFilter (a point at the position when there is none).
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null)
				{
					return new Bounds(t.position, Vector3.zero);
				}
				Bounds local = f.sharedMesh.bounds;
				Vector3 lo = local.min, hi = local.max;
				Bounds b = new Bounds(t.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				}
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	// Keeps what the code gives it; each frame's physics step moves it by its velocity under gravity.
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	}
}
