/*
 * Records what a movement test struck: nothing, a creature, a door, or a wall when hit is set with
 * neither.
 */
using UnityEngine;

[System.Serializable]
public class ObstacleInfo {
	
	public bool hit;
	public Creature creature;
	public Door door;

	public ObstacleInfo (bool yes) {
		hit = yes;
	}
	public ObstacleInfo (Creature c) {
		hit = true;
		creature = c;
	}
	public ObstacleInfo (Door d) {
		hit = true;
		door = d;
	}
	
	public override string  ToString (){
		return hit ? (creature ? "hit " + creature.LabelA() : (door? "hit door" : "hit wall")) : "no hit";
	}

}
