/*
 * Tracks a door's open, locked and broken state, keeps the flags of the two adjacent
 * RoomPositionInfo objects in step with it, and moves the door child object to match. Changes go
 * through SetOpen, SetLocked, SetBroken and SetDestroyed, which touch the collider and lock
 * renderer only when the door is built, then either run the AnimateDoor coroutine or snap with
 * PositionDoorImmediate. CopyFrom and Deserialize set raw state and then reapply the same visuals.
 * positionInfoL and positionInfoR must be assigned before RoomLeft, RoomRight or
 * CreatureBlockingClose are called.
 */
using UnityEngine;
using System.Collections;
using System;
					
[Serializable]
public class Door : MonoBehaviour {
	[NonSerialized]
	public bool isOpen = false;
	[NonSerialized]
	public bool locked = false;
	[NonSerialized]
	public bool lockBroken = false;
	[NonSerialized]
	public bool broken = false;
	/// <summary>
	/// True when the opener stood to the right of the door (from.x greater than the door x);
	/// DoorRotation then turns +90 instead of -90, and CreatureBlockingClose checks the left side.
	/// </summary>
	private bool openLeft;
	public bool built = false;
	public string keyType;
	public GameObject door;
	public Renderer lockRenderer;
	public ParticleEmitter destroyParticleEmitter;
	[NonSerialized]
	public RoomPositionInfo positionInfoL;
	[NonSerialized]
	public RoomPositionInfo positionInfoR;
	/// <summary>
	/// Seconds for a full 90-degree swing; AnimateDoor scales this and breakTime by the angle
	/// actually swept.
	/// </summary>
	[NonSerialized]
	public static float openTime = 0.5f;
	[NonSerialized]
	public static float breakTime = 0.25f;
	[NonSerialized]
	public static float brokenYOffset = 0.3f;
	[NonSerialized]
	public static float brokenXAngle = -10.0f;
	
	/// <summary>
	/// Destroys every child transform's object and marks the door unbuilt, so later state changes
	/// skip the visual updates.
	/// </summary>
	public virtual void Unbuild() {
	    var enumerator = ((IEnumerator)transform.GetEnumerator());
	    while (enumerator.MoveNext())
	    {
	        var t = ((Transform)enumerator.Current);
	        Destroy(t.gameObject);
	    }
	    built = false;
	}
	
	// A built door goes with the room on its right, unless the room on its left is still built
	public virtual bool Unbuildable() {
	    return built && !RoomLeft().IsBuilt();
	}
	
	/// <summary>
	/// Copies state only, not built, keyType or object references; visuals are refreshed only if
	/// this door is already built.
	/// </summary>
	public virtual void CopyFrom(Door d) {
	    var thisDoor = this;
	    isOpen = d.isOpen;
	    locked = d.locked;
	    broken = d.broken;
	    lockBroken = d.lockBroken;
	    openLeft = d.openLeft;
	    positionInfoL = d.positionInfoL;
	    positionInfoR = d.positionInfoR;
	    if (built)
	    {
	        if (door) door.transform.localPosition = thisDoor.DoorPosition();
	        if (door) door.transform.localRotation = thisDoor.DoorRotation();
	        lockRenderer.enabled = locked;
	        UpdatePositionInfo();
	        if (door) door.GetComponent<Collider>().isTrigger = isOpen;
	    }
	}
	
	/// <summary>
	/// Locked wins over broken, broken over closed; an open, intact, unlocked door is just "door".
	/// </summary>
	public virtual string Label() {
	    return  (!locked) ?  (!broken) ?  (!isOpen) ? "closed door" : "door" : "broken door" : "locked door";
	}
	
	public virtual void SerializeTo(TextTree t) {
	    t.Add("open", isOpen);
	    t.Add("locked", locked);
	    t.Add("broken", broken);
	    t.Add("lockBroken", lockBroken);
	    // openLeft is written only for open doors, matching Deserialize, which reads it only in
	    // that case.
	    if (isOpen)
	    {
	        t.Add("openLeft", openLeft);
	    }
	}
	
	public virtual void Deserialize(TextTree t) {
	    var thisDoor = this;
	    isOpen = t.GetBoolean("open");
	    locked = t.GetBoolean("locked");
	    broken = t.GetBoolean("broken");
	    lockBroken = t.GetBoolean("lockBroken");
	    if (isOpen)
	    {
	        openLeft = t.GetBoolean("openLeft");
	    }
	    if (built)
	    {
	        if (door) door.transform.localPosition = thisDoor.DoorPosition();
	        if (door) door.transform.localRotation = thisDoor.DoorRotation();
	        lockRenderer.enabled = locked;
	        UpdatePositionInfo();
	        if (door) door.GetComponent<Collider>().isTrigger = isOpen;
	    }
	}
	
	public virtual Room RoomLeft() {
	    return positionInfoL.room;
	}
	
	public virtual Room RoomRight() {
	    return positionInfoR.room;
	}
	
	/// <summary>
	/// An open door clears the door flag on both sides, leftHasDoor on the left info and
	/// rightHasDoor on the right; a null side is skipped.
	/// </summary>
	public virtual void UpdatePositionInfo() {
	    if (positionInfoL != null)
	    {
	        positionInfoL.SetFlag(RoomPositionInfo.Flag.leftHasDoor, !isOpen);
	    }
	    if (positionInfoR != null)
	    {
	        positionInfoR.SetFlag(RoomPositionInfo.Flag.rightHasDoor, !isOpen);
	    }
	}
	
	/// <summary>
	/// With a particle emitter the door object is removed for good and left open; without one this
	/// falls back to SetBroken.
	/// </summary>
	public virtual void SetDestroyed(Vector3 from) {
	    if (destroyParticleEmitter)
	    {
	        SetLocked(false);
	        isOpen = true;
	        StopCoroutine("AnimateDoor");
	        // When the blow comes from the right of the door, the emitter's x velocity is negated,
	        // so debris moves the opposite way to a blow from the left.
	        if (!(from.x <= transform.position.x))
	        {
	            var velocity = destroyParticleEmitter.worldVelocity;
	            velocity.x = -velocity.x;
	            destroyParticleEmitter.worldVelocity = velocity;
	        }
	        destroyParticleEmitter.emit = true;
	        UnityEngine.Object.Destroy(door);
	        // Once door is null, SetOpen does nothing, because it requires the door object.
	        door = null;
	        Player.creature.CurrentRoom().PlayerEnter();
	        UpdatePositionInfo();
	    }
	    else
	    {
	        SetBroken(true, from);
	    }
	}
	
	/// <summary>
	/// Breaking unlocks and then opens; SetLocked must come first, since on an open door it leaves
	/// locked unchanged. Repairing closes, clears lockBroken and relocks, and the relock only takes
	/// effect if the close was not blocked by a creature.
	/// </summary>
	public virtual void SetBroken(bool yes, Vector3 from) {
	    if (broken == yes) return;
	    broken = yes;
	    if (yes)
	    {
	        SetLocked(false);
	        SetOpen(true, from);
	    }
	    else
	    {
	        SetOpen(false, from);
	        lockBroken = false;
	        SetLocked(true);
	    }
	}
	
	/// <summary>
	/// An open door or one with a broken lock keeps its locked value and only hides the lock; only
	/// a closed door with a working lock changes state.
	/// </summary>
	public virtual void SetLocked(bool yes) {
	    if (isOpen || lockBroken)
	    {
	        if (built) lockRenderer.enabled = false;
	    }
	    else
	    {
	        locked = yes;
	        if (built) lockRenderer.enabled = locked;
	    }
	}
	
	/// <summary>
	/// Looks for a creature within Room.creatureMinDoorDistance of the door x on the left, then the
	/// right, and failing both checks the spot 0.3 to the side the door swung toward, e.g. x - 0.3
	/// on the left when openLeft.
	/// </summary>
	public virtual Creature CreatureBlockingClose() {
	    var creature = positionInfoL.AnyCreatureAtX(transform.position.x, Room.creatureMinDoorDistance);
	    creature = ((UnityEngine.Object)creature != (UnityEngine.Object)null) ?  creature : positionInfoR.AnyCreatureAtX(transform.position.x, Room.creatureMinDoorDistance);
	    var blocker = ((UnityEngine.Object)creature != (UnityEngine.Object)null) ?  creature : (openLeft) ? positionInfoL.AnyCreatureAtX(transform.position.x - 0.3f, 0.3f) : positionInfoR.AnyCreatureAtX(transform.position.x + 0.3f, 0.3f);
	    return blocker;
	}
	
	/// <summary>
	/// Returns at once if the state is unchanged or the door object is gone, and refuses to close
	/// while CreatureBlockingClose finds someone. openLeft is recomputed on closing too.
	/// </summary>
	public virtual void SetOpen(bool yes, Vector3 from) {
	    if (isOpen != yes && door)
	    {
	        if (!yes && CreatureBlockingClose())
	        {
	            return;
	        }
	        isOpen = yes;
	        UpdatePositionInfo();
	        if (built)
	        {
	            // An open door's collider becomes a trigger, so it no longer blocks physical
	            // movement.
	            door.GetComponent<Collider>().isTrigger = yes;
	        }
	        openLeft = from.x > transform.position.x;
	        if (Player.CanHear(this))
	        {
	            (!yes ? Sound.closeDoor : Sound.openDoor).Play(transform.position);
	        }
	        Player.creature.CurrentRoom().PlayerEnter();
	        // Coroutines cannot start on an inactive object, so an inactive door snaps straight to
	        // its final pose.
	        if (gameObject.activeInHierarchy)
	        {
	            StopCoroutine("AnimateDoor");
	            StartCoroutine("AnimateDoor");
	        }
	        else
	        {
	            PositionDoorImmediate();
	        }
	    }
	}
	
	public virtual IEnumerator AnimateDoor() {
	    if (!built)
	    {
	        yield break;
	    }
	    var startRot = door.transform.localRotation;
	    var targetRot = DoorRotation();
	    var startPos = door.transform.localPosition;
	    var targetPos = DoorPosition();
	    var startTime = Time.time;
	    // Duration scales with the angle swept: 90 degrees takes openTime 0.5 s, or breakTime 0.25
	    // s when broken, and 45 degrees takes half of that.
	    var totalTime = Quaternion.Angle(targetRot, startRot)/90 * (!broken ? openTime : breakTime);
	    while (true)
	    {
	        // Yields before each step, so the first movement happens on the next frame; the loop
	        // stops after the frame in which progress reaches 1.
	        yield return null;
	        var progress = (Time.time - startTime)/totalTime;
	        door.transform.localPosition = Easing.InOutQuad(startPos, targetPos, progress);
	        door.transform.localRotation = Quaternion.Slerp(startRot, targetRot, !broken ? Easing.InOutQuad((float)0, (float)1, progress) : Easing.OutQuart((float)0, (float)1, progress));
	        if (!(progress < 1))
	        {
	            break;
	        }
	    }
	}
	
	/// <summary>
	/// Snaps to the final pose so that a swing cut short by disabling does not leave the door
	/// partway.
	/// </summary>
	public virtual void OnDisable() {
	    PositionDoorImmediate();
	}
	
	public virtual void PositionDoorImmediate() {
	    var thisDoor = this;
	    if (!built || !door)
	    {
	        return;
	    }
	    door.transform.localPosition = thisDoor.DoorPosition();
	    door.transform.localRotation = thisDoor.DoorRotation();
	}
	
	private Quaternion DoorRotation() {
	    // Closed is identity; open turns 90 degrees about y toward the opener's side, and broken
	    // adds a brokenXAngle tilt of -10 about x.
	    return (!isOpen) ? Quaternion.identity : Quaternion.Euler(new Vector3((!broken) ? 0 : brokenXAngle, (!openLeft) ? -90 : 90, 0));
	}
	
	private Vector3 DoorPosition() {
	    // Keeps the current z; a broken door is lifted by brokenYOffset, 0.3.
	    return (!broken) ? new Vector3(0, 0, door.transform.localPosition.z) : new Vector3(0, brokenYOffset, door.transform.localPosition.z);
	}
	
	public virtual void Main() {
	}
	
}
