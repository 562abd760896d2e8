/*
 * Moves this object under the Creature that Util.GetComponentInParent finds from its parent,
 * scales it by that creature type's sizes, and centres it there with no local rotation. When
 * destroyed, it spawns onDestroyObject, if set, at its last position and rotation.
 */
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Popsiclize : MonoBehaviour
{
	public GameObject onDestroyObject;

	public Popsiclize()
	{
	}

	public virtual void Start()
	{
		Creature creature = Util.GetComponentInParent(base.transform.parent, typeof(Creature)) as Creature;
		base.transform.parent = creature.transform;
		base.transform.localScale = new Vector3(creature.monsterType.zSize, creature.monsterType.ySize, creature.monsterType.xSize);
		base.transform.position = creature.transform.position;
		base.transform.localRotation = Quaternion.identity;
	}

	public virtual void OnDestroy()
	{
		if ((bool)onDestroyObject)
		{
			UnityEngine.Object.Instantiate(onDestroyObject, base.transform.position, base.transform.rotation);
		}
	}

	public virtual void Main()
	{
	}
}
