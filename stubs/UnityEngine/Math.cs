// Stand-in for the Unity engine's maths types, with the members the mod and the game stand-ins use.
namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float sqrMagnitude => x * x + y * y + z * z;

    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

    public static float Distance(Vector3 a, Vector3 b) => (float)System.Math.Sqrt((a - b).sqrMagnitude);
}

public struct Quaternion
{
    public float x, y, z, w;

    public static Quaternion identity => new Quaternion { w = 1f };
}

public static class Mathf
{
    public static int Max(int a, int b) => System.Math.Max(a, b);
    public static float Max(float a, float b) => System.Math.Max(a, b);
    public static float Min(float a, float b) => System.Math.Min(a, b);
}
