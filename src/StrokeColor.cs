/*
 * Holds five float components and round-trips them through a semicolon-separated string. It also
 * converts the first four to a Unity Color.
 */
using System;

using UnityEngine;

public class StrokeColor
{
	private float r;

	public float R
	{
		get { return r; }
		set { r = value; }
	}

	private float g;

	public float G
	{
		get { return g; }
		set { g = value; }
	}

	private float b;

	public float B
	{
		get { return b; }
		set { b = value; }
	}

	private float a;

	public float A
	{
		get { return a; }
		set { a = value; }
	}

	private float w;

	public float W
	{
		get { return w; }
		set { w = value; }
	}

	public override string ToString()
	{
		// For 255, 128, 0, 255, 2 the result is "255;128;0;255;2;". The trailing ';' yields an
		// empty sixth element that the parser ignores.
		string rr = r + ";";
		string rg = g + ";";
		string rb = b + ";";
		string ra = a + ";";
		string rw = w + ";";
		return rr + rg + rb + ra + rw;
	}

	public static StrokeColor ParseFromString(string str)
	{
		// Fewer than five parts throws an index error, and a non-numeric part makes float.Parse
		// throw.
		string[] strs = str.Split(';');
		StrokeColor retCol = new StrokeColor();
		retCol.R = float.Parse(strs[0]);
		retCol.G = float.Parse(strs[1]);
		retCol.B = float.Parse(strs[2]);
		retCol.A = float.Parse(strs[3]);
		retCol.W = float.Parse(strs[4]);
		return retCol;
	}
	
	public Color getColor()
	{
		// The components are on a 0 to 255 scale: 255 maps to 1 and 128 to about 0.502. W takes no
		// part in the colour.
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}
}
