// Stand-in for the Unity engine: its math types, with real results (no rendering, no physics).
using System;
using System.Globalization;

namespace UnityEngine;

public struct Vector2
{
	public float x, y;

	public Vector2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public float magnitude => MathF.Sqrt(x * x + y * y);
	public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : default;

	public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
	public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
	// As in the engine, equality is approximate.
	public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
	public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
	public override bool Equals(object other) => other is Vector2 v && this == v;
	public override int GetHashCode() => HashCode.Combine(x, y);
}

public struct Vector3
{
	public float x, y, z;

	public Vector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3 zero => new(0, 0, 0);
	public static Vector3 one => new(1, 1, 1);
	public static Vector3 up => new(0, 1, 0);
	public static Vector3 down => new(0, -1, 0);
	public static Vector3 forward => new(0, 0, 1);
	public static Vector3 back => new(0, 0, -1);
	public static Vector3 left => new(-1, 0, 0);
	public static Vector3 right => new(1, 0, 0);

	public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
	public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

	public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
	public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
	public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
	public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	public override bool Equals(object other) => other is Vector3 v && this == v;
	public override int GetHashCode() => HashCode.Combine(x, y, z);

	public override string ToString() => ToString("F2");
	public string ToString(string format) =>
		$"({x.ToString(format, CultureInfo.InvariantCulture)}, {y.ToString(format, CultureInfo.InvariantCulture)}, {z.ToString(format, CultureInfo.InvariantCulture)})";
}

public struct Quaternion
{
	public float x, y, z, w;

	public Quaternion(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	public static Quaternion identity => new(0, 0, 0, 1);

	/// <summary>Rotates about z, then x, then y, in degrees, as the engine does.</summary>
	public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

	private static Quaternion Axis(float ax, float ay, float az, float degrees)
	{
		var half = degrees * Mathf.Deg2Rad / 2;
		var s = MathF.Sin(half);
		return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
	}

	public Vector3 eulerAngles
	{
		get
		{
			var m = Matrix4x4.TRS(Vector3.zero, this, Vector3.one);
			var ex = MathF.Asin(Math.Clamp(-m.m12, -1f, 1f));
			var ey = MathF.Abs(m.m12) < 0.9999f ? MathF.Atan2(m.m02, m.m22) : MathF.Atan2(-m.m20, m.m00);
			var ez = MathF.Abs(m.m12) < 0.9999f ? MathF.Atan2(m.m10, m.m11) : 0f;
			return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
		}
	}

	private static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360 + 360) % 360;

	public static Quaternion operator *(Quaternion a, Quaternion b) => new(
		a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
		a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
		a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

	public static Vector3 operator *(Quaternion q, Vector3 v)
	{
		var axis = new Vector3(q.x, q.y, q.z);
		var t = Vector3.Cross(axis, v) * 2;
		return v + t * q.w + Vector3.Cross(axis, t);
	}
}

public struct Matrix4x4
{
	public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

	public static Matrix4x4 identity => new() { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

	public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
	{
		float x = q.x, y = q.y, z = q.z, w = q.w;
		return new Matrix4x4
		{
			m00 = (1 - 2 * (y * y + z * z)) * s.x, m01 = 2 * (x * y - w * z) * s.y, m02 = 2 * (x * z + w * y) * s.z, m03 = pos.x,
			m10 = 2 * (x * y + w * z) * s.x, m11 = (1 - 2 * (x * x + z * z)) * s.y, m12 = 2 * (y * z - w * x) * s.z, m13 = pos.y,
			m20 = 2 * (x * z - w * y) * s.x, m21 = 2 * (y * z + w * x) * s.y, m22 = (1 - 2 * (x * x + y * y)) * s.z, m23 = pos.z,
			m33 = 1
		};
	}

	public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);

	public Vector3 MultiplyVector(Vector3 v) => new(
		m00 * v.x + m01 * v.y + m02 * v.z,
		m10 * v.x + m11 * v.y + m12 * v.z,
		m20 * v.x + m21 * v.y + m22 * v.z);
}

public struct Color
{
	public float r, g, b, a;

	public Color(float r, float g, float b, float a = 1f)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

public struct Rect
{
	public float x, y, width, height;

	public Rect(float x, float y, float width, float height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	/// <summary>
	/// These edges are read-only here; in Unity they can also be set, which moves that edge and
	/// changes the width or height.
	/// </summary>
	public float xMin => x;
	public float yMin => y;
	public float xMax => x + width;
	public float yMax => y + height;
}

public struct Bounds
{
	public Vector3 center, size;

	public Bounds(Vector3 center, Vector3 size)
	{
		this.center = center;
		this.size = size;
	}

	public Vector3 extents => size * 0.5f;

	public override string ToString() => $"Center: {center}, Extents: {extents}";
}

public static class Mathf
{
	public const float PI = MathF.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;

	public static int Max(int a, int b) => Math.Max(a, b);
	public static float Max(float a, float b) => Math.Max(a, b);
	public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
	public static float Cos(float f) => MathF.Cos(f);
	public static float Sin(float f) => MathF.Sin(f);
	public static float Pow(float f, float p) => MathF.Pow(f, p);
	public static float Abs(float f) => MathF.Abs(f);
}
