// Stand-in for Unity's standard-assets helper, written from the game's calls: MeshCombineUtility.
using System.Collections.Generic;
using UnityEngine;

public class MeshCombineUtility
{
    // A struct: MeshCombine adds one instance per material with a different subMeshIndex, each a copy.
    public struct MeshInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    // One mesh holding every instance's vertices (moved by its matrix) and the triangles of its subMeshIndex.
    // Strips are not made: the triangles are kept as a list either way.
    public static Mesh Combine(MeshInstance[] combines, bool generateStrips)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector4> tangents = new List<Vector4>();
        List<Vector2> uv = new List<Vector2>();
        List<Vector2> uv2 = new List<Vector2>();
        List<Color> colors = new List<Color>();
        List<int> triangles = new List<int>();
        bool hasNormals = false, hasTangents = false, hasUv = false, hasUv2 = false, hasColors = false;

        foreach (MeshInstance combine in combines)
        {
            Mesh mesh = combine.mesh;
            Matrix4x4 matrix = combine.transform;
            Vector3[] meshVertices = mesh.vertices;
            int count = meshVertices.Length;
            int offset = vertices.Count;

            foreach (Vector3 vertex in meshVertices)
            {
                vertices.Add(matrix.MultiplyPoint(vertex));
            }

            Vector3[] meshNormals = mesh.normals;
            bool has = meshNormals != null && meshNormals.Length == count;
            hasNormals |= has;
            for (int i = 0; i < count; i++)
            {
                normals.Add(has ? matrix.MultiplyVector(meshNormals[i]).normalized : Vector3.zero);
            }

            Vector4[] meshTangents = mesh.tangents;
            has = meshTangents != null && meshTangents.Length == count;
            hasTangents |= has;
            for (int i = 0; i < count; i++)
            {
                Vector4 t = has ? meshTangents[i] : new Vector4(0f, 0f, 0f, 0f);
                Vector3 direction = matrix.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                tangents.Add(new Vector4(direction.x, direction.y, direction.z, t.w));
            }

            hasUv |= Append(uv, mesh.uv, count, Vector2.zero);
            hasUv2 |= Append(uv2, mesh.uv2, count, Vector2.zero);
            hasColors |= Append(colors, mesh.colors, count, Color.white);

            foreach (int index in mesh.GetTriangles(combine.subMeshIndex))
            {
                triangles.Add(index + offset);
            }
        }

        Mesh combined = new Mesh();
        combined.name = "Combined Mesh";
        combined.vertices = vertices.ToArray();
        if (hasNormals)
            combined.normals = normals.ToArray();
        if (hasTangents)
            combined.tangents = tangents.ToArray();
        if (hasUv)
            combined.uv = uv.ToArray();
        if (hasUv2)
            combined.uv2 = uv2.ToArray();
        if (hasColors)
            combined.colors = colors.ToArray();
        combined.triangles = triangles.ToArray();
        return combined;
    }

    // Adds a mesh's channel, or the default for each vertex when the mesh has none. True when it had one.
    static bool Append<T>(List<T> target, T[] source, int count, T missing)
    {
        bool has = source != null && source.Length == count;
        for (int i = 0; i < count; i++)
        {
            target.Add(has ? source[i] : missing);
        }
        return has;
    }
}
