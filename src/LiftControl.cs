/*
 * Lift switch the player works from inside the lift. When the mine shaft works, it flips its on
 * state, swaps the shown mesh and hands itself to Player.DoLift. InLift and BlockingLift compare a
 * creature's x extent, its position plus or minus half its xSize, with a span of 1.75 either side
 * of a lift's x.
 */
using UnityEngine;

[System.Serializable]
public class LiftControl : Interactive {
	public GameObject lift;
	public bool up;
	public Mesh onMesh;
	public Mesh offMesh;
	public MeshFilter meshFilter;
	private bool on;

	public LiftControl() {
	}
	public override bool Interact(Creature c) {
		if (!c.IsPlayer()) return(false);
		// Outside the lift the use is refused; inside it with the shaft down, the use still counts
		// as handled and shows a message.
		if (!InLift(c)) return(false);
		if (!Dungeon.instance.gnomishMines.mineShaftOperational) {
			UI.DoQuickMessage("The lift does not move.");
			return(true);
		}
		on = !on;
		UpdateEnablements();
		Player.DoLift(this);
		return(true);
	}
	public virtual bool BlockingLift(Creature c) {
		if (c.IsDead()) return(false);
		Vector3 linkerPosition = c.transform.position;
		float monsterRadius = c.monsterType.xSize / 2;
		// Unlike InLift, this uses this control's own lift field rather than the mines' lift.
		float lx = lift.transform.position.x;
		float liftR = 1.75f;
		if (linkerPosition.x + monsterRadius < lx - liftR) return(false);
		if (linkerPosition.x - monsterRadius > lx + liftR) return(false);
		// With the lift at x 0 and a creature of xSize 1 at x 1.5, the extent is 1 to 2 and
		// crosses the edge at 1.75, so this returns true. At x 1 the extent is 0.5 to 1.5, fully
		// inside, so this returns false.
		if (linkerPosition.x + monsterRadius < lx + liftR && linkerPosition.x - monsterRadius > lx - liftR) return(false);
		return(true);
	}
	public static bool InLift(Creature c) {
		if (c.IsDead()) return(false);
		Vector3 linkerPosition = c.transform.position;
		float monsterRadius = c.monsterType.xSize / 2;
		float lx = Dungeon.instance.gnomishMines.lift.transform.position.x;
		float liftR = 1.75f;
		if (linkerPosition.x + monsterRadius < lx - liftR) return(false);
		if (linkerPosition.x - monsterRadius > lx + liftR) return(false);
		// True only when the whole extent lies within the span; a creature straddling an edge
		// counts as outside.
		if (linkerPosition.x + monsterRadius < lx + liftR && linkerPosition.x - monsterRadius > lx - liftR) return(true);
		return(false);
	}
	public virtual void TurnOff() {
		on = false;
		UpdateEnablements();
	}
	public virtual void UpdateEnablements() {
		meshFilter.mesh = !on ? offMesh : onMesh;
	}
}
