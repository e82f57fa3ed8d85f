using UnityEngine;

public static class TangentSolver
{
	/// <summary>
	/// Sums each triangle's uv-aligned directions into its vertices, then makes each tangent
	/// orthogonal to the vertex normal; w holds the handedness of the bitangent (1 or -1).
	/// </summary>
	public static void calculateMeshTangents(Mesh mesh)
	{
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector3[] normals = mesh.normals;
		Vector2[] uv = mesh.uv;
		Vector3[] sDirections = new Vector3[vertices.Length];
		Vector3[] tDirections = new Vector3[vertices.Length];

		for (int i = 0; i < triangles.Length; i += 3)
		{
			int i1 = triangles[i];
			int i2 = triangles[i + 1];
			int i3 = triangles[i + 2];
			Vector3 e1 = vertices[i2] - vertices[i1];
			Vector3 e2 = vertices[i3] - vertices[i1];
			Vector2 w1 = uv[i2] - uv[i1];
			Vector2 w2 = uv[i3] - uv[i1];

			// Triangles with no uv area add nothing.
			float area = w1.x * w2.y - w2.x * w1.y;
			float r = area == 0f ? 0f : 1f / area;
			Vector3 sDir = (e1 * w2.y - e2 * w1.y) * r;
			Vector3 tDir = (e2 * w1.x - e1 * w2.x) * r;

			sDirections[i1] += sDir;
			sDirections[i2] += sDir;
			sDirections[i3] += sDir;
			tDirections[i1] += tDir;
			tDirections[i2] += tDir;
			tDirections[i3] += tDir;
		}

		Vector4[] tangents = new Vector4[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			Vector3 n = normals[i];
			Vector3 t = (sDirections[i] - n * Vector3.Dot(n, sDirections[i])).normalized;
			Vector3 nCrossT = new Vector3(n.y * t.z - n.z * t.y, n.z * t.x - n.x * t.z, n.x * t.y - n.y * t.x);
			tangents[i] = new Vector4(t.x, t.y, t.z, Vector3.Dot(nCrossT, tDirections[i]) < 0f ? -1f : 1f);
		}

		mesh.tangents = tangents;
	}
}
