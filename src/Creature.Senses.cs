/*
 * Handles a creature's senses, status text and experience. LostIntrinsic runs when an intrinsic
 * ends: it drops the visual, identifies the causing item if the player can see it, and posts the
 * matching message. The CanSee, CanSeeLocation and CanHear overloads combine blindness, distance,
 * room connectivity and lighting, and UpdateThreatRect and the messages above rely on them through
 * Player.CanSee. BasicStatus and ProbeInfo turn the intrinsic and stat fields into readable
 * sentences. XPLevel, SetXPLevel, GainXP and GainLevel share the nextLevelXP table, where entry i
 * is the xp needed to pass level i.
 */
using UnityEngine;
using System;
using Array=System.Array;

/// <summary>
/// All living things in the game, including monsters and the player.
/// </summary>
public partial class Creature: MonoBehaviour, SimpleIndexable {
  /// <summary>
  /// The visual is removed even for a dead creature, but after that a dead one gets only the
  /// Invisibility case, so a corpse that becomes visible is still announced and unlinked from
  /// lastNounCreature.
  /// </summary>
  public virtual void LostIntrinsic(Intrinsic intr, Item it) {
    RemoveIntrinsicVisual(intr);
    if ((IsDead() && intr != Intrinsic.Invisibility))
      return;
    bool p = this == Player.creature; //player
    switch (intr) {
    case Intrinsic.Sickness:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You feel much better!");
      else if (Player.CanSee(this))
        UI.DoQuickMessage(I()+" looks much better!");
      break;
    case Intrinsic.Blindness:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You can see!");
      else if (Player.creature.invisibility.Off() || seeInvisible.On()) {// if status visible
        if (Player.CanSee(this))
          UI.DoQuickMessage(I()+" looks straight at you!");
      }
      break;
    case Intrinsic.Hallucination:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You feel better.");
      else if (Player.CanSee(this))
        UI.DoQuickMessage(I()+ " looks much better!");
      break;
    case Intrinsic.Confusion:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You feel better.");
      else if (Player.CanSee(this))
        UI.DoQuickMessage(I()+" looks much better!");
      break;
    case Intrinsic.Paralysis:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You can move again!");
      break;
    case Intrinsic.Sleep:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You wake up.");
      else if (Player.CanSee(this))
        UI.DoQuickMessage(I()+" wakes up!");
      break;
    case Intrinsic.Petrification:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You feel saved.");
      else if (Player.CanSee(this))
        UI.DoQuickMessage(I()+" speeds up!");
      break;
    case Intrinsic.Invisibility:
      // lastNounCreature is cleared when it points at this creature.
      if (lastNounCreature == this)
        lastNounCreature = null;
      // With see invisible the player already saw the creature, so nothing visibly changes and
      // nothing is said. Here the item is identified without a separate visibility check on it.
      if (Player.CanSee(this) && Player.creature.seeInvisible.Off()) {
        if (it) it.IdentifyAfterUse();
        if (p)
          UI.DoQuickMessage("You reappear!");
        else
          UI.DoQuickMessage(LabelA()+" suddenly appears!");
      }
      break;
    case Intrinsic.Fumbling:
      if (p) {
        Item wpn = FirstEquipped(ItemCategory.Weapon);
        if (wpn)
          UI.DoQuickMessage("Your grip on "+wpn.LabelYour()+" tightens.");
        else
          UI.DoQuickMessage("You feel you could keep better hold on a weapon.");
      }
      break;
    case Intrinsic.SeeInvisible:
      if (p) {
        // Lists the other creatures within 20 units that pass IsInvisible. Each one the player can
        // see is announced, and the item is identified.
        Creature[] creatures = OthersInRange(20, IsInvisible);
        for (int i = 0; i < creatures.Length; i++) {
          if (Player.CanSee(creatures[i])) {
            UI.DoQuickMessage(creatures[i].LabelA()+" suddenly disappears!");
            if (it) it.IdentifyAfterUse();
          }
        }
      }
      break;
    case Intrinsic.Speed:
      // Speed is only reported once the total falls below 2. For example, dropping from 3 to 2
      // stays silent because the creature is still "very fast", while dropping from 2 to 1 is
      // announced.
      if (speed.Total() < 2) {
        if (it && IsAlive() && Player.CanSee(it)) it.IdentifyAfterUse();
        if (p)
          UI.DoQuickMessage("You feel yourself slowing down.");
        else if (Player.CanSee(this))
          UI.DoQuickMessage(I()+" slows down.");
      }
      break;
    case Intrinsic.Levitation:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You float gently to the ground.");
      else if (Player.CanSee(this))
        UI.DoQuickMessage(I()+" floats to the ground.");
      break;
    // These intrinsics end without any message or item identification.
    case Intrinsic.FireResistance: case Intrinsic.ColdResistance: case Intrinsic.ShockResistance: case Intrinsic.Polymorph: case Intrinsic.PolymorphControl: //silent
      break;
    case Intrinsic.Stun:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      if (p)
        UI.DoQuickMessage("You feel steadier.");
      break;
    case Intrinsic.Tameness:
      if (it && Player.CanSee(it)) it.IdentifyAfterUse();
      UI.DoQuickMessage(I("get")+" "+Word("angry")+"!");
      break;
    case Intrinsic.Strangulation:
      // Strangulation identifies the item with IdentifyType instead of IdentifyAfterUse.
      if (it && Player.CanSee(it)) it.IdentifyType();
      if (Player.CanSee(this))
        UI.DoQuickMessage(IFeel("great relief!","greatly relieved"));
      break;
    case Intrinsic.Peace:
      if (!p) {//turn off friendly
        // A creature whose AI has a hideAs form is revealed as disguised and its animation goes
        // back to idle. Otherwise a creature that is not tame, and that the player can see, turns
        // angry.
        if (!String.IsNullOrEmpty(monsterType.ai.hideAs)) {
          if (Player.CanSee(this))
            UI.DoMessage(LabelA(), "The "+monsterType.ai.hideAs+" is "+LabelA()+" in disguise!");
          if (_animation)
            _animation.Play(IdleAnim());
        } else if (tame.Off() && Player.CanSee(this))
          UI.DoQuickMessage(I("get")+" "+Word("angry")+"!");
      }
      break;
    case Intrinsic.Protection:
      if (p)
        UI.DoQuickMessage("You feel vulnerable again.");
      break;
    case Intrinsic.Conflict:
      if (Player.CanSee(this))
        UI.DoQuickMessage(I("calm")+" down.");
      break;
    }
  }
    
  // make creature drop weapon
  public virtual void Fumble(float t) {
    // Passing t = 0 drops the weapon without extending the fumbling duration.
    if (t != 0)
      fumbling.AddTime(t);
    // fumble weapon
    Item wpn = FirstEquipped(ItemCategory.Weapon);
    if (wpn) {
      if (Player.CanSee(this))
        UI.DoQuickMessage(wpn.LabelYour()+" slips from "+My()+" grasp.");
      wpn.DropNear(wpn.owner);
    }
  }

  /// <summary>
  /// Wakes and alerts every creature near a point, such as after a noise.
  /// </summary>
  public static void AlertAll(Vector3 position, float range) { // alert creatures within range
    float sqrRange = range*range;
    Collider[] overlap = Physics.OverlapSphere(position, range, Layers.AllCreatures);
    foreach (Collider col in overlap) {
      // Colliders can sit on child objects, so the Creature is looked up on the parent. The
      // distance is checked again because the sphere also catches colliders that only touch it
      // while the creature's origin lies outside range.
      Creature creature = Util.GetComponentInParent(col, typeof(Creature)) as Creature;
      if (creature && creature.DistanceTo(position) <= range) {
        creature.sleep.Set(false);
        creature.alert.Set(true);
      }
    }
  }
  
  // add vulnerable region for attacking to the Threatlist
  public virtual void UpdateThreatRect() {
    // Nothing is added while the creature is dead, the player is blind, or the creature is tame.
    if (hp <= 0 || !Player.creature.blindness.Off() || !tame.Off()) // blind or tame
      return;
    // On mobile, three proximity tests decide whether to add the creature.
    if (UI.mobile) {
      Vector3 pos = transform.position;
      Vector3 playerPos = Player.creature.transform.position;
      float xs = monsterType.xSize;
      Room room = this.CurrentRoom();
      Room playerRoom = Player.creature.currentRoom;
      
      // The tests are: same room and closer than 3 units (sqrMagnitude < 9); the player in a climb
      // zone with a directly vertically connected room, |dx| < 2 and |dy| < 7; or a horizontally
      // visible room within a reach of Lerp(3, 12, facingness). A facingness of 0.5 gives a reach
      // of 7.5, and Lerp clamps it between 3 and 12.
      if (room == playerRoom && (pos - playerPos).sqrMagnitude < 9
        || Player.creature.climbZone && room.IsDirectlyYConnectedTo(playerRoom)
          && Mathf.Abs(pos.x-playerPos.x) < 2 && Mathf.Abs(pos.y - playerPos.y) < 7
        || Mathf.Abs(pos.x-playerPos.x) < Mathf.Lerp(3, 12, Player.creature.Facingness(pos)) && room.IsVisiblyXConnectedTo(playerRoom)) {
        // Peaceful creatures still widen the threat bounds but are not added as threats.
        if (peace.Off())
          Player.AddThreat(this);
        // The two corners bound the creature from its foot position: top-left at (x - xSize, y +
        // ySize) and bottom-right at (x + xSize, y).
        Player.AddToThreatBounds(new Vector2(pos.x-xs, pos.y+monsterType.ySize));
        Player.AddToThreatBounds(new Vector2(pos.x+xs, pos.y));
      }
    } else if (OnScreen() && Player.CanSee(this) && peace.Off())
      Player.AddThreat(this);
  }

  public virtual bool OnScreen() {
    // Dead creatures are tested at HotSpot() instead of their transform position.
    return UI.OnScreen(!IsDead() ? transform.position : HotSpot(), monsterType.xSize, monsterType.ySize);
  }

  /// <summary>
  /// The viewer's own room is always visible, even when blind. The player sees a room only if it is
  /// on screen, while other creatures need a horizontal visible connection to a lit room.
  /// </summary>
  public virtual bool CanSee(Room r) {
    Room room = CurrentRoom();
    if (r == room)
      return true;
    if (blindness.On())
      return false;
    if (IsPlayer())
      return r.OnScreen();
    return room.IsVisiblyXConnectedTo(r) && r.IsLit();
  }

  // line of sight and target within 1.2 tiles
  public virtual bool CanSee(Item it) {
    // A held item is exactly as visible as its owner. Within 1.2 units it is seen even when blind,
    // before lighting is checked.
    if (it.owner)
      return CanSee(it.owner);
    if (DistanceTo(it.transform.position) < 1.2f)
      return true;
    if (blindness.On())
      return false;
      //^distance correction for item is higher as it is located on the floor.
    Room itr = it.CurrentRoom();
    return CurrentRoom().IsVisiblyXConnectedTo(itr) && itr.IsLit();
  }

  // line of sight and target facing away
  public virtual bool CanSeeForward(Creature c) {
    // True when c faces away from this creature: if c is to the right it must face right (x at
    // least 0.8), and if it is to the left it must face left (x at most -0.8).
    return (c.transform.position.x > transform.position.x ? c.faceDirection.x >= 0.8f
      : c.faceDirection.x <= -0.8f) && CanSee(c);
  }

  /// <summary>
  /// Within 1.5 units in the same room the location is known even when blind. Otherwise the viewer
  /// must not be blind, the target's room must be lit, and that room must either be horizontally
  /// visible or be vertically connected with an x gap under 1.5.
  /// </summary>
  public virtual bool CanSeeLocation(Creature c) { // does not consider invisibility!
    Room rm = c.CurrentRoom();
    //^distance correction for creature is higher as their origin is located at the floor.
    return DistanceTo(c) < 1.5f && rm == CurrentRoom() || !blindness.On() && rm.IsLit() && (CurrentRoom().IsVisiblyXConnectedTo(rm)
        || Mathf.Abs(c.transform.position.x - transform.position.x) < 1.5f && CurrentRoom().IsDirectlyYConnectedTo(rm));
  }

  public virtual bool CanSee(Creature c) { // line of sight
    // Adds invisibility on top of CanSeeLocation: an invisible creature is hidden unless the
    // viewer sees invisible.
    return !(c.invisibility.On() && seeInvisible.Off()) && CanSeeLocation(c);
  }

  public virtual bool CanSee(Door d) { // precise line of sight.
    if (DistanceTo(d.transform.position) < 1.5f)
      return true;
    if (blindness.On())
      return false;
    // Through an open door, either neighbouring room counts if it is visible and lit.
    if (d.isOpen) {
      return CurrentRoom().IsVisiblyXConnectedTo(d.RoomRight()) && d.RoomRight().IsLit()
            || CurrentRoom().IsVisiblyXConnectedTo(d.RoomLeft()) && d.RoomLeft().IsLit();
    }
    Room rm = null;
    // A closed door is only seen from its near side: a door left of the viewer uses its right
    // room, which is the viewer's side.
    if (d.transform.position.x < transform.position.x)
      rm = d.RoomRight();
    else
      rm = d.RoomLeft();
    return CurrentRoom().IsVisiblyXConnectedTo(rm) && rm.IsLit();
  }
  
  /// <summary>
  /// Picks the same side as CanSee(Door) but skips the close-range, blindness and lighting checks.
  /// </summary>
  public virtual bool CanHear(Door d) { // precise hearing
    if (d.isOpen)
      return CurrentRoom().IsVisiblyXConnectedTo(d.RoomRight()) || CurrentRoom().IsVisiblyXConnectedTo(d.RoomLeft());
    Room rm = null;
    if (d.transform.position.x < transform.position.x)
      rm = d.RoomRight();
    else
      rm = d.RoomLeft();
    return CurrentRoom().IsVisiblyXConnectedTo(rm); //< save time, avoids vecdist
  }

  public virtual string BasicStatus() {
    // A dead tame creature gets an epitaph that uses characterName when it is set.
    if (IsDead())
      return tame.On() ? String.IsNullOrEmpty(characterName) ? "\"R.I.P. my "+monsterType.Label1()+" friend.\"" : "\"R.I.P. "+characterName+".\"" : I()+" is dead.";
    // The order sets priority: wounds under 20% outrank fear and hunger. For example, 15 of 100 hp
    // reports "badly wounded" even while fleeing, and 40 of 100 reports "very hungry" before
    // "wounded".
    if (hp/hpMax < 0.1f)
      return I()+" is critically wounded.";
    if (hp/hpMax < 0.2f)
      return I()+" is badly wounded.";
    if (flee.On())
      return I()+" is scared.";
    // Hunger values above 3 in the enum count as very hungry.
    if ((int)HungerStatus() > 3)
      return I()+" is very hungry.";
    if (hp/hpMax < 0.5f)
      return I()+" is wounded."; //higher treshold than mhp display
    if (HungerStatus() == Hunger.Hungry)
      return I()+" is hungry.";
    if (hp/hpMax < 0.8f)
      return I()+" is wounded.";
    if (tame.On())
      return sickness.On() ? I()+" is unwell." : I()+" is happy.";
    return string.Empty;
  }

  /// <summary>
  /// Sorts intrinsics into four lists and builds one sentence per non-empty list: what the creature
  /// can do, what it resists, what it is, and full-sentence vulnerabilities.
  /// </summary>
  public virtual string ProbeInfo() {
    System.Text.StringBuilder s = new System.Text.StringBuilder();
    UnityScript.Lang.Array abilities = new UnityScript.Lang.Array();
    UnityScript.Lang.Array effects = new UnityScript.Lang.Array();
    UnityScript.Lang.Array counterFX = new UnityScript.Lang.Array();
    UnityScript.Lang.Array vulnerabilities = new UnityScript.Lang.Array();
    if (sickness.On()) abilities.Add("sick");
    if (blindness.On()) abilities.Add("blind");
    if (hallucination.On()) abilities.Add("hallucinating");
    if (confusion.On()) abilities.Add("confused");
    if (paralysis.On()) abilities.Add("paralysed");
    if (fumbling.On()) abilities.Add("clumsy");
    if (petrification.On()) abilities.Add("petrifying");
    if (stun.On()) abilities.Add("stunned");
    if (tame.On()) abilities.Add("tame");
    if (sleep.On()) abilities.Add("asleep");
    else {
      // The player is never listed as alert or friendly.
      if (alert.On() && this != Player.creature) abilities.Add("alert"); //player always alert
      if (peace.On() && this != Player.creature) abilities.Add("friendly");
      if (sleepiness.On()) abilities.Add("sleepy");
    }
    if (invisibility.On()) abilities.Add("invisible");
    // A speed total of 1 means fast and anything higher very fast. Protection works the same way
    // with three levels.
    if (speed.Total() == 1) abilities.Add("fast");
    else if (speed.Total() > 1) abilities.Add("very fast");
    if (levitation.On()) abilities.Add("levitating");
    if (protection.Total() == 1) abilities.Add("protected");
    else if (protection.Total() == 2) abilities.Add("well protected");
    else if (protection.Total() > 2) abilities.Add("very well protected");
    
    if (seeInvisible.On()) effects.Add("see invisible creatures");
    if (dweomery.Total() > 1) effects.Add("detect dweomers well");
    else if (dweomery.On()) effects.Add("detect dweomers");
    // Polymorph prevention adds "change" to the resistances and hides the lycanthropy, polymorph
    // and polymorph-control lines.
    if (polymorphPrevention.On()) counterFX.Add("change");
    else {
      if (lycanthropeType != null) vulnerabilities.Add(
                              UI.Capitalize(I(IsDead() ? "would have turned" : "turn")) + " into "
                              +  (lycanthropeType != monsterType ? lycanthropeType.LabelA() : "are human")
                              + (nextLycanthropicTime > time ? " in "+Mathf.CeilToInt((float)(nextLycanthropicTime-time))+" seconds" : " soon"));
      else if (polymorph.On()) vulnerabilities.Add(UI.Capitalize(I("polymorph"))+" in "+Mathf.CeilToInt((float)(nextPolymorphTime-time))+" seconds");
      if (polymorphControl.On()) effects.Add("control polymorph");
    }
    if (teleportitis.On()) vulnerabilities.Add(UI.Capitalize(I(IsDead() ? "would have teleported" : "teleport"))+" in "+ Mathf.Ceil((float)(nextTeleportTime-time))+" seconds");
    if (teleportControl.On()) effects.Add("control teleportation");
    if (slowDigestion.On()) vulnerabilities.Add(UI.Capitalize(I("digest"))+" food slowly");
    if (displacement.On()) vulnerabilities.Add(UI.Capitalize(MyP())+" image is displaced");
    if (lifeSaving.On()) vulnerabilities.Add(UI.Capitalize(MyP())+" life will be saved");
    if (conflict.On() && !IsPlayer() && !IsDead()) vulnerabilities.Add(UI.Capitalize(It())+" will attack anything");
    if (strangulation.On()) {
      if (magicalBreathing.On()) abilities.Add("choking but breath magically");
      else abilities.Add("choking");
    } else if (magicalBreathing.On()) effects.Add("breathe magically");
    if (telepathy.On()) abilities.Add("telepathic");
    if (stealth.On()) abilities.Add("stealthy");
    if (jumping.On()) effects.Add("jump far");
    if (reflection.On()) abilities.Add("reflective");
    if (waterWalking.On()) effects.Add("walk on water");
    
    Item cloak = FirstEquipped(ItemCategory.Cloak);
    Item robe = FirstEquipped(ItemCategory.Robe);
    // A cloak or robe that cannot burn counts as fire resistance.
    if (fireResistance.On() || cloak && !cloak.CanBurn() || robe && !robe.CanBurn())
      counterFX.Add("fire");
    if (poisonResistance.On())
      counterFX.Add("poison");
    if (confusionResistance.On())
      counterFX.Add("confusion");
    // Magic resistance is graded by thresholds: 25 for some, 90 for most, 130 for all.
    if (magicRes.Value() >= 130)
      counterFX.Add("all magic");
    else if (magicRes.Value() >= 90)
      counterFX.Add("most magic");
    else if (magicRes.Value() >= 25)
      counterFX.Add("some magic");
    if (coldResistance.On())
      counterFX.Add("cold");
    if (shockResistance.On())
      counterFX.Add("shock");
    if (sleepResistance.On())
      counterFX.Add("sleep");

    bool connect = false;
    string str;
    // Pop removes the last entry, so the rest are comma-joined before ", and" plus that entry. For
    // example, three effects give "can a, b, and c." and two give "can a, and b."
    if (effects.length > 0) {
      s.Append(UI.Capitalize(I())+(!IsDead() ? " can " : " could "));
      str = (effects.Pop() as string);
      if (effects.length == 0)
        s.Append(str);
      else {
        s.Append(String.Join(", ", effects.ToBuiltin(typeof(string)) as string[]));
        s.Append(", and ");
        s.Append(str);
      }
      connect = true;
      s.Append(".");
    }
    if (counterFX.length > 0) {
      if (connect) s.Append(" ");
      s.Append(UI.Capitalize(I())+(!IsDead() ? " can" : " could")+" resist the effects of ");
      str = (counterFX.Pop() as string);
      if (counterFX.length == 0)
        s.Append(str);
      else {
        s.Append(String.Join(", ", counterFX.ToBuiltin(typeof(string)) as string[]));
        s.Append(", and ");
        s.Append(str);
      }
      connect = true;
      s.Append(".");
    }
    if (abilities.length > 0) {
      if (connect) s.Append(" ");
      s.Append(UI.Capitalize(IAm()));
      s.Append(" ");
      str = (abilities.Pop() as string);
      if (abilities.length == 0)
        s.Append(str);
      else {
        s.Append(String.Join(", ", abilities.ToBuiltin(typeof(string)) as string[]));
        s.Append(", and ");
        s.Append(str);
      }
      connect = true;
      s.Append(".");
    }
    if (vulnerabilities.length > 0) {
      if (connect) s.Append(" ");
      //we use same '.' for both
      s.Append(String.Join(". ", vulnerabilities.ToBuiltin(typeof(string)) as string[]));
      connect = true;
      s.Append(".");
    }
    
    // BasicStatus is prefixed for non-players only, with a newline added only when it produced
    // text.
    string s1 = (!IsPlayer() ? BasicStatus() : string.Empty);
    if (!string.IsNullOrEmpty(s1)) // combine BasicStatus and more Status Info
      s1 += '\n';
    s1 += s.ToString();
    return s1;
  }

  // experience level reached with the given experience points
  public static int XPLevel(int xp) {
    // Counts how many thresholds xp has reached. An xp at least nextLevelXP[1] but below
    // nextLevelXP[2] gives level 2, and the result never exceeds nextLevelXP.Length.
    int xpLev = 0;
    while(xpLev < nextLevelXP.Length) {
      if (xp < nextLevelXP[xpLev])
        break;
      xpLev++;
    }
    return xpLev;
  }
  
  /// <summary>
  /// Clamps xp into the range of the new level: at least nextLevelXP[lev-1] and at most
  /// nextLevelXP[lev]-1. Level 0 resets xp to 0.
  /// </summary>
  public virtual void SetXPLevel(int lev) {
    xpLevel = lev;
    if (lev == 0)
      xp = 0;
    else if (xp < nextLevelXP[lev -1])
      xp = nextLevelXP[lev -1];
    else if (xp >= nextLevelXP[lev])
      xp = nextLevelXP[lev]-1;
  }
  
  // give experience points to a creature
  public virtual void GainXP(int add) {
    // The loop can pass several levels in one call, but it stops at nextLevelXP.Length - 1.
    if (IsDead() || add == 0) return;
    xp += add;
    int countLev = 0;
    while(xpLevel < nextLevelXP.Length - 1 && xp >= nextLevelXP[xpLevel]) {
      // Hit points grow by d6+2 plus CON/4, truncated. A wounded creature then moves halfway to
      // full: 10/30 hp with a gain of 5 becomes 15/35, then 25/35.
      int hpIncrease = (int) (rnd.Dice("d6+2") + CON.Value() /4f);
      hp += hpIncrease;
      hpMax += hpIncrease;
      if (hp < hpMax) hp = (hp + hpMax)/2;
      
      // Mana grows by (d8+2) times the better of INT and WIS over 17, plus 1.5, truncated. A roll
      // of 6 with INT 17 gives 7.
      int manaIncrease = (int) (rnd.Dice("d8+2") * Mathf.Max(INT.Value(), WIS.Value())/17f + 1.5f);
      mana += manaIncrease;
      manaMax += manaIncrease;
      if (mana < manaMax) mana = (mana + manaMax)/2;

      countLev++;
      
      xpLevel++;
      if (xpLevel > xpLevelBest) xpLevelBest = xpLevel;
    }
    if (countLev != 0) {
      if (this == Player.creature) {//player
        string str;
        if (countLev <= 1)
          str = "You gained a level";
        else
          str = "You gained "+countLev+" levels all at once";
        // A polymorphed player gets only the message, without skill or talent points or tutorials.
        if (IsPolymorphed()) {// visual message
          str+= "... as "+monsterType.LabelA()+"!";
          UI.DoMessage("Level "+xpLevel, str);
        } else { //level-up
          str+= "!";
          UI.GiveTutorial("levelup","As you gain levels, your hit points and mana increase.");
          UI.GiveTutorial("leveluptalent","With each level, you get one talent point and one skill point.");
          Player.skillUpgradesAvailable+= countLev;
          Player.talentUpgradesAvailable+= countLev;
          // The wording depends on how many skills can be upgraded and how many upgrade points
          // remain.
          Skill[] skills = Player.SkillsUpgradeable();
          if (skills.Length > 1)
            str += "\nYou can upgrade "+(Player.skillUpgradesAvailable <= 1 ? "one of your" : "some")+" skills.";
          else if (skills.Length == 1) {
            string sklDesc = Dungeon.skillDescription[(int)skills[0]];
            if (Player.skillUpgradesAvailable == 1)
              str += "\nYou can upgrade your "+sklDesc+" now.";
            else
              str += "\nYou can still only upgrade your "+sklDesc+".";
          }
          Player.DoLevelUp(str);
        }
      } else if (Player.creature.hp > 0) // only level creatures if player lives
        if (monsterType.growUpTo != null && xpLevel >= monsterType.growUpTo.level) {
          string str;
          if (Player.CanSee(this)) 
            str = I()+" has become "+monsterType.growUpTo.LabelA()+"!";
          else
            str = string.Empty;
          if (BecomeMonster(monsterType.growUpTo)) {
            if (!string.IsNullOrEmpty(str))
              UI.DoQuickMessage(str);
          } else if (!string.IsNullOrEmpty(str))
            UI.DoQuickMessage(I()+" "+PluralVerb("seem")+" slightly different.");
        } else if (Player.CanSee(this))
          UI.DoQuickMessage(I()+" looks more experienced.");
    }
  }
  
  public virtual void GainLevel() {
    // At level 0 this adds a single xp. Otherwise it adds exactly the xp still missing to the next
    // threshold.
    if (xpLevel == 0) GainXP(1);
    else GainXP(nextLevelXP[xpLevel]-xp);
  }

  public virtual bool RestoreStat(int stat) { // restore a player stat
    if (IsDead())
      return false;
    StatType st = (StatType) stat;
    Stat rs = stats[stat];
    // The gap is read before Restore changes valueBase.
    float amount = rs.valueBest - rs.valueBase;
    if (rs.Restore()) {
      // A gap of 1 shows no number. A fractional gap like 2.5 is shown as "2/50" directly before
      // the stat name.
      string ampStr = amount != 1 ? amount+" " : string.Empty;
      if (amount != Mathf.RoundToInt(amount))
        ampStr = Mathf.FloorToInt(amount)+"/"+Mathf.RoundToInt((amount - Mathf.FloorToInt(amount))*100);
      UI.ShowChange(this, "+"+ampStr+st.ToString(), true);
      if (!string.IsNullOrEmpty(rs.adjectiveInc) && Player.CanSee(this))
        UI.DoQuickMessage(IFeel(rs.adjectiveInc)+" again!");
      return true;
    }
    return false;
  }
  public virtual void GiveStatTutorial(StatType s, bool positive) {
    // Only the player gets tutorials, and only for real stats below StatType.None.
    if (IsPlayer() && s < StatType.None){
      string[] tutes = statTutes[(int)s];
      for (int i = 0; i < tutes.Length; i++) {
        string str = tutes[i];
        // A negative change rewrites the tip as a warning.
        if (!positive) str = "Oh dear, "+str.Replace("helps you", "is needed to");
        // Each tip is keyed by the stat's adjective plus its index, and the loop stops after the
        // first tip that is actually displayed.
        if (UI.GiveTutorial(stats[(int)s].adjectiveInc+i, str)) // returns true only if displayed
          break;
      }
    }
  }
}
