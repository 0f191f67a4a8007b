// Stand-in for NGUI's widgets (UIRect, UIWidget, UIBasicSprite, UILabel, UISprite, UITexture): they keep what they would draw (text, colour, alpha, sprite, texture, size); no renderer.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = Mathf.Clamp01(value); }
	}
}

public class UIBasicSprite : UIWidget
{
}

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Outline8,
	}

	public string text = "";
	public Effect effectStyle = Effect.None;
	public Color gradientTop = Color.white;
	public Color gradientBottom = Color.white;
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}
