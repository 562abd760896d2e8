/*
 * Replaces this object's mesh, when the component starts, with a width-by-height grid of copies of
 * itself. Each copy's vertices are shifted by its column and row times offset. Its triangle
 * indices are shifted past the earlier copies' vertices, and its UVs move by whole units of its
 * column and row.
 */
using UnityEngine;

[System.Serializable]
public class BuildSignArray : MonoBehaviour {
	public int width;
	public int height;
	public Vector2 offset;

	public BuildSignArray() {
		width = 50;
		height = 20;
		offset = new Vector2(0.01f, 0.01f);
	}

	// Use this for initialization
	public virtual void Start () {
		MeshFilter mf = GetComponent<MeshFilter>();
		Mesh originalMesh = mf.mesh;

		Vector3[] originalVertices = originalMesh.vertices;
		Vector3[] originalNormals = originalMesh.normals;
		int[] originalTriangles = originalMesh.triangles;
		Vector2[] originalUVs = originalMesh.uv;

		int meshes = width * height;

		Vector3[] vertices = new Vector3[originalVertices.Length * meshes];
		Vector3[] normals = new Vector3[originalNormals.Length * meshes];
		int[] triangles = new int[originalTriangles.Length * meshes];
		Vector2[] uvs = new Vector2[originalUVs.Length * meshes];

		int meshIter = 0;

		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				for (int v = 0; v < originalVertices.Length; v++) {
					vertices[meshIter * originalVertices.Length + v] = originalVertices[v] + new Vector3(x * this.offset.x, y * this.offset.y, 0);
				}

				for (int n = 0; n < originalNormals.Length; n++) {
					normals[meshIter * originalNormals.Length + n] = originalNormals[n];
				}

				for (int t = 0; t < originalTriangles.Length; t++) {
					// For copy 2 of a 4-vertex quad, 8 is added, so its triangles use indices 8 to
					// 11, its own vertices.
					triangles[meshIter * originalTriangles.Length + t] = originalTriangles[t] + (meshIter * originalVertices.Length);
				}

				for (int u = 0; u < originalUVs.Length; u++) {
					uvs[meshIter * originalUVs.Length + u] = originalUVs[u] + new Vector2(x, y);
				}

				meshIter++;
			}
		}

		// Vertices are set before triangles because Unity rejects triangle indices past the
		// current vertex count.
		originalMesh.vertices = vertices;
		originalMesh.normals = normals;
		originalMesh.triangles = triangles;
		originalMesh.uv = uvs;
	}
}
