/*
 * Gives an object a random mesh and material from the given sets, names the object after them, and
 * spins it until its parent Creature is dead.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class HallucinatedForm : MonoBehaviour 
{
	public Vector3 rotation;

	public GameObject allMeshes;

	public Material[] allMaterials;

	private Vector3 initRot;

	private Creature c;

	public HallucinatedForm()
	{
		this.rotation = new Vector3(0f, 360f, 0f);
	}

	public virtual void Awake()
	{
		this.initRot = this.transform.localRotation.eulerAngles;
		if (UnityEngine.Random.value < 0.5f)
		{
			this.rotation = -this.rotation;
		}
		// The spin direction is random, and the speed is 0.75 to 1.25 times the set rate.
		this.rotation *= UnityEngine.Random.value * 0.5f + 0.75f;
		MeshFilter[] i = this.allMeshes.GetComponentsInChildren<MeshFilter>(true);
		MeshFilter me = this.GetComponent<MeshFilter>();
		me.sharedMesh = i[UnityEngine.Random.Range(0, ((System.Array)i).Length)].sharedMesh;
		this.renderer.sharedMaterial = this.allMaterials[UnityEngine.Random.Range(0, ((System.Array)this.allMaterials).Length)];
		string nm = this.renderer.sharedMaterial.name;
		// Keeps the part of the material name after its first dash, passes it through Util.Uncamel
		// and lowercases it, then appends the mesh name with underscores turned into spaces.
		int indx = nm.IndexOf("-"[0]);
		if (indx >= 0)
		{
			nm = nm.Substring(indx + 1);
		}
		this.name = Util.Uncamel(nm).ToLower() + " " + me.sharedMesh.name.Replace("_"[0], " "[0]);
	}

	public virtual void Update()
	{
		if (!this.c)
		{
			this.c = this.transform.parent.GetComponent<Creature>();
		}
		if (!this.c)
		{
			return;
		}
		if (this.c.IsDead())
		{
			return;
		}
		// The angle is derived from Time.time rather than accumulated each frame.
		this.transform.localRotation = Quaternion.Euler(this.initRot + this.rotation * Time.time);
	}
}
