/*
 * Runs a creature's life cycle: raising and lowering stats within their bounds, gaining and losing
 * hit points, dying, and leaving drops, plus distance checks and text labels. Damage goes through
 * LoseHP. For the player it may first move part of the loss onto mana. At zero hp it starts the
 * Die coroutine and gives experience to the attacker. AddHP can also start Die, or revive a
 * creature that is already dead. Distances are gaps between boxes sized by each monster type, not
 * distances between centres, and the labels combine invisibility, hallucination, names and tame
 * state.
 */
using UnityEngine;
using System;
using System.Collections; // for IEnumerator
using Boo.Lang;

public partial class Creature : MonoBehaviour, SimpleIndexable {

    /// <summary>
    /// Raises stat index stat and returns whether it rose. Dead creatures and stats already at
    /// valueMax return false. The player hears about it only when negativeFeedback is set and the
    /// stat has an increase adjective.
    /// </summary>
    public virtual bool IncreaseStat(int stat, bool negativeFeedback){
        if(IsDead()) return false;
        StatType index = (StatType) stat;
        Stat myStat = stats[stat];
        if(myStat.valueBase >= myStat.valueMax){
            if(negativeFeedback && this == Player.creature && (!string.IsNullOrEmpty(myStat.adjectiveInc))){
                UI.DoQuickMessage("You are already as " + myStat.adjectiveInc + " as you can be!");
            }
            return false;
        }
        // Stat 0 climbs from 18 toward 19 in random steps of up to 0.2, capped at 18.991. For
        // example, 18.95 plus 0.1 gives 19.05, which is clamped to 18.991, and the next call from
        // 18.991 goes straight to 19.
        if(stat == 0 && myStat.valueBase >= 18 && myStat.valueBase < 19){ // strength in the range 18-19
            if(myStat.valueBase < 18.991f){
                myStat.valueBase += (float) rnd.NextDouble () * 0.2f; // increase up to 18.991
                if(myStat.valueBase > 18.991f) myStat.valueBase = 18.991f;
            } else { // range 18.99X to 19
                myStat.valueBase = 19;
            }
            UI.ShowChange(this, "+" + index, true);
        } else if(myStat.valueBase < myStat.valueMax){
            myStat.valueBase += 1;
            UI.ShowChange(this, index.ToString(), 1);
        }
        // This clamp matters when the jump to 19 overshoots a lower valueMax. valueBest keeps the
        // highest base ever reached.
        if(myStat.valueBase > myStat.valueMax) myStat.valueBase = myStat.valueMax;
        if(myStat.valueBase > myStat.valueBest) myStat.valueBest = myStat.valueBase;
        if(!string.IsNullOrEmpty(myStat.adjectiveInc) && Player.CanSee(this)) UI.DoQuickMessage (IFeel(myStat.adjectiveInc) + "!");
        // Stats 0 and 2 feed carrying capacity, so it is rechecked after either one changes.
        if(stat == 0 || stat == 2) CheckCarryingCapacity();
        GiveStatTutorial(index, true);
        return true;
    }
    /// <summary>
    /// Lowers the base by one while it is above valueMin, with the same display, message and
    /// tutorial steps as IncreaseStat. Unlike IncreaseStat, it has no dead-creature check at the
    /// start.
    /// </summary>
    public virtual bool DecreaseStat(int stat, bool negativeFeedback) {
        StatType index = (StatType) stat;
        Stat myStat = stats[stat];
        if(myStat.valueBase > myStat.valueMin){
            myStat.valueBase -= 1;
            UI.ShowChange(this, index.ToString (), -1);
            if(!string.IsNullOrEmpty(myStat.adjectiveDec) && IsAlive () && Player.CanSee (this)) UI.DoQuickMessage (IFeel(myStat.adjectiveDec) + "!");
            if(stat == 0 || stat == 2) CheckCarryingCapacity ();
            GiveStatTutorial(index, false);
            return true;
        } else if (index == StatType.INT){ // Special case for INT
            myStat.valueBase -= 1;
            return true;
        }
        // Reached only when the stat is already at its minimum. Feedback is given only to the
        // living player.
        if(negativeFeedback && IsAlive() && this == Player.creature && !string.IsNullOrEmpty(myStat.adjectiveDec)){
            UI.DoQuickMessage("You are already as " + myStat.adjectiveDec + " as you can be!");
        }
        return false;
    }
    public virtual void SetStatMinMaxToClassLimits () {
        Dungeon.instance.SetStatMinMaxToClassLimits(monsterType, stats);
    }
    /// <summary>
    /// Both checks compare hp with zero, so a creature at exactly 0 hp counts as dead.
    /// </summary>
    public virtual bool IsDead() {return hp <= 0;}
    public virtual bool IsAlive() {return hp > 0;}
    /// <summary>
    /// Covers both the body the player currently controls and the original body, so a polymorphed
    /// player counts as a player in either form.
    /// </summary>
    public virtual bool IsPlayer() { return this == Player.creature || this == Player.originalCreature; }
    /// <summary>
    /// True only for creatures that are neither mount nor rider, not intrinsically peaceful or
    /// tame, pass Dungeon.NotAllowSpecial, and are not leprechauns or nymphs.
    /// </summary>
    public virtual bool IsUnbuildable () {
        return mount == false && rider == false && !peace.Intrinsically() && !tame.Intrinsically () &&
            Dungeon.NotAllowSpecial (monsterType) &&
            monsterType.race != Race.Leprechaun && monsterType.race != Race.Nymph;
    }
    public virtual bool IsPolymorphed () {
        return this == Player.creature && this != Player.originalCreature;
    }
    public virtual Room CurrentRoom () {
        // At hp exactly 0, while the ragdoll still has a rigidbody, the room is looked up from the
        // ragdoll's position, since the falling body can be away from the transform.
        if(hp == 0 && ragdollInfo.Length > 0 && ragdollInfo[0].rigidbody != null){ // just in case this creature is dead but the ragdoll hasn't landed and we need to know where it is
            return Dungeon.instance.RoomAt(ragdollInfo[0].rigidbody.transform.position);
        } else {
            // The cached room wins, and the position lookup is only a fallback.
            if(currentRoom) return currentRoom;
            return Dungeon.instance.RoomAt(transform.position);
        }
    }
    /// <summary>
    /// Tests whether the height above the room floor lies within [lo, hi], using the hot spot for
    /// the dead. When lo is -4 or lower and the height is above hi, the band moves up by 10. For
    /// example, [-5, 2] at height 8 becomes [5, 12], so the call returns true.
    /// </summary>
    public virtual bool InRoomV (float lo, float hi) {
        float h = (IsDead()? HotSpot().y : transform.position.y) - Dungeon.instance.FloorY (CurrentRoom());
        if(lo <= -4 && h > hi){ // fixes bug: jumping onto the gantry to escape pursuers, then poof they're gone
            lo += 10;
            hi += 10;
        }
        return h >= lo && h <= hi;
    }
    public virtual void SetRandom (RandomStream r) {
        rnd = r;
        // Outside co-op, invrnd is seeded from the next value of rnd, so its sequence follows from
        // rnd's state. In co-op it is seeded from Unity's global random instead.
        if(Dungeon.gameMode == GameMode.CoOp) invrnd = new RandomStream(UnityEngine.Random.Range(1,999999999)); else invrnd = new RandomStream (rnd.Next());
    }
    /// <summary>
    /// Restores full hp and at least 500 nutrition, and clears the life-threatening conditions and
    /// lycanthropy. Die uses it for life saving and for refused debug deaths.
    /// </summary>
    public virtual void CureAllDeadly () {
        hp = hpMax;
        if(nutrition < 500) nutrition = 500;
        sickness.Set(false);
        paralysis.Set(false);
        sleep.Set(false);
        petrification.Set(false);
        stun.Set(false);
        sleepiness.Set(false);
        lycanthropeType = null;
    }
    /// <summary>
    /// Clears the same conditions as CureAllDeadly plus hallucination and confusion. It leaves hp,
    /// nutrition and lycanthropy untouched.
    /// </summary>
    public virtual void CureAllIntrinsics () {
        sickness.Set(false);
        paralysis.Set(false);
        sleep.Set(false);
        petrification.Set(false);
        stun.Set(false);
        sleepiness.Set(false);
        hallucination.Set(false);
        confusion.Set(false);
    }
    public virtual void Unpolymorph () {
        // Only a player in a borrowed body returns. The original body is moved to the current spot
        // and given the same room and time, then activated before BecomeMonster switches control
        // to it.
        if(!IsPlayer()) return;
        if(this != Player.originalCreature && Player.originalCreature){
            UI.DoQuickMessage("You return to human form.");
            Player.originalCreature.transform.position = transform.position;
            Player.originalCreature.currentRoom = currentRoom;
            Player.originalCreature.time = time;
            Player.originalCreature.SetActive(true);
            BecomeMonster(Player.originalCreature);
        }
    }
    /// <summary>
    /// Logs a comparison of meat yields for meat counts 0 to 3. Pass g = -1 uses the older
    /// Next-based count, and g = 0 to 3 uses the formula in Die with each gastronomy multiplier.
    /// The sum over 100000 trials divided by 1000 is pieces per hundred kills, so a sum of 150000
    /// logs 150%.
    /// </summary>
    public static void TestMeatCounts () { // TestMeatCounts
        RandomStream ra = RandomStream.TimeDependent();
        for(int m = 0; m <= 3; m++){
            for(int g = -1; g <= 3; g++){
                int sum = 0;
                if(g < 0){ // -1 means OLD meat count
                    for(int i = 0; i < 100000; i++){
                        int nm = ra.Next (-1, m+1);
                        if(nm > 0) sum += nm;
                    }
                    Debug.Log(m + " meat, gives " + (sum/1000) + "% meat");
                } else {
                    float edibility = Dungeon.gastronomyMeatMultiplier[g];
                    for(int i = 0; i < 100000; i++){
                        int nm = Mathf.FloorToInt((float)((ra.NextDouble() + ra.NextDouble()*edibility*1.5f)*(m+0.95f)/2.95f));
                        if(nm > 0) sum += nm;
                    }
                    Debug.Log("NEW " + m + " meat, gastronomy=" + edibility + " gives " + (sum/1000) + "% meat");
                }
            }
        }
    }
    /// <summary>
    /// Orders untamed creatures before tame ones, then earlier ragdolledTime first. After sorting,
    /// the front holds the oldest untamed corpses.
    /// </summary>
    public static int ByRagdollImportance (Creature a, Creature b) {
        if(a.tame.On() != b.tame.On()) return a.tame.On()? 1 : -1; // sort tame things (pets) later
        return a.ragdolledTime.CompareTo(b.ragdolledTime);
    }
    /// <summary>
    /// Gathers dead, non-player creatures with a live ragdoll rigidbody whose hot spot is within 8
    /// units of this one (squared distance under 64). If there are more than 4 on mobile or 10
    /// elsewhere, the surplus at the front of the sorted order rots away. For example, 13 nearby on
    /// desktop means the first 3 rot.
    /// </summary>
    public virtual void CleanUpExcessiveNearbyRagdolls () { // Clean up excessive nearby ragdoll corpses
        Vector3 hs = HotSpot();
        Creature[] ragdolls = new Creature[0];
        for(int i = 0; i < creatureIndex.Count(); i++){ // Find the nearby ragdolls
            Creature c = creatureIndex.Find(i) as Creature;
            if(!c.IsDead() || c.ragdollInfo == null || c.ragdollInfo.Length == 0 || c.IsPlayer()) continue;
            if(!c.ragdollInfo[0].rigidbody) continue; // necessary due to lag between when load screen finished loading and when all interrupts clear
            if((c.HotSpot() - hs).sqrMagnitude >= 64) continue;
            // The array grows by a fresh copy for each corpse found.
            ragdolls = (Creature[]) Boo.Lang.Runtime.RuntimeServices.AddArrays (typeof(Creature), ragdolls, new Creature[]{c});
        }
        int maxNearbyRagdollCount = UI.mobile? 4 : 10;
        if(ragdolls.Length > maxNearbyRagdollCount){
            Array.Sort(ragdolls, delegate(Creature a, Creature b){return ByRagdollImportance(a, b);});
            for(int i = 0; i < ragdolls.Length - maxNearbyRagdollCount; i++) ragdolls[i].CorpseRotAway();
        }
    }
    /// <summary>
    /// Coroutine that runs a death. hp is set to 0 first so that IsDead is already true for
    /// everything that follows. The coroutine ends early for a borrowed player form, life saving
    /// and a refused debug death, and finishes with drops or game over.
    /// </summary>
    public virtual IEnumerator Die (string cause, Creature attacker, Vector3 killforce) {
        hp = 0;
        UnstickFromAll ();
        bool giveKillMessage = true;
        bool wasInv = invisibility.On ();
        invisibility.Set(false);
        if(wasInv && !invisibility.On()) giveKillMessage = false; // don't say it died if it was an invisible creature being attacked by an invisible creature
        if(sweep)  sweep.SetActive(false);
        if(this == Player.creature){
            if(this != Player.originalCreature){
                // With polymorph prevention the player dies in the current form. Otherwise only
                // the form dies: Unpolymorph restores the original body and the coroutine stops.
                if(polymorphPrevention.On()){
                    UI.DoQuickMessage("You stay " + LabelA() + "!");
                } else {
                    UI.DoQuickMessage("Your " + (!hallucinatedForm? monsterType.Label1() : hallucinatedForm.name) + " form dies.");
                    Unpolymorph();
                    yield break;
                }
            }
            UI.DoQuickMessage("You die.");
        } else if(attacker){
            string kill = "kill";
            // Constructs, elementals, machines, vortices, gargoyles and the undead are "destroyed"
            // rather than "killed".
            if(monsterType.race == Race.Construct || monsterType.race == Race.Elemental || monsterType.race == Race.Machine || monsterType.race == Race.Vortex || monsterType.race == Race.Gargoyle || monsterType.isUndead) kill = "destroy";
            if(attacker == this){
                if(Player.CanSee(this)){
                    if(giveKillMessage) UI.DoQuickMessage(attacker.I(kill) + " " + Myself());
                }
            } else {
                if(Player.CanSee(this)){
                    if(giveKillMessage) UI.DoQuickMessage(attacker.I(kill) + " " + Me());
                }
            }
        } else { // no attacker == poison, weakness, explosive +con, etc.
            if(Player.CanSee(this)){
                if(giveKillMessage) UI.DoQuickMessage(I() + " is killed.");
            }
        }
        // Life saving is checked after the death message. If the amulet is compounded with another
        // item, that item supplies the label and is the one used up. Curing and returning here
        // skip the cause text, drops, effects and game over.
        if(lifeSaving.On()){
            Item saver = FirstEquippedOrCompounded(Dungeon.ItemTypeOnlyNamed("amulet of life saving"));
            string label = "amulet";
            if(saver.compoundedWith){
                label = saver.compoundedWith.type.Label();
                saver = saver.compoundedWith;
            }
            if(IsPlayer()) {
                UI.DoMessage("But wait!", My() + " " + label + " begins to glow!");
                saver.IdentifyType();
            } else if(Player.CanSee(this)) UI.DoQuickMessage("But wait! " + My() + " " + label + " begins to glow!");
            saver.UseUp();
            CureAllDeadly();
            if(IsPlayer()){
                UI.DoMessage("Saved!", IFeel("much better") + "! The " + label + " crumbles to dust.");
            }
            else if(Player.CanSee(this)) UI.DoQuickMessage(IFeel ("much better") + "! The " + label + " crumbles to dust.");
            yield break;
        }
        // The cause sentence is rewritten in steps. For example, "a hit from a thief" becomes "You
        // were killed by a thief.", and when starving becomes "You were killed while starving, by
        // a thief."
        cause = "You died from " + cause + ".";
        cause = cause.Replace ("You died from a hit from", "You were killed by"); // make this line prettier, removes awkward "a hit from a thief" in favor of "you were killed by a thief"
        cause = cause.Replace ("You died from a bite from", "You were killed by");
        string contributing = string.Empty;
        // Starving takes precedence over paralysis as the contributing state.
        if(hungerStatus >= Hunger.Weak) contributing = "starving";
        else if(paralysis.On ()) contributing = "paralysed";
        if(!string.IsNullOrEmpty(contributing)){
            cause = cause.Replace("died from ", "died while " + contributing + ", from ");
            cause = cause.Replace ("killed by ", "killed while " + contributing + ", by ");
        }
        cause = cause.Replace ("a possessed weapon wielding a ", "a possessed ");
        cause = cause.Replace ("a possessed weapon wielding an ", "a possessed ");
        // Destroys the visual objects of intrinsics that use one, so they don't outlive the
        // creature.
        for(int i = 0; i < intrinsic.Length; i++) if(intrinsic[i].useVisual){GameObject vis = intrinsic[i].visual; if(vis) Destroy (vis);}

        if(this != Player.creature){
            // Death drops are added to the inventory, and unworn items are dropped only if the
            // creature isn't tame. The room is read before RemoveCreatureAt, and meat is generated
            // for it.
            AddInventory(monsterType.deathDrops, false);
            if(!tame.On ()) DropAllUnworn();
            Room room = currentRoom;
            Dungeon.instance.RemoveCreatureAt(transform.position, this);
            if(!string.IsNullOrEmpty(monsterType.meatItemType) && meatCount > 0){
                float gastronomy = Dungeon.gastronomyMeatMultiplier[(int) Player.gastronomy.Value ()];
                // Example: meatCount 1, gastronomy 1 and both randoms 0.5 give
                // (0.5+0.75)*1.95/2.95 ≈ 0.83, which floors to 0 pieces. Randoms of 0.9 give
                // 2.25*1.95/2.95 ≈ 1.49, which floors to 1 piece.
                int givemeat = Mathf.FloorToInt((float)((rnd.NextDouble() + rnd.NextDouble()*gastronomy*1.5f)*(meatCount+0.95f)/2.95f));
                for(int mi = 0; mi < givemeat; mi++){
                    Item meat = Dungeon.ItemTypeNamed(monsterType.meatItemType, rnd).GenerateInactive(room);
                    (meat as Food).SetFromMonster(monsterType);
                    AddToInventory(meat);
                }
            }
            StartCoroutine(DeathEffects(killforce));
            CleanUpExcessiveNearbyRagdolls ();
            if(tame.On()){
                bool cansee = Player.CanSee(this);
                string sadmsg = !cansee? "You have a sad feeling for a moment, then it passes." : "You have a sad feeling as " + LabelThe() + " dies.";
                // The first pet death gets a full message box, and later ones get a quick message.
                // The title is "R.I.P." when the pet can't be seen.
                if(firstDeadPet){
                    firstDeadPet = false;
                    UI.DoMessage(!cansee? "R.I.P." : LabelThe(), sadmsg);
                } else UI.DoQuickMessage(sadmsg);
            }
        } else {
            // In debug mode the player may refuse death. Answer 0 cures and returns before death
            // effects and GameOver run.
            if(Player.InDebugMode()){
                yield return UI.DoModalDialog("Cheat", "Die?", new string[]{"No", "Die"});
                if(UI.messageAnswer == 0){
                    if(Player.CanSee(this)) UI.DoQuickMessage("But wait!");
                    CureAllDeadly();
                    if(Player.CanSee(this)) UI.DoQuickMessage(IFeel ("much better") + "!");
                    yield break;
                }
            }
            StartCoroutine( DeathEffects(killforce) );
            Player.GameOver(cause);
        }
    }
    /// <summary>
    /// Raises hpMax by the part of the heal beyond the maximum, capped at overToMax and floored.
    /// For example, hp 18, hpMax 20, add 5 and overToMax 2 give an overage of 3, so hpMax becomes
    /// 22 and the heal then caps hp at 22.
    /// </summary>
    public virtual void AddHP (float add, int overToMax) {
        float overage = hp + add - hpMax;
        if(overage > 0) hpMax += Mathf.FloorToInt(Mathf.Min(overage, overToMax));
        AddHP(add);
    }
    public virtual void AddHP (float add) {
        float hpBefore = hp;
        // On a dead creature, a heal that would make hp positive only attempts Revive, and only
        // when add exceeds 1. hp itself is not changed here.
        if(hpBefore <= 0 && hp + add > 0){ // bringing a dead creature back to positive hp is a resurrection
            if(add > 1) {
                bool cansee = Player.CanSee(this);
                if(Revive()){
                    if(cansee) UI.DoQuickMessage(LabelThe() + " recovers!");
                }
            }
        } else {
            hp += add;
            // A negative add can kill, and it does so with a generic cause and no attacker.
            if(hp <= 0) StartCoroutine(Die("a strange loss of hitpoints", null, Vector3.zero));
            else if(hp > hpMax) hp = hpMax;
            if(hpBefore != hp) UI.ShowChange(this, "HP", (int) (hp - hpBefore));
        }
    }
    public virtual void LoseHP (float loss, string causeIfDeath) {LoseHP (loss, causeIfDeath, null, Vector3.zero);}
    public virtual void LoseHP (float loss, string causeIfDeath, Creature attacker) {LoseHP (loss, causeIfDeath, attacker, Vector3.zero);}
    public virtual void LoseHP (float loss, string causeIfDeath, Creature attacker, Vector3 killforce) {
        // Losses on a dead creature and non-positive losses are ignored, so a creature can't be
        // killed twice.
        if(hp <= 0 || loss <= 0) return; // ignore redundant hits and negative losses from healing hits
        if(IsPlayer()){ // be courageous
            float courage = Player.courage.Value();
            // Courage acts only when the hit would leave hp below a courage-dependent fraction of
            // hpMax. Part of the loss is removed and priced in mana, and any cost beyond current
            // mana is turned back into damage. For example, proportion 0.5, mana value 2 and loss
            // 10 give a loss of 5 and a cost of 1.25. With 1 mana, the loss becomes 5.5 and mana
            // becomes 0.
            if(courage > 0 && !(hp - loss >= hpMax*Dungeon.courageHitPointProportion[(int) courage])){ // loss brakes 0-shield
                float courageDamageProp = Dungeon.courageDamageProportion[(int) courage]; // loss brakes X-shield
                loss *= 1-courageDamageProp;
                courageDamageProp *= loss / Dungeon.courageManaValue[(int) courage];
                if(courageDamageProp > mana) { // only takes the damage bit you can afford now with your remaining mana, removing mana afterwards
                    loss += (courageDamageProp - mana)*Dungeon.courageManaValue[(int) courage]; // courage can make this zero; that's fine and intended.
                    courageDamageProp = mana;
                }
                if(courageDamageProp > 0) mana -= courageDamageProp; // removes mana after damage
            }
        }
        // Capping at hp makes a lethal hit land exactly on 0, which the hp == 0 check below
        // depends on.
        if(loss > hp) loss = hp;
        // The change display always shows at least -1.
        UI.ShowChange(this, "HP", (int) (loss > 1? -loss : -1));
        hp -= loss;
        // Jiggle grows with the share of hpMax lost. Losing a quarter gives 2.
        hitJiggle = 1f + 4f*loss/((float) hpMax);
        if(IsPlayer()){
            SoundInfo[] ra = (sex != Sex.Female)? Sound.malePlayerHit : Sound.femalePlayerHit;
            // The hurt sound is chosen against hp after the hit. Index 0 is for a loss under a
            // seventh of it, 1 for a loss under a quarter or when still alive with hpMax under 30,
            // and 2 otherwise.
            int n = 2;
            if(loss < hp/7) n = 0;
            else if(loss < hp/4 || (hp > 0 && hpMax < 30)) n = 1;
            ra[n].Play(transform.position);
            Player.Interrupt("the attack");
            if(hp < hpMax*0.25f) UI.GiveTutorialInventory("rest", "Sorry, I should have mentioned that you can rest and recover", UI.input.rest, "Rest");
            else if(hp < hpMax*0.75f){
                UI.GiveTutorial("permadeath", "Be careful. Death in WazHack is permanent.");
                UI.GiveTutorial("permadeath2", "You don't want to end up like me.");
            }
        }
        // On death, killedEffect fires unless cancellation is on, then Die starts. An attacker
        // other than the victim gains the XP value, scaled by nightmare mode when the attacker is
        // the player. Any player kill, even of itself, counts toward the monster type's kills.
        if(hp == 0){
            if(killedEffect && cancellation.Off ()) new EffectInput(attacker, string.Empty, this).ActivateOnce(killedEffect);
            StartCoroutine(Die(causeIfDeath, attacker, killforce));
            if(attacker){
                if(attacker != this){
                    int xp = XPValue();
                    if(attacker && attacker.IsPlayer()){
                        float nightmareMode = Player.nightmareMode.Value();
                        if(nightmareMode != 0) xp = (int) (xp * Dungeon.nightmareModeXP[(int) nightmareMode]);
                    } attacker.GainXP(xp);
                }
                if(attacker.IsPlayer()){monsterType.kills += 1;}
            }
        }
    }
    public virtual int XPValue () { return monsterType.XPValue(xpLevel);}
    /// <summary>
    /// If either side is a vortex, the distance is between transforms, with this one's y shifted by
    /// half the height difference. Dead targets are measured to their hot spot. Otherwise the
    /// distance is the box gap, with z ignored.
    /// </summary>
    public virtual float DistanceTo(Creature other){
        if(monsterType.race == Race.Vortex || other.monsterType.race == Race.Vortex) {
            Vector3 pos = transform.position; 
            pos.y += (monsterType.ySize - other.monsterType.ySize)/2;
            return (pos - other.transform.position).magnitude;
        } else if(other.IsDead()){
            return DistanceTo(other.HotSpot(), other.monsterType);
        } else {
            Vector3 diff = DisplacementTo(other.transform.position, other.monsterType);
            diff.z = 0;
            return diff.magnitude;
        }
    }
    /// <summary>
    /// Comparison for sorting other creatures nearest to this one first.
    /// </summary>
    public virtual int ByDistance(Creature a, Creature b) { return DistanceTo(a).CompareTo(DistanceTo(b)); } // nearest to me first
    /// <summary>
    /// Held items are measured to their holder. Loose items count as points, and the infinite z
    /// size makes the z gap always 0.
    /// </summary>
    public virtual float DistanceTo(Item item) {
        if(item.owner) return DistanceTo(item.owner);
        return DistanceTo(item.transform.position, 0f, 0f, Mathf.Infinity); 
    }
    public virtual float DistanceTo(Vector3 pos){return DistanceTo(pos, 0f, 0f, Mathf.Infinity);}
    public virtual Vector3 DisplacementTo(Vector3 pos, MonsterType otherMT){
        // A vortex measures raw displacement, ignoring both sizes.
        if(monsterType.race == Race.Vortex) return pos - transform.position;
        return DisplacementTo(pos, otherMT.xSize, otherMT.ySize, otherMT.zSize);
    }
    public virtual float DistanceTo(Vector3 pos, MonsterType otherMT){
        return DisplacementTo(pos, otherMT).magnitude;
    }
    /// <summary>
    /// Gives per-axis gaps between boxes, clamped at 0 where they overlap. x and z subtract half
    /// the summed sizes. y subtracts the full height of whichever box is lower, treating positions
    /// as box bottoms. For example, another creature at y 0 with height 2 and this one at y 3 give
    /// a gap of 1.
    /// </summary>
    public virtual Vector3 DisplacementTo(Vector3 pos, float otherXSize, float otherYSize, float otherZSize){
        Vector3 me = IsDead()? this.HotSpot() : this.transform.position; // this is a dead character's to-be position, still over his body
        Vector3 diff = (pos - me);
        diff.x = Mathf.Max(0, Mathf.Abs(diff.x) - (monsterType.xSize + otherXSize)/2);
        if(me.y > pos.y) diff.y = Mathf.Max(0, Mathf.Abs(diff.y) - otherYSize);
        else diff.y = Mathf.Max(0, Mathf.Abs(diff.y) - monsterType.ySize);
        diff.z = Mathf.Max(0, Mathf.Abs(diff.z) - (monsterType.zSize + otherZSize)/2);
        return diff;
    }
    public virtual float DistanceTo(Vector3 pos, float otherXSize, float otherYSize, float otherZSize) {
        return DisplacementTo(pos, otherXSize, otherYSize, otherZSize).magnitude;
    }
    public virtual string RaceLabel () {
        // Non-humans give their lowercased race name, and humans give a word chosen by sex.
        return monsterType.race != Race.Human? monsterType.race.ToString().ToLower() : sex != Sex.Female? "man" : "woman";
    }
    public virtual string RaceHonorLabel () {
        return monsterType.race != Race.Human? monsterType.race.ToString().ToLower() : sex != Sex.Female? "sir" : "your ladyship";
    }
    /// <summary>
    /// Builds an indefinite description of this creature, as seen by the player, for use as an
    /// attacker. It adds "invisible" when the player can't see invisible, "dying" when dead, a
    /// character name when set, a hallucinated shape, and the equipped weapon fully identified.
    /// </summary>
    public virtual string LabelKiller () {
        string weaponString = string.Empty;
        Item weapon = FirstEquipped(ItemCategory.Weapon);
        if(weapon) weaponString += " wielding " + weapon.LabelAFullyIdentifiedNoBuc();
        string inv = string.Empty;
        string an = string.Empty;
        if(invisibility.On() && Player.creature.seeInvisible.Off()){
            inv = "invisible ";
            an = "an ";
        }
        if(!hallucinatedForm){ // not hallucinating player
            if(string.IsNullOrEmpty(characterName)){
                if(!IsDead()) return (string.IsNullOrEmpty(inv)? monsterType.LabelA() : an + inv + monsterType.Label1()) + weaponString;
                else          return "a dying " + inv + monsterType.Label1() + weaponString;
            } else {
                if(!IsDead()) return characterName + " the " + inv + monsterType.Label1() + weaponString;
                else          return characterName + " the dying " + inv + monsterType.Label1() + weaponString;
            }
        } else {
            // The article comes from the first letter of the hallucinated name, matched against
            // lowercase vowels only.
            string an2 = "aeiou".IndexOf(hallucinatedForm.name[0]) < 0? "a " : "an ";
            if(!IsDead()) return an2 + hallucinatedForm.name + "-shaped " + inv + monsterType.Label1() + weaponString;
            else if(string.IsNullOrEmpty(characterName)) return "a dying " + hallucinatedForm.name + "-shaped " + inv + monsterType.Label1() + weaponString;
            else return "the " + hallucinatedForm.name + "-shaped " + inv + characterName + weaponString;
        }
    }
    /// <summary>
    /// Picks the name the player sees, in priority order: "something" when invisible and unseen,
    /// then the hallucinated form, then the character name, then the monster type label. That label
    /// may be replaced by the name of the randomized material.
    /// </summary>
    public virtual string LabelX () {
        string invstring;
        if(invisibility.On() && Player.creature.seeInvisible.Off()){
            invstring = "something";
        } else if(hallucinatedForm){
            if(IsDead()){
                if(string.IsNullOrEmpty(characterName)) invstring = "motionless " + hallucinatedForm.name;
                else invstring = characterName + " the motionless " + hallucinatedForm.name;
            } else if(tame.On()) {
                invstring = (monsterType.race != Race.Human? "pet " : "friendly ") + hallucinatedForm.name;
            } else invstring = hallucinatedForm.name;
        } else if(!string.IsNullOrEmpty(characterName)) {
            invstring = !IsDead()? characterName : (monsterType.race != Race.Human? "the body of " + characterName : "the remains of " + characterName);
        } else { // not a characterName
            string label1 = monsterType.Label1();
            if(randomizedRenderer) label1 = randomizedMaterials[randomMaterialIndex].newMonsterName;
            // While living, a peaceful creature with a hideAs form shows that form. Otherwise it
            // gets "pet" when tame, and "the" when its type's maxGenerated is 1. Dead creatures
            // are labelled "dead" or "dead pet".
            invstring = !IsDead()? (!string.IsNullOrEmpty(monsterType.ai.hideAs) && peace.On()? monsterType.ai.hideAs : (!tame.On()? (monsterType.maxGenerated != 1? label1 : "the " + label1) : "pet " + label1)) : (!tame.On()? "dead " + label1 : "dead pet " + label1);
        }
        return invstring;
    }
}
