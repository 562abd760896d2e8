/*
 * Casts a chained lightning bolt. ActivateEffect finds the first thing struck toward the target,
 * then keeps searching around the last struck point for the next creature, decoration or item to
 * jump to, attacking each one and recording the hop points. A squared range budget and a chain
 * count limit the jumps. DoVisual draws the collected points, and the activator spends the attack
 * duration.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LightningAttack : DirectionalAttack {
  public bool justVisualFromItem;
  /// <summary>
  /// When set, the activator starts in the exclude list, and if the activator is tame its friends
  /// are skipped.
  /// </summary>
  public bool excludeActivator;
  public LineRenderer visualEffectPrefab;
  public LightningAttack() {	  
    excludeActivator = true;
  }
  /// <summary>
  /// Each segment adds two vertices: its start point and a point 20/21 of the way to the next
  /// point. So 3 points give 4 vertices, and the line stops just short of each joint.
  /// </summary>
  public virtual void DoVisual(Vector3[] effectPoints, float destroyDelay) {
    GameObject veo = (GameObject)MonoBehaviour.Instantiate(visualEffectPrefab.gameObject, effectPoints[0], Quaternion.identity);
    LineRenderer lr = veo.GetComponent<LineRenderer>();
    lr.SetVertexCount(effectPoints.Length * 2 - 2);
    for (int i = 0; i < effectPoints.Length - 1; i++) {
      lr.SetPosition(i * 2, effectPoints[i]);
      lr.SetPosition(i * 2 + 1, (effectPoints[i] + effectPoints[i + 1] * 20) / 21);
    }
    Destroy(veo, destroyDelay);
  }
  public virtual IEnumerator ActivateEffect(EffectInput input) {
    var debug = Dungeon.instance.debugEffects;

    // Draws one bolt from the item to the target and attacks nothing.
    if (justVisualFromItem) {
      DoVisual(new Vector3[]{input.item.transform.position, input.target.HotSpot()}, 0.8f);
      yield break;
    }

    Equipment equippedItem = input.item as Equipment;
    float range = input.itemType.weaponAttack.range;    
    Vector3 tl = input.targetLocation;
    Equipment.Hit[] hits = null;
    if (equippedItem) {
      hits = equippedItem.GetHitsTowards(tl, range, false);
      // A lone wall hit is retried with the target height flattened to the source's z.
      if (hits.Length == 1 && hits[0].wall) {
	tl.z = equippedItem.transform.position.z;
	hits = equippedItem.GetHitsTowards(tl, range, false);	
      }      
    } else {
      var hotspot = input.activator.HotSpot(input.activatorHotSpot);
      hits = Equipment.GetHitsTowards(input.activator, hotspot, tl, true, range, false);
      if (hits.Length == 1 && hits[0].wall) {
	tl.z = hotspot.z;
	hits = Equipment.GetHitsTowards(input.activator, hotspot, tl, true, range, false);	
      }
    }

    if (hits.Length < 1) {
      if (input.activator.IsPlayer())
	Player.NothingHappens(input.item);
      yield break;
    }
    // From here range holds a squared distance, and each hop subtracts its squared length. For
    // example, range 5 becomes 25, a first hit 3 away leaves 16, and the next search radius is 4.
    range *= range;

    Vector3[] effectPoints = new Vector3[]{
      equippedItem ? equippedItem.transform.position : input.activator.HotSpot(input.activatorHotSpot),
      hits[0].point
    };
    BUC buc = input.item ? input.item.buc : BUC.Uncursed;
    // Spellbooks chain by skill, clamped below at zero; otherwise blessed gives 6, cursed gives 3
    // and anything else gives 4.
    int chains = input.itemType.category == ItemCategory.Spellbook ? 
      input.activator.SkillToHitWith(input.itemType) :
      buc == BUC.Blessed ? 
      6 : 
      buc == BUC.Cursed ? 
      3 : 
      4;
    if (chains < 0)
      chains = 0;

    Equipment.Hit hit = hits[0];    
    if (debug) Debug.Log("FIRST HIT " + hit);
    // Grows as objects are struck, so no object is hit twice in one chain.
    GameObject[] exclude = excludeActivator ? new GameObject[]{input.activator.gameObject} : new GameObject[0];
    range -= hit.distance * hit.distance;
    for (;range > 0;) {
      if (debug) Debug.Log("RANGE LEFT=" + Mathf.Sqrt(range) + " EXCLUDE " + exclude);

      var prevhit = hit.point;      
      hits = Equipment.GetAreaHits(prevhit, Mathf.Sqrt(range), input.activator, Dungeon.instance.RoomAt(prevhit));
      if (hits.Length == 0) {
	Debug.Log("NO HITS");
	break;
      }

      Item item = null;
      Equipment.Hit itemHit = hit;
      int i = 0;
      for (; i < hits.Length; i++) {
	hit = hits[i];
	if (debug) Debug.Log("Hit " + i + " is " + hit);

	/* no wall collisions */
	Vector3 lp1 = hit.point;
	lp1.z = 0;
	Vector3 lp2 = prevhit;
	lp2.z = 0;
	if (Physics.Linecast(lp1, lp2, Layers.AllWalls)) {
	  if (debug) Debug.Log("WALL STOPS IT " + lp1 + " to " + lp2);
	  continue;
	}

	// The first eligible creature or decoration ends the scan. Only the first item seen is
	// remembered, as a fallback.
	if (hit.creature && System.Array.IndexOf(exclude, hit.creature.gameObject) < 0 &&
	    !(excludeActivator && input.activator.tame.On() && input.activator.IsMyFriend(hit.creature))) {
	  exclude = (GameObject[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(GameObject), exclude, new GameObject[]{hit.creature.gameObject});
	  if (hit.creature.IsAlive()) {
	    if (debug) Debug.Log("HIT " + hit.creature.name);
	    if (hit.creature.BeAttacked(input.itemType.weaponAttack, input.activator, input.item, null)) {
	    }
	  }
	  break;
	} else if (!item && hit.item && System.Array.IndexOf(exclude, hit.item.gameObject) < 0) {
	  itemHit = hit;
	  item = hit.item;	
	} else if (hit.decoration && !hit.decoration.rigidbody &&
		   System.Array.IndexOf(exclude, hit.decoration.gameObject) < 0) {
	  exclude = (GameObject[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(GameObject), exclude, new GameObject[]{hit.decoration.gameObject});
	  if (hit.decoration.BeAttacked(input.itemType.weaponAttack, input.activator, input.item)) {
	  }
	  break;
	}
      }
      // If the scan ran out with no creature or decoration, the remembered item is struck; with no
      // item, the chain ends.
      if (i == hits.Length) {
	if (item) {
	  hit = itemHit;
	  exclude = (GameObject[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(GameObject), exclude, new GameObject[]{item.gameObject});
	  item.BeAttacked(input.itemType.weaponAttack, input.activator, input.item);
	} else {
	  break;
	}
      }
      effectPoints = (Vector3[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Vector3), effectPoints, new Vector3[]{hit.point});
      // The point is appended before this check, so a count of 4 allows five jumps after the first
      // hit.
      if (chains-- <= 0) {
	break;
      }
      range -= hit.distance * hit.distance;
    }

    DoVisual(effectPoints, input.itemType.weaponAttack.duration);
    input.activator.UseTime(input.itemType.weaponAttack.duration);
    yield return new WaitForSeconds(input.itemType.weaponAttack.duration);
  }
}
