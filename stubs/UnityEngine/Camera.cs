// Stand-in for Unity's Camera (UnityEngine): projection maths between screen, viewport and world
// (orthographic and perspective, from the camera's transform); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		bool customProjection;
		Matrix4x4 projection;

		/// <summary>
		/// With no enabled camera tagged MainCamera, this gives the first enabled camera found, or
		/// null if there is none, where Unity returns null as soon as no camera has that tag.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in allCameras)
				{
					if (c.tag == "MainCamera")
						return c;
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> found = new List<Camera>();
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.enabled)
						found.Add(c);
				}
				return found.ToArray();
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }

		public float aspect { get { return pixelWidth / pixelHeight; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (customProjection)
					return projection;
				if (orthographic)
					return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set
			{
				projection = value;
				customProjection = true;
			}
		}

		// Camera space looks down -z, as in Unity (the transform looks down +z).
		Matrix4x4 cameraToWorldMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.identity;
				flip.m22 = -1f;
				return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * flip;
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = cameraToWorldMatrix.inverse.MultiplyPoint3x4(position);
			Vector3 ndc = projectionMatrix.MultiplyPoint(view);
			return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -view.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 inv = projectionMatrix.inverse;
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector3 near = inv.MultiplyPoint(new Vector3(x, y, -1f));
			Vector3 far = inv.MultiplyPoint(new Vector3(x, y, 1f));
			float span = far.z - near.z;
			float t = span == 0f ? 0f : (-position.z - near.z) / span;
			return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewportPoint(position);
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
	}
}
