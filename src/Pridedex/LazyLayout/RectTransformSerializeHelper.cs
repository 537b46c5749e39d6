/*
 * Stores the state of a rect transform as plain classes with public float fields, one helper each
 * for Vector3, Vector2, Quaternion and Rect. Each helper copies a struct's components in through
 * its value constructor and rebuilds an equal struct with its To method.
 * RectTransformSerializeHelper only groups these helpers with a sibling index, and callers fill
 * and read every field.
 */
using UnityEngine;
namespace PrideDex.LazyLayout
{
	/// <summary>
	/// This will help us serialize the Rect Transform.
	/// </summary>
	public class RectTransformSerializeHelper
	{
		public Vector3SerializeHelper Position;
		/// <summary>
		/// World and local values are kept side by side, and nothing here keeps them consistent
		/// with each other.
		/// </summary>
		public Vector3SerializeHelper LocalPosition;
		public Vector3SerializeHelper EulerAngles;
		public Vector3SerializeHelper LocalEulerAngles;
		public Vector3SerializeHelper AnchoredPosition3D;
		public Vector3SerializeHelper LocalScale;

		public Vector2SerializeHelper AnchoredPosition;
		public Vector2SerializeHelper AnchorMax;
		public Vector2SerializeHelper AnchorMin;
		public Vector2SerializeHelper OffsetMax;
		public Vector2SerializeHelper OffsetMin;
		public Vector2SerializeHelper Pivot;
		public Vector2SerializeHelper SizeDelta;

		/// <summary>
		/// Stored as raw x, y, z and w components, so a round trip returns the exact quaternion
		/// without passing through Euler angles.
		/// </summary>
		public QuaternionSerializeHelper Rotation;
		public QuaternionSerializeHelper LocalRotation;

		public RectSerializeHelper Rect;
		public int SilbingIndex;

	}


	public class Vector3SerializeHelper
	{
		public float x;
		public float y;
		public float z;


		public Vector3SerializeHelper ()
		{
		}

		public Vector3SerializeHelper (Vector3 value)
		{
			x = value.x;
			y = value.y;
			z = value.z;
		}

		public Vector3 ToVector3 ()
		{
			return new Vector3 (x, y, z);
		}
	}

	public class Vector2SerializeHelper
	{
		public float x;
		public float y;

		public Vector2SerializeHelper ()
		{
		}

		public Vector2SerializeHelper (Vector2 value)
		{
			x = value.x;
			y = value.y;
		}

		public Vector2 ToVector2 ()
		{
			return new Vector2 (x, y);
		}
	}

	public class RectSerializeHelper
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public RectSerializeHelper ()
		{
		}

		public RectSerializeHelper (Rect value)
		{
			x = value.x;
			y = value.y;
			width = value.width;
			height = value.height;
		}

		public Rect ToRect ()
		{
			return new Rect (x, y, width, height);
		}
	}

	public class QuaternionSerializeHelper
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public QuaternionSerializeHelper ()
		{
		}

		public QuaternionSerializeHelper (Quaternion value)
		{
			x = value.x;
			y = value.y;
			z = value.z;
			w = value.w;
		}

		public Quaternion ToQuaternion ()
		{
			return new Quaternion (x, y, z, w);
		}
	}
}
