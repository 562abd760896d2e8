/*
 * Draws a flat, two-sided ribbon of the given width from the top transform to the bottom one. It
 * rebuilds the mesh only when either end has moved, and it keeps its own transform at the world
 * origin because the vertices are computed in world space.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PaperMesh : MonoBehaviour
{
	public Transform top;
	public Transform bottom;
	public float width = 0.3f;
	private Mesh mesh;
	private Vector3 lastTopPosition;
	private Vector3 lastBottomPosition;

	public void Start()
	{
		this.Update();
	}

	public void Update()
	{ 
		// A squared distance of 0.0001 means the mesh is rebuilt only after an end moves at least
		// 0.01 units.
		if ( !((lastTopPosition - top.transform.position).sqrMagnitude >= 0.0001F) &&
			 !((lastBottomPosition - bottom.transform.position).sqrMagnitude >= 0.0001F))
			return;
		lastTopPosition = top.transform.position;
		lastBottomPosition = bottom.transform.position;

		if (mesh == null) {
			mesh = new Mesh();
			(GetComponent(typeof(MeshFilter)) as MeshFilter).sharedMesh = mesh;
		}

		// TransformPoint gives world positions, so any offset or rotation here would be applied to
		// them a second time.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;

		if (top == null || bottom == null)
			return;

		// Vertices 4–7 repeat 0–3 so the back face gets its own UVs. The second pair of triangles
		// is wound the other way so it faces backward.
		Vector3[] v = new Vector3[8];
		v[0] = top.TransformPoint(new Vector3(0, width/2, 0));
		v[1] = top.TransformPoint(new Vector3(0, -width/2, 0));
		v[2] = bottom.TransformPoint(new Vector3(0, width/2, 0));
		v[3] = bottom.TransformPoint(new Vector3(0, -width/2, 0));
		v[4] = v[0];
		v[5] = v[1];
		v[6] = v[2];
		v[7] = v[3];
		// The length between the edge midpoints becomes the V extent, so the texture tiles along
		// the strip. The front uses U 0–0.5 and the back uses 0.5–1.
		var len = ((v[0] + v[1])/2 - (v[2] + v[3])/2).magnitude;
		mesh.vertices = v;
		mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(0, -len), new Vector2(0.5f, -len),
			new Vector2(1, 0), new Vector2(0.5f, 0), new Vector2(1, -len), new Vector2(0.5f, -len) };
		mesh.triangles = new int[] { 0, 1, 3, 0, 3, 2, 7, 5, 4, 4, 6, 7 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	public void OnDrawGizmos()
	{
	}
}
