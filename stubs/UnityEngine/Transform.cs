// Stand-in for Unity's Transform (UnityEngine): hierarchy and position maths, no renderer.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		Transform parentValue;
		Vector3 localPositionValue = Vector3.zero;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotationValue = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// This stub multiplies the scales axis by axis and ignores parent rotation, so it differs
		/// from Unity when a rotated parent has non-uniform scale.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentValue)
				return;
			for (Transform t = newParent; t != null; t = t.parentValue)
			{
				if (t == this)
					return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			List<GameObject> subtree = new List<GameObject>();
			List<bool> before = new List<bool>();
			CollectActive(subtree, before);
			AttachTo(newParent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScaleValue = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
			}
			Player.ApplyActivation(subtree, before);
		}

		internal void AttachTo(Transform newParent)
		{
			if (parentValue != null)
				parentValue.children.Remove(this);
			parentValue = newParent;
			if (newParent != null)
				newParent.children.Add(this);
		}

		internal void CollectActive(List<GameObject> subtree, List<bool> before)
		{
			subtree.Add(gameObject);
			before.Add(gameObject.activeInHierarchy);
			foreach (Transform child in children)
				child.CollectActive(subtree, before);
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentValue != null)
					t = t.parentValue;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException in this stub,
		/// whereas Unity throws a UnityException that the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		// ---- maths ----

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = localRotationValue * Vector3.Scale(localScaleValue, position) + localPositionValue;
			return parentValue == null ? p : parentValue.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = parentValue == null ? position : parentValue.InverseTransformPoint(position);
			p = Quaternion.Inverse(localRotationValue) * (p - localPositionValue);
			return new Vector3(Divide(p.x, localScaleValue.x), Divide(p.y, localScaleValue.y), Divide(p.z, localScaleValue.z));
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
				position = position + translation;
			else
				position = position + rotation * translation;
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
				localRotationValue = localRotationValue * q;
			else
				rotation = q * rotation;
		}
	}
}
