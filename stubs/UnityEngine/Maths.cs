// Stands in for Unity (UnityEngine.dll): vectors, quaternions, colours, bounds and rays, with the
// maths handed on to System.Numerics.
using System;
using Num = System.Numerics;

namespace UnityEngine;

/// <summary>
/// This Vector3 defines no == operator. Unity's Vector3 has one that treats vectors within about
/// 1e-5 of each other as equal.
/// </summary>
public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
    public static implicit operator Num.Vector3(Vector3 v) => new Num.Vector3(v.x, v.y, v.z);
    public static implicit operator Vector3(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 right => new Vector3(1, 0, 0);
    public float magnitude => ((Num.Vector3)this).Length();
    public Vector3 normalized => Normalize(this);
    public float this[int i]
    {
        // Here any index other than 0 or 1 reads or writes z, while Unity throws
        // IndexOutOfRangeException for any index outside 0 to 2.
        get => i == 0 ? x : i == 1 ? y : z;
        set
        {
            if (i == 0) x = value; else if (i == 1) y = value; else z = value;
        }
    }

    public void Normalize() => this = Normalize(this);
    public static Vector3 Normalize(Vector3 v) => v.magnitude > 1e-5f ? v / v.magnitude : zero;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    // Turns a towards b and blends their lengths.
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        float la = a.magnitude;
        float lb = b.magnitude;
        if (la < 1e-5f || lb < 1e-5f)
        {
            return a + (b - a) * t;
        }
        Num.Quaternion turn = Num.Quaternion.Slerp(Num.Quaternion.Identity, Quaternion.FromToRotation(a, b), t);
        return Num.Vector3.Transform(a / la, turn) * (la + (lb - la) * t);
    }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 operator *(float f, Vector3 a) => a * f;
    public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
}

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
    public static Vector2 zero => new Vector2(0, 0);
}

public struct Quaternion
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }
    public static implicit operator Num.Quaternion(Quaternion q) => new Num.Quaternion(q.x, q.y, q.z, q.w);
    public static implicit operator Quaternion(Num.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    // Degrees in Unity's order: z, then x, then y.
    public Vector3 eulerAngles
    {
        get
        {
            Vector3 f = this * Vector3.forward;
            Vector3 u = this * Vector3.up;
            Vector3 r = this * Vector3.right;
            return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1f, 1f))), Degrees(MathF.Atan2(f.x, f.z)),
                Degrees(MathF.Atan2(r.y, u.y)));
        }
        set => this = Euler(value);
    }

    private static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;
    public static Quaternion Euler(Vector3 e) => Num.Quaternion.CreateFromYawPitchRoll(e.y * MathF.PI / 180f,
        e.x * MathF.PI / 180f, e.z * MathF.PI / 180f);
    public static Quaternion Inverse(Quaternion q) => Num.Quaternion.Inverse(q);
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => Num.Quaternion.Lerp(a, b, Math.Clamp(t, 0f, 1f));
    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        Vector3 a = from.normalized;
        Vector3 b = to.normalized;
        Num.Vector3 axis = Num.Vector3.Cross(a, b);
        float dot = Math.Clamp(Num.Vector3.Dot(a, b), -1f, 1f);
        if (axis.Length() < 1e-6f)
        {
            if (dot > 0f)
            {
                return identity;
            }
            axis = Num.Vector3.Cross(a, Math.Abs(a.x) < 0.9f ? Vector3.right : Vector3.up);
        }
        return Num.Quaternion.CreateFromAxisAngle(Num.Vector3.Normalize(axis), MathF.Acos(dot));
    }
    public static Quaternion LookRotation(Vector3 forward)
    {
        Vector3 f = forward.normalized;
        Vector3 r = Vector3.Normalize(Num.Vector3.Cross(Vector3.up, f));
        if (r.magnitude == 0f)
        {
            return f.magnitude == 0f ? identity : FromToRotation(Vector3.forward, f);
        }
        Vector3 u = Num.Vector3.Cross(f, r);
        return Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0,
            f.x, f.y, f.z, 0, 0, 0, 0, 1));
    }
    public static Quaternion operator *(Quaternion a, Quaternion b) => Num.Quaternion.Multiply(a, b);
    public static Vector3 operator *(Quaternion q, Vector3 v) => Num.Vector3.Transform(v, q);
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color red => new Color(1, 0, 0, 1);
    public static Color green => new Color(0, 1, 0, 1);
}

public struct Bounds
{
    public Vector3 center;
    public Vector3 extents;

    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        extents = size * 0.5f;
    }
    // Overlap on every axis; a positive margin counts touching, a negative one asks for depth.
    internal bool Overlaps(Bounds other, float margin)
    {
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(center[i] - other.center[i]) >= extents[i] + other.extents[i] + margin)
            {
                return false;
            }
        }
        return true;
    }
}

public struct Ray
{
    public Vector3 origin;
    public Vector3 direction;

    public Ray(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction.normalized;
    }
}

public struct RaycastHit
{
    public Transform transform;
    public Collider collider;
    public Vector3 normal;
}

public struct LayerMask
{
    /// <summary>
    /// This LayerMask only holds a value field, while Unity's converts to and from int implicitly.
    /// </summary>
    public int value;
}
