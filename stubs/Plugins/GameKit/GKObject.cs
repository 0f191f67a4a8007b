// Stand-in for GameKit's GKObject: a textured GKBase (GameKitChild fills its grid) with a tint and a mesh scale.
using UnityEngine;

public class GKObject : GKBase
{
	public Color color = Color.white;
	Vector2 scaleValue = Vector2.one;

	// Scales the drawn mesh (not the transform); zero hides the picture.
	public Vector2 scale
	{
		get { return scaleValue; }
		set { scaleValue = value; if (mesh != null) ForceUpdateMesh(); }
	}

	protected override Vector3[] MeshVertices()
	{
		Vector3[] v = new Vector3[vertices.Length];
		for (int i = 0; i < v.Length; i++)
			v[i] = new Vector3(vertices[i].x * scaleValue.x, vertices[i].y * scaleValue.y, vertices[i].z);
		return v;
	}

	// True when the hit lies on the drawn picture and the picture is visible. The art here is
	// blank, so every texel inside the mesh counts as opaque.
	public bool PointOpaque(RaycastHit hit)
	{
		if (mesh == null || opacity <= 0f)
			return false;
		Vector3 p = transform.InverseTransformPoint(hit.point);
		Bounds b = mesh.bounds;
		return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
	}
}
