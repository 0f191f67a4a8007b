// Stand-in for GameKit's GKText: a text element whose mesh holds one quad per laid-out line (no font art).
using System.Collections.Generic;
using UnityEngine;

public class GKText : GKBase
{
	public string text = "";
	public float size = 1f;
	public TextAlignment align = TextAlignment.Left;
	public Color topColor = Color.white;
	public Color bottomColor = Color.white;
	public Color outlineColor = Color.black;
	public float outlineWidth;
	public float charSpacing = 1f;
	public float lineHeight = 1f;
	public float maxWidth;
	string builtText;

	// Lines break at '\n' and, when maxWidth is set, between words that would pass it.
	List<string> Lines()
	{
		List<string> lines = new List<string>();
		float charWidth = size * 0.5f * charSpacing;
		foreach (string paragraph in (text ?? "").Split('\n'))
		{
			string line = "";
			foreach (string word in paragraph.Split(' '))
			{
				string next = line.Length == 0 ? word : line + " " + word;
				if (maxWidth > 0f && line.Length > 0 && next.Length * charWidth > maxWidth)
				{
					lines.Add(line);
					next = word;
				}
				line = next;
			}
			lines.Add(line);
		}
		return lines;
	}

	public override void ForceUpdateMesh()
	{
		builtText = text;
		List<string> lines = Lines();
		float charWidth = size * 0.5f * charSpacing, step = size * lineHeight;
		vertices = new Vector3[lines.Count * 4];
		uvs = new Vector2[vertices.Length];
		colors = new Color[vertices.Length];
		triangles = new int[2 + lines.Count * 6];
		triangles[0] = 1;
		triangles[1] = lines.Count * 6;
		for (int i = 0; i < lines.Count; i++)
		{
			float width = lines[i].Length * charWidth;
			float left = align == TextAlignment.Left ? 0f : (align == TextAlignment.Center ? -width / 2f : -width);
			int v = i * 4, t = 2 + i * 6;
			vertices[v] = new Vector3(left, -i * step);
			vertices[v + 1] = new Vector3(left + width, -i * step);
			vertices[v + 2] = new Vector3(left, -(i + 1) * step);
			vertices[v + 3] = new Vector3(left + width, -(i + 1) * step);
			uvs[v] = new Vector2(0f, 1f);
			uvs[v + 1] = new Vector2(1f, 1f);
			uvs[v + 3] = new Vector2(1f, 0f);
			triangles[t] = v; triangles[t + 1] = v + 1; triangles[t + 2] = v + 2;
			triangles[t + 3] = v + 1; triangles[t + 4] = v + 3; triangles[t + 5] = v + 2;
		}
		base.ForceUpdateMesh();
	}

	// Top corners take topColor, bottom ones bottomColor; the opacity scales their alpha.
	protected override void UpdateColors()
	{
		if (colors == null)
			return;
		for (int i = 0; i < colors.Length; i++)
		{
			Color c = i % 4 < 2 ? topColor : bottomColor;
			c.a *= opacity;
			colors[i] = c;
		}
		if (mesh != null && vertices != null && colors.Length == vertices.Length)
			mesh.colors = colors;
	}

	void LateUpdate()
	{
		if (text != builtText)
			ForceUpdateMesh();
	}
}
