// Stands in for Unity's UnityEngine math (not rebuilt): Vector2, Vector3, Quaternion, Mathf and
// Random, with Unity's conventions.
using System;

namespace UnityEngine {
  public struct Vector2 {
    public float x;
    public float y;

    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }

    public float magnitude {
      get { return (float)Math.Sqrt(x * x + y * y); }
    }

    // A vector too short to have a direction normalizes to zero.
    public Vector2 normalized {
      get { float m = magnitude; return m > 1e-5f ? new Vector2(x / m, y / m) : new Vector2(0, 0); }
    }

    /// <summary>
    /// Degrees from one direction to the other, positive counter-clockwise; 0 when either is zero.
    /// </summary>
    public static float SignedAngle(Vector2 from, Vector2 to) {
      float lengths = from.magnitude * to.magnitude;
      if (lengths < 1e-15f) {
        return 0;
      }
      float cos = Math.Clamp((from.x * to.x + from.y * to.y) / lengths, -1f, 1f);
      float angle = (float)(Math.Acos(cos) * 180.0 / Math.PI);
      return from.x * to.y - from.y * to.x < 0 ? -angle : angle;
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
  }

  public struct Vector3 {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

    public float magnitude {
      get { return (float)Math.Sqrt(x * x + y * y + z * z); }
    }

    public Vector3 normalized {
      get { float m = magnitude; return m > 1e-5f ? this * (1 / m) : zero; }
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
      t = Mathf.Clamp01(t);
      return a + (b - a) * t;
    }

    public static Vector3 Cross(Vector3 a, Vector3 b) {
      return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static Vector3 Scale(Vector3 a, Vector3 b) {
      return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
  }

  public struct Quaternion {
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      axis = axis.normalized;
      double half = angle * Math.PI / 360.0;
      float s = (float)Math.Sin(half);
      return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
    }

    /// <summary>
    /// Turns about z, then x, then y, as Unity does.
    /// </summary>
    public static Quaternion Euler(float x, float y, float z) {
      return AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, Vector3.forward);
    }

    public static Quaternion Euler(Vector3 euler) {
      return Euler(euler.x, euler.y, euler.z);
    }

    public static Quaternion Inverse(Quaternion q) {
      return new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    /// <summary>
    /// The angles that Euler turns back into this rotation, each in [0, 360).
    /// </summary>
    public Vector3 eulerAngles {
      get {
        double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
        double cosX = Math.Sqrt(m10 * m10 + m11 * m11);
        double ex = Math.Atan2(-2 * (y * z - w * x), cosX), ey, ez = 0;
        if (cosX > 1e-3) {
          ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
          ez = Math.Atan2(m10, m11);
        } else {
          ey = Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
        }
        return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
      }
    }

    private static float Degrees(double radians) {
      float d = (float)(radians * 180.0 / Math.PI) % 360f;
      return d < 0 ? d + 360f : d;
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = Vector3.Cross(u, v) * 2;
      return v + t * q.w + Vector3.Cross(u, t);
    }
  }

  public static class Mathf {
    public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }

    public static float Lerp(float a, float b, float t) {
      return a + (b - a) * Clamp01(t);
    }
  }

  public static class Random {
    /// <summary>
    /// Draws from System.Random, so the numbers it gives differ from those of Unity's own
    /// generator.
    /// </summary>
    private static readonly System.Random random = new System.Random();

    // The upper bound is excluded.
    public static int Range(int minInclusive, int maxExclusive) {
      return minInclusive < maxExclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
    }
  }
}
