// Stand-in for GameKit's GKBase: a mesh-backed 2D element with opacity, render queue and touch delegates.
using UnityEngine;

public delegate void GKTapEvent(GKBase sender, int fingerId);
public delegate void GKEvent(GKBase sender);
public delegate void GKDragEvent(int fingerId, GKBase self, Vector2 deltaPosition);

public class GKBase : MonoBehaviour
{
	public Mesh mesh;
	public Material[] materials;
	public Vector3[] vertices;
	public Vector2[] uvs;
	public Color[] colors;
	public int[] triangles;

	// Plain delegate fields: callers assign them and combine them from outside.
	public GKTapEvent onTap;
	public GKEvent onFingerDown;
	public GKEvent onFingerUp;
	public GKEvent onFingerOut;
	public GKDragEvent onDrag;

	float opacityValue = 1f;

	// Setting the opacity writes it into the alpha of every vertex colour and of the mesh.
	public float opacity
	{
		get { return opacityValue; }
		set { opacityValue = value; UpdateColors(); }
	}

	protected virtual void Awake()
	{
		GKTouchManager.Ensure();
	}

	protected virtual void UpdateColors()
	{
		if (colors == null)
			return;
		for (int i = 0; i < colors.Length; i++)
			colors[i].a = opacityValue;
		if (mesh != null && vertices != null && colors.Length == vertices.Length)
			mesh.colors = colors;
	}

	protected virtual Vector3[] MeshVertices()
	{
		return vertices;
	}

	// Pushes the arrays into the Mesh (a new one when it was cleared) and hands it and the
	// materials to the MeshFilter and renderer. triangles starts with a header: the sub-mesh
	// count, then each sub-mesh's index count, then the indices of each in turn.
	public virtual void ForceUpdateMesh()
	{
		if (mesh == null)
			mesh = new Mesh();
		mesh.Clear();
		if (vertices != null)
		{
			mesh.vertices = MeshVertices();
			if (uvs != null && uvs.Length == vertices.Length)
				mesh.uv = uvs;
			UpdateColors();
			if (triangles != null && triangles.Length > 0)
			{
				int count = triangles[0];
				mesh.subMeshCount = count;
				int at = 1 + count;
				for (int s = 0; s < count; s++)
				{
					int[] part = new int[triangles[1 + s]];
					System.Array.Copy(triangles, at, part, 0, part.Length);
					mesh.SetTriangles(part, s);
					at += part.Length;
				}
			}
		}
		mesh.RecalculateBounds();
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null)
			filter.mesh = mesh;
		Renderer meshRenderer = GetComponent<Renderer>();
		if (meshRenderer != null && materials != null)
			meshRenderer.sharedMaterials = materials;
	}

	public void SetRQ(int renderQueue)
	{
		if (materials == null)
			return;
		foreach (Material m in materials)
			if (m != null)
				m.renderQueue = renderQueue;
	}

	public void OnTap(int fingerId)
	{
		if (onTap != null)
			onTap(this, fingerId);
	}
}
