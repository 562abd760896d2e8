/*
 * Each For value is 100 plus a weapon value, for example ForBow 101 is Bow 1 plus 100.
 */
using System;

[System.Serializable]
public enum WeaponClass {
	None = 0,
	Bow = 1,
	Crossbow = 2,
	Pistol = 3,
	TwoHanded = 4,
	PartOfOwner = 5,
	AnyProjectile = 100,
	ForBow = 101,
	ForCrossbow = 102,
	ForPistol = 103,
}
