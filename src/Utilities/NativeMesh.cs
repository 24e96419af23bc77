using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace Fennelia.MapGenerator.Utilities;

/// <summary>
/// Collects the vertices, normals, uvs, colours and triangles of a mesh in native lists, so a job
/// can build it and FillMesh can copy it into a Mesh afterwards. Positions are multiplied by scale.
/// </summary>
public struct NativeMesh
{
    private NativeList<float3> _vertices;
    private NativeList<float3> _normals;
    private NativeList<float4> _uvs;
    private NativeList<Color> _colors;
    private NativeList<int> _triangles;
    private readonly float _scale;

    /// <summary>
    /// Capacity is the initial vertex capacity; the buffers grow past it as needed.
    /// </summary>
    public NativeMesh(int capacity, Allocator allocator, float scale)
    {
        _vertices = new NativeList<float3>(capacity, allocator);
        _normals = new NativeList<float3>(capacity, allocator);
        _uvs = new NativeList<float4>(capacity, allocator);
        _colors = new NativeList<Color>(capacity, allocator);
        _triangles = new NativeList<int>(capacity, allocator);
        _scale = scale;
    }

    public void AddTriangle(float3 positionA, float3 normalA, float4 uvA, Color colorA,
        float3 positionB, float3 normalB, float4 uvB, Color colorB,
        float3 positionC, float3 normalC, float4 uvC, Color colorC)
    {
        AddVertex(positionA, normalA, uvA, colorA);
        AddVertex(positionB, normalB, uvB, colorB);
        AddVertex(positionC, normalC, uvC, colorC);
    }

    private void AddVertex(float3 position, float3 normal, float4 uv, Color color)
    {
        _triangles.Add(_vertices.Length);
        _vertices.Add(position * _scale);
        _normals.Add(normal);
        _uvs.Add(uv);
        _colors.Add(color);
    }

    /// <summary>
    /// A flat disc in the x-z plane, raised by heightOffset, as a fan of segments triangles.
    /// </summary>
    public void DrawCircle(float3 center, Color color, float radius, float heightOffset, int segments)
    {
        float3 up = new float3(0f, 1f, 0f);
        center.y += heightOffset;
        for (int i = 0; i < segments; i++)
        {
            float3 a = center + CirclePoint(radius, i / (float)segments);
            float3 b = center + CirclePoint(radius, (i + 1) / (float)segments);
            AddTriangle(center, up, float4.zero, color, a, up, float4.zero, color, b, up, float4.zero, color);
        }
    }

    private static float3 CirclePoint(float radius, float turn)
    {
        float angle = turn * 2f * math.PI;
        return new float3(radius * MathF.Cos(angle), 0f, radius * MathF.Sin(angle));
    }

    /// <summary>
    /// A flat strip of the given thickness in the x-z plane from one point to the other, raised by
    /// heightOffset.
    /// </summary>
    public void DrawLineBetween(float3 from, float3 to, Color color, float thickness, float heightOffset)
    {
        float3 up = new float3(0f, 1f, 0f);
        float length = math.length((to - from).xz);
        float3 side = length > 0f ? new float3(from.z - to.z, 0f, to.x - from.x) * (thickness * 0.5f / length) : float3.zero;
        from.y += heightOffset;
        to.y += heightOffset;
        AddTriangle(from - side, up, float4.zero, color, to - side, up, float4.zero, color, to + side, up, float4.zero, color);
        AddTriangle(from - side, up, float4.zero, color, to + side, up, float4.zero, color, from + side, up, float4.zero, color);
    }

    public void FillMesh(Mesh mesh)
    {
        mesh.indexFormat = _vertices.Length > ushort.MaxValue ? IndexFormat.UInt32 : IndexFormat.UInt16;
        mesh.vertices = Array.ConvertAll(_vertices.AsArray().ToArray(), v => (Vector3)v);
        mesh.normals = Array.ConvertAll(_normals.AsArray().ToArray(), v => (Vector3)v);
        mesh.SetUVs(0, Array.ConvertAll(_uvs.AsArray().ToArray(), v => new Vector4(v.x, v.y, v.z, v.w)));
        mesh.colors = _colors.AsArray().ToArray();
        mesh.triangles = _triangles.AsArray().ToArray();
    }

    public void Clear()
    {
        _vertices.Clear();
        _normals.Clear();
        _uvs.Clear();
        _colors.Clear();
        _triangles.Clear();
    }

    public void Dispose()
    {
        _vertices.Dispose();
        _normals.Dispose();
        _uvs.Dispose();
        _colors.Dispose();
        _triangles.Dispose();
    }
}
