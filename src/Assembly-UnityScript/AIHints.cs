/*
 * Serializable holder of flags, rates, strings and vectors with inspector defaults such as 0.75
 * and 0.2; it has no behaviour of its own, so each field means whatever its readers make of it.
 */
using UnityEngine;
using System;
					
[Serializable]
public class AIHints {
	public bool fly;
	public float flyAttackPoint = (float)(0.75);
	public string idleSpecial;
	public string idleSpecialWeapon;
	public Vector3 idleSpecialPosition = Vector3.zero;
	public float startSleepingRate = (float)(0.2);
	public float startPeacefulRate;
	public Vector3 startFaceDirection = Vector3.zero;
	public string hideAs;
	public bool canSteal;
	public int likeItemCategories;
	public string peacefulPlayerFunction;
	public string playerInteractFunction;
	public bool stayInRoom;
}
