// Stand-in for Unity's Shader and Material (UnityEngine): shaders by name, material properties kept by name, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		Shader()
		{
		}

		// No shader sources here: every name finds one shader object of that name.
		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			lock (found)
			{
				Shader s;
				if (!found.TryGetValue(name, out s))
				{
					s = new Shader();
					s.name = name;
					found[name] = s;
				}
				return s;
			}
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		int m_RenderQueue = 2000;
		// the renderer whose own copy this is (see Renderer.material)
		internal Object owner;

		// a blank material, for placeholders
		Material() : this((Shader)null)
		{
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
			m_RenderQueue = source.m_RenderQueue;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		// A property exists once it has been given a value (there is no shader source to list them).
		public bool HasProperty(string propertyName)
		{
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
		}

		// Each change makes new tables, so a member-wise copy (Instantiate) never shares them.
		public void SetColor(string propertyName, Color color)
		{
			colors = new Dictionary<string, Color>(colors);
			colors[propertyName] = color;
		}

		public void SetFloat(string propertyName, float value)
		{
			floats = new Dictionary<string, float>(floats);
			floats[propertyName] = value;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			textures = new Dictionary<string, Texture>(textures);
			textures[propertyName] = texture;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			offsets = new Dictionary<string, Vector2>(offsets);
			offsets[propertyName] = offset;
			if (!textures.ContainsKey(propertyName))
			{
				SetTexture(propertyName, null);
			}
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			scales = new Dictionary<string, Vector2>(scales);
			scales[propertyName] = scale;
			if (!textures.ContainsKey(propertyName))
			{
				SetTexture(propertyName, null);
			}
		}

		// Unset colours read as white, the usual shader default.
		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public float GetFloat(string propertyName)
		{
			float f;
			return floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}

		public Vector2 GetTextureScale(string propertyName)
		{
			Vector2 v;
			return scales.TryGetValue(propertyName, out v) ? v : Vector2.one;
		}
	}
}
