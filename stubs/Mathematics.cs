// Stand-in for Unity.Mathematics (not served by any registry here): a small working replacement
// with only the vector types, operators and functions that src/ calls, computing for real.
using System;

namespace Unity.Mathematics
{
    public struct bool2
    {
        public bool x;
        public bool y;

        public bool2(bool x, bool y) { this.x = x; this.y = y; }
    }

    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public static readonly int2 zero = default;

        public int2(int x, int y) { this.x = x; this.y = y; }

        public static implicit operator int2(int v) => new int2(v, v);
        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);

        public bool Equals(int2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is int2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"int2({x}, {y})";
    }

    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static explicit operator float2(int2 v) => new float2(v.x, v.y);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public override string ToString() => $"float2({x}, {y})";
    }

    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero = default;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float2 xz => new float2(x, z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
        public override string ToString() => $"float3({x}, {y}, {z})";
    }

    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static readonly float4 zero = default;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class math
    {
        public const float PI = MathF.PI;

        public static bool all(bool2 b) => b.x && b.y;
        public static int abs(int x) => Math.Abs(x);
        public static int min(int a, int b) => a < b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static int clamp(int x, int a, int b) => Math.Max(a, Math.Min(b, x));
        public static float clamp(float x, float a, float b) => MathF.Max(a, MathF.Min(b, x));
        public static float floor(float x) => MathF.Floor(x);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float round(float x) => MathF.Round(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static float length(float2 v) => MathF.Sqrt(v.x * v.x + v.y * v.y);
        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distancesq(float3 a, float3 b)
        {
            float3 d = b - a;
            return d.x * d.x + d.y * d.y + d.z * d.z;
        }
        public static float distance(float3 a, float3 b) => MathF.Sqrt(distancesq(a, b));
        public static float2 lerp(float2 a, float2 b, float t) => a + (b - a) * t;
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
    }

    /// <summary>
    /// A 32-bit state generator (a linear congruential step with a permuted output). Any state,
    /// 0 included, is valid; a copy of the struct advances on its own.
    /// </summary>
    public struct Random
    {
        public uint state;

        /// <summary>
        /// The same seed gives a different sequence from Unity's Random, so maps seeded here differ
        /// from those generated inside Unity.
        /// </summary>
        public Random(uint seed) { state = seed; }

        private uint NextUInt()
        {
            uint old = state;
            state = old * 747796405u + 2891336453u;
            uint word = ((old >> (int)((old >> 28) + 4u)) ^ old) * 277803737u;
            return (word >> 22) ^ word;
        }

        /// <summary>Uniform in [0, 1).</summary>
        public float NextFloat() => (NextUInt() >> 8) * (1f / 16777216f);

        public float NextFloat(float min, float max) => min + (max - min) * NextFloat();

        /// <summary>Uniform in [min, max); an empty range (min == max) gives min.</summary>
        public int NextInt(int min, int max) => min + (int)(((ulong)NextUInt() * (uint)(max - min)) >> 32);
    }
}
