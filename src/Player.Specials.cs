/*
 * Routes the player's static visibility checks through the current player creature, gathers
 * per-frame threat, and runs coroutine-driven interactions such as staff imbuing, gem smashing and
 * binding, level-up notices, mushroom brewing, wall prompts and NPC guard and king behaviours. The
 * static Do* entry points forward to `instance`, which either starts a coroutine or returns one
 * for the caller to run. Each coroutine yields on a UI dialog or list and then reads
 * UI.messageAnswer, so the answer must be read right after that yield. AddThreat and
 * AddToThreatBounds add to shared static threat fields during a frame, and LateUpdate consumes
 * those fields and then resets them. The nested generator classes are explicit state machines: the
 * first argument to Yield names the `_state` case that resumes on the next MoveNext, and state 1
 * ends the sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

public partial class Player : MonoBehaviour
{
  /// <summary>
  /// An item that has an owner is visible exactly when its owner is, so this recurses into the
  /// CanSee overload for the owner's type. A loose item must be on screen and pass the creature's
  /// own check. The result is false whenever there is no player instance or creature.
  /// </summary>
  public static bool CanSee(Item it)
  {
    if ( ! instance || ! creature )
      return false;
    return  ( ! it.owner ? (it.OnScreen() ? creature.CanSee(it) : false) : CanSee(it.owner) ) ;
  }
  
  /// <summary>
  /// The player's own creature always counts as located. Any other creature must be on screen and
  /// pass the creature's CanSeeLocation check.
  /// </summary>
  public static bool CanSeeLocation(Creature c)
  {
    if ( ! instance || ! creature )
      return false;
    return  ( c != creature ? (c.OnScreen() ? creature.CanSeeLocation(c) : false) : true ) ;
  }
  
  /// <summary>
  /// The player's own creature always counts as visible. Any other creature must be on screen
  /// before the creature's CanSee is consulted.
  /// </summary>
  public static bool CanSee(Creature c)
  {
    if ( ! instance || ! creature )
      return false;
    return  ( c != creature ? (c.OnScreen() ? creature.CanSee(c) : false) : true ) ;
  }
  
  /// <summary>
  /// Door and room checks skip the on-screen test and defer straight to the creature. Like the
  /// other checks, they return false when there is no instance or creature.
  /// </summary>
  public static bool CanSee(Door d)
  {
    return  ( ! instance || ! creature ? false : creature.CanSee(d) ) ;
  }
  
  public static bool CanSee(Room r)
  {
    return  ( ! instance || ! creature ? false : creature.CanSee(r) ) ;
  }
  
  public static bool CanHear(Door d)
  {
    return  ( ! instance || ! creature ? false : creature.CanHear(d) ) ;
  }
  
  /// <summary>
  /// Only monsters with at least one attack add threat. Each adds its difficulty minus 1.2 × the
  /// player's level, floored at 0.1. Example: difficulty 10 at level 5 gives 10 − 6 = 4; at level
  /// 10 it gives −2, which is raised to 0.1. The player creature must exist, because its xpLevel is
  /// read without a check.
  /// </summary>
  public static void AddThreat(Creature c)
  {
    MonsterType mt = c.monsterType;
    if ( mt.attacks.Length > 0 )
    {
      float t = c.monsterType.difficulty - creature.xpLevel * 1.2f;
      threat += ((t >= 0.1f)? (t) : (0.1f));
    }
  }
  
  /// <summary>
  /// Grows the threat box to include p. Each odd ternary is a plain comparison; for example, the
  /// first one assigns threatXmin only when p.x &lt; threatXmin. Because LateUpdate resets the
  /// bounds to ±infinity, the first point of a frame sets both the min and the max.
  /// </summary>
  public static void AddToThreatBounds(Vector2 p)
  {
    if ( (p.x >= threatXmin ? 0 : 1) != 0 )
    {
      threatXmin = p.x;
    }
    if ( (p.x <= threatXmax ? 0 : 1) != 0 )
    {
      threatXmax = p.x;
    }
    if ( (p.y >= threatYmin ? 0 : 1) != 0 )
    {
      threatYmin = p.y;
    }
    if ( (p.y <= threatYmax ? 0 : 1) != 0 )
    {
      threatYmax = p.y;
    }
  }
  
  public virtual void LateUpdate()
  {
    if ( creature )
    {
      // This is game time, not frame time, elapsed since the previous LateUpdate. Example:
      // creature.time 105.5 after 104 gives 1.5.
      Item.sharedTimeDelta = (float) (creature.time - (double) lastLateUpdateTime);
      lastLateUpdateTime = (float) creature.time;
      // If min is still greater than max, no point was added this frame (the bounds are still
      // ±infinity), so the rect is cleared.
      if ( (threatXmin <= threatXmax ? 0 : 1) != 0 )
      {
        threatRect = new Rect(0f, 0f, 0f, 0f);
      }
      else
      {
        // The vertical range is only ever widened, to at least 7 units above and below the
        // creature. Example: creature at y = 20 with bounds 18..22 becomes 13..27.
        if ( (threatYmin >= creature.transform.position.y - 7 ? 0 : 1) != 0 )
        {
          threatYmin = creature.transform.position.y - 7;
        }
        if ( (threatYmax <= creature.transform.position.y + 7 ? 0 : 1) != 0 )
        {
          threatYmax = creature.transform.position.y + 7;
        }
        creature.UpdateThreatRect();
        threatRect = Rect.MinMaxRect(threatXmin, threatYmin, threatXmax, threatYmax);
      }
      // Music is updated only when threat changes. Interrupt fires only when threat rises from
      // exactly zero; a drop back to zero just updates the music.
      if ( threat != oldThreat )
      {
        if ( oldThreat == 0 )
        {
          Interrupt() ;
        }
        oldThreat = threat;
        UpdateMusic();
      }
      // Threat is reset every frame, so a threat source keeps counting only while something calls
      // AddThreat and AddToThreatBounds on each frame.
      threat = 0;
      threatXmin = float.PositiveInfinity;
      threatXmax = float.NegativeInfinity;
      threatYmin = float.PositiveInfinity;
      threatYmax = float.NegativeInfinity;
    }
  }
  
  /// <summary>
  /// These static wrappers let code without a Player reference start the coroutine on the
  /// singleton, so `instance` must be set.
  /// </summary>
  public static void DoImbueSpell(Staff staff)
  {
    instance.StartImbueSpell(staff);
  }
  
  public virtual void StartImbueSpell(Staff staff)
  {
    StartCoroutine_Auto(ImbueSpell(staff));
  }
  
  public virtual  IEnumerator ImbueSpell(Staff staff)
  {
    // ChooseSpell reports its choice through UI.messageAnswer. A negative value means the player
    // cancelled, and any other value indexes creature.spells.
    yield return StartCoroutine_Auto(ChooseSpell("Store spell in " + staff.LabelYour(), -1, false, false));
    if ( UI.messageAnswer < 0 )
      yield break ;
    LearnedSpell learned = creature.spells[UI.messageAnswer];
    staff.imbuedSpell = learned.type;
    ExerciseSkill(learned.type);
    // The spell's mana cost is paid now, at imbuing time, and the skill for that spell type is
    // exercised as if it were cast.
    creature.mana = creature.mana - learned.type.ManaRequired();
    UI.DoQuickMessage(staff.imbuedSpell.Label() + " can now be cast from " + staff.LabelYour());
  }
  
  /// <summary>
  /// Non-gems never qualify. A gem qualifies if its type is still unidentified, or, once
  /// identified, if maxRecharges is above 0.
  /// </summary>
  public virtual bool IsBindableGem(Item it)
  {
    bool isBindableGem = it.type.category == ItemCategory.Gem ;
    if ( isBindableGem )
    {
      isBindableGem = ! it.type.identified ;
      if ( ! isBindableGem )
      {
        isBindableGem = it.type.maxRecharges > 0 ;
      }
    }
    return isBindableGem;
  }
  
  public static void DoSmashGem(Staff staff)
  {
    instance.StartSmashGem(staff);
  }
  
  public virtual void StartSmashGem(Staff staff)
  {
    StartCoroutine_Auto(SmashGem(staff));
  }
  
  public virtual  IEnumerator SmashGem(Staff staff)
  {
    // Only answer 1 ("Smash") acts. It resets the charge particle colour, uses up the compounded
    // gem and starts BindGem so a new gem can be chosen. Any other answer leaves the staff as it
    // is.
    yield return UI.DoModalDialog("Smash", "Do you want smash " + staff.compoundedItem.LabelThe() + "?", new string[] { "No", "Smash" });
    if ( UI.messageAnswer == 1 )
    {
      staff.chargeParticles.startColor = Staff.neutralColor;
      staff.compoundedItem.UseUp();
      StartCoroutine_Auto(BindGem(staff));
    }
  }
  
  public static void DoBindGem(Staff staff)
  {
    instance.StartBindGem(staff);
  }
  
  public virtual void StartBindGem(Staff staff)
  {
    StartCoroutine_Auto(BindGem(staff));
  }
  
  /// <summary>
  /// The work lives in BindGemGenerator; this method only hands out its enumerator, and
  /// StartBindGem runs it.
  /// </summary>
  public virtual  IEnumerator BindGem(Staff staff)
  {
    return new BindGemGenerator(staff, this).GetEnumerator();
  }
  
  public static void DoLevelUp(string msg)
  {
    instance.StartLevelUp(msg);
  }
  
  public virtual void StartLevelUp(string msg)
  {
    StartCoroutine_Auto(LevelUp(msg));
  }
  
  public virtual  IEnumerator LevelUp(string msg)
  {
    Sound.Find("LevelUp").PlayUI();
    // Answer 1 opens the talents panel. Any other answer instead gives the tutorial hint that
    // points at the portrait.
    yield return UI.DoModalDialog("Level " + creature.xpLevel, msg, new string[] { "OK", "Level up..." });
    if ( UI.messageAnswer == 1 )
    {
      UI.ShowCharacterSheet(UpgradePanel.Talents);
    }
    else
    {
      UI.GiveTutorialInput("skilltalentup", "Upgrade skills and talents" , UI.input.character, "your portrait" );
    }
  }
  
  public virtual void DoSkillUp(string msg)
  {
    StartCoroutine_Auto(SkillUp(msg));
  }
  
  public virtual  IEnumerator SkillUp(string msg)
  {
    Sound.Find("LevelUp").PlayUI(-0.25f);
    // Unlike LevelUp, the tutorial hint here is given before the dialog, whatever the player
    // answers.
    UI.GiveTutorialInput("skillup", "Upgrade your skills", UI.input.character, "your portrait" );
    yield return UI.DoModalDialog("Skills", msg, new string[] { "OK", "Skills..." });
    if ( UI.messageAnswer == 1 )
    {
      UI.ShowCharacterSheet(UpgradePanel.Skills);
    }
  }
  
  public virtual void WanderAroundPeacefully(CreatureAndTime ct)
  {
    Creature c = ct.creature;
    float deltaT = ct.deltaT;
    // A new random nearby destination is picked only while the creature has no target creature or
    // item, and only when the PerSecond(0.3f, deltaT) roll succeeds.
    if ( ! c.targetCreature && ! c.targetItem && c.rnd.PerSecond(0.3f, deltaT) )
    {
      c.targetLocation = c.RandomNearby();
    }
  }
  
  /// <summary>
  /// Guard behaviour that runs only for an alert, awake, living guard that can see the player,
  /// using horizontal distance alone. The "warn" tag tracks escalation. Example trace: at xdist 3.5
  /// the first warning sets warn to 1; at 2.4 the second warning sets it to 2; at 0.9 the guard
  /// turns hostile. Moving 4 or more units away resets warn to 0.
  /// </summary>
  public virtual void DemandRetreat(CreatureAndTime ct)
  {
    Creature c = ct.creature;
    float deltaT = ct.deltaT;

    if ( c.alert.On() && c.sleep.Off() && c.IsAlive() && c.CanSee(creature) )
    {
      float xdist = Mathf.Abs(c.transform.position.x - creature.transform.position.x);
      if ( xdist < 4 )
      {
        int warnLevel = c.TagInt("warn", 0);
        if ( Dungeon.instance.fortLudios.ruledByPlayer )
        {
          // The comparison means xdist < 2. The guard greets the player once, and setting warn to
          // 10 suppresses repeat greetings until the player leaves the 4-unit range.
          if ( (xdist < 2 ? 0 : 1) == 0 && warnLevel < 10 )
          {
            UI.DoQuickMessage("\"Hail, " + (creature.sex == Sex.Female ? " Empress " : " Emperor ") + creature.characterName + "!\"");
            c.SetTagInt("warn", 10);
          }
        }
        else
        {
          // The form of address keeps its leading space. It is " weakling" below level 10, "
          // madam" or " sir" above 13, and empty for levels 10 to 13.
          string dflag = string.Empty;
          if ( creature.xpLevel < 10 )
          {
            dflag = dflag + " weakling";
          }
          if ( creature.xpLevel > 13 )
          {
            dflag = dflag + (creature.sex == Sex.Female ? " madam" : " sir");
          }
          if ( warnLevel == 0 )
          {
            UI.DoQuickMessage("\"Back off" + dflag + ". None shall enter Fort Ludios during the emergency.\" says " + c.LabelThe());
            c.SetTagInt("warn", warnLevel + 1);
          }
          else
          {
            // The second warning needs xdist < 2.5. Otherwise, at warn 1 or higher, the guard
            // turns hostile and alerts friends within 5 once xdist < 1.
            if ( warnLevel == 1 && (xdist < 2.5f ? 0 : 1) == 0 )
            {
              UI.DoMessage(c.LabelThe(), "\"I said, back off" + dflag + "! Fort Ludios is under emergency quarantine.\"");
              c.SetTagInt("warn", warnLevel + 1);
            }
            else
            {
              if ( (xdist < 1 ? 0 : 1) == 0 )
              {
                UI.DoQuickMessage("\"I warned you" + (string.IsNullOrEmpty(dflag) ? string.Empty : "," + dflag) + "!\"");
                c.peace.Set(false);
                c.AlertFriends(5f);
              }
            }
          }
        }
      }
      else
      {
        c.SetTagInt("warn", 0);
      }
    }
  }
  
  /// <summary>
  /// The "quest" tag holds the state: "" means not yet offered, "y" means active and "n" means
  /// finished. The king acts only when the player is within 1 unit horizontally. The key type is
  /// looked up once and cached in a static field.
  /// </summary>
  public virtual  IEnumerator DoGnomeKing(Creature c)
  {
    if ( wineCellarKey == null )
    {
      Player.wineCellarKey = Dungeon.ItemTypeOnlyNamed("wine cellar key");
    }
    if ( c.alert.On() && c.sleep.Off() && c.IsAlive() && c.CanSee(creature) )
    {
      float dist = Mathf.Abs(c.transform.position.x - creature.transform.position.x);
      if ( dist > 1 )
      {
        yield break ;
      }
      string quest_state = c.Tag("quest");
      if ( quest_state == "n" )
      {
        yield break ;
      }
      bool attackIt = false;
      string kingMsg = null;
      // The gnome kill count picks the branch: 0 kills or the "forgive" tag leads to friendship;
      // 1–9 to forgiveness for clearing the cellar; 10–29 to paying 1000 gold; 30 or more to
      // banishment.
      int bandits_killed = Dungeon.RaceKills(Race.Gnome);
      if ( quest_state == "" )
      {
        Item key = c.inventory.FindFirst(Player.wineCellarKey);
        if ( bandits_killed <= 0 || c.TagBoolean("forgive") )
        {
          // In this branch, rule passes to the player before the dialog, whatever the answer.
          // "Yes" only hands over the key and starts the quest if the king still holds the key.
          Dungeon.instance.gnomishMines.ruledByPlayer = true;
          kingMsg = "you are a friend to my people. ";
          if ( key )
          {
            kingMsg = kingMsg + "I beg you, take this key to my wine cellar and slay the mighty beasts that have come to dwell there.";
          }
          yield return UI.DoModalDialog(c.LabelThe(), kingMsg, new string[] { "No", "Yes" });
          if ( UI.messageAnswer == 1 && key )
          {
            c.SetTag("quest", "y");
            UI.DoQuickMessage("You receive " + key.LabelA());
            creature.AddToInventory(key);
          }
        }
        else
        {
          if ( bandits_killed < 10 )
          {
            kingMsg = "you have attacked my people, but we are desperate. ";
            if ( key )
            {
              kingMsg = kingMsg + "Take this key to my wine cellar. ";
            }
            kingMsg = kingMsg + ("Clear out the rats hiding " + (key ? "there" : "in the old wine cellar") + " and we shall forgive you.");
            yield return UI.DoModalDialog(c.LabelThe(), kingMsg, new string[] { "No", "Yes" });
            if ( UI.messageAnswer == 1 && key )
            {
              c.SetTag("quest", "y");
              creature.AddToInventory(key);
              UI.DoQuickMessage("You receive " + key.LabelA());
              Dungeon.instance.gnomishMines.ruledByPlayer = true;
            }
          }
          else
          {
            if ( bandits_killed < 30 )
            {
              // When the player has 1000 coins or more, "Yes" moves the coins to the king and adds
              // the "forgive" tag, provided the king still carries the key. On the next visit,
              // with the quest still "", that tag leads into the friendly branch.
              kingMsg = "you have murdered my people, for 1000 gold, we will forgive you.";
              if ( creature.inventory.TotalCoins() < 1000 )
              {
                yield return UI.DoModalDialog(c.LabelThe(), kingMsg, new string[] { "I don't have it!" });
              }
              else
              {
                yield return UI.DoModalDialog(c.LabelThe(), kingMsg, new string[] { "No", "Yes" });
                if ( UI.messageAnswer == 1 && key )
                {
                  creature.inventory.RemoveCoins(1000);
                  c.inventory.AddCoins(1000);
                  c.AddTag("forgive");
                  Dungeon.instance.gnomishMines.ruledByPlayer = true;
                }
              }
            }
            else
            {
              kingMsg = "you have viciously slain my people. For this, I banish you to the old wine cellar which is now home to mighty beasts.";
              // The quest is set to "y" before the dialog. Answer 1 ("Submit") teleports the
              // player into the cellar, and the other answer makes the king hostile.
              c.SetTag("quest", "y");
              yield return UI.DoModalDialog(c.LabelThe(), kingMsg, new string[] { "Fight the King", "Submit to punishment" });
              if ( UI.messageAnswer == 1 )
              {
                creature.TeleportForcedTo(Dungeon.instance.gnomishMines.wineCellar);
              }
              else
              {
                attackIt = true;
              }
            }
          }
        }
      }
      else
      {
        if ( quest_state == "y" )
        {
          bool beastsKilled = Dungeon.instance.gnomishMines.AllBeastsKilled();
          kingMsg = string.Empty;
          int payment  = 0;
          if ( bandits_killed < 30 )
          {
            // With beasts still alive, "Yes" is a lie. CHA above 19 gets it accepted for 500 gold;
            // otherwise the king turns hostile and the mines stop being ruled by the player.
            // Either way the quest closes. Answering "No" leaves the quest at "y", so the question
            // comes back later.
            yield return UI.DoModalDialog(c.LabelThe(), "Have you slain the beasts yet?", new string[] { "No", beastsKilled ? "Yes" : "Yes (lie)" });
            if ( ! beastsKilled )
            {
              if ( UI.messageAnswer == 1 )
              {
                if ( creature.CHA.Value() > 19 )
                {
                  kingMsg = "Excellent!";
                  payment = 500;
                }
                else
                {
                  UI.DoMessage(c.LabelThe(), "Liar! You think I do not know the goings on in my own Kingdom? Guards!");
                  Dungeon.instance.gnomishMines.ruledByPlayer = false;
                  attackIt = true;
                }
                c.SetTag("quest", "n");
              }
            }
            else
            {
              // With the beasts dead, the base reward is 1000 gold if no gnome was killed and 500
              // otherwise. A modest "No" rolls CHA against 20 + rnd.Next(3) for +500 or −250.
              // Example: base 500 with a failed roll gives 250.
              payment = bandits_killed != 0 ? 500 : 1000;
              if ( UI.messageAnswer == 1 )
              {
                kingMsg = "Excellent!";
              }
              else
              {
                kingMsg = "You are too modest! My scouts report the cellar is cleared!";
                if ( creature.CHA.Value() > 20 + creature.rnd.Next(3) )
                {
                  payment += 500;
                }
                else
                {
                  payment -= 250;
                }
              }
              c.SetTag("quest", "n");
            }
          }
          else
          {
            // With 30 or more kills there is no dialog. Live beasts only draw a shout, while dead
            // beasts restore rule and close the quest.
            if ( ! beastsKilled )
            {
              UI.DoMessage(c.LabelThe(), "You! Guards!");
            }
            else
            {
              UI.DoMessage(c.LabelThe(), "So, the beasts are dead. Now begone before I tire of you.");
              Dungeon.instance.gnomishMines.ruledByPlayer = true;
              c.SetTag("quest", "n");
            }
          }
          // Any nonzero payment moves coins from the king to the player, quoting kingMsg.
          if ( payment != 0 )
          {
            c.inventory.RemoveCoins(payment);
            creature.inventory.AddCoins(payment);
            UI.DoMessage(c.LabelThe(), "\"" + kingMsg + "\"\n\nHe gives you " + payment + " gold coins.");
          }
        }
        else
        {
          // Once the quest is closed, a player with 30 or more kills is attacked on sight.
          if ( bandits_killed >= 30 )
          {
            attackIt = true;
          }
        }
      }
      if ( attackIt )
      {
        // Hostility alerts friends within 10 units and switches the king's peace flag off.
        c.AlertFriends(10f);
        c.peace.Set(false);
        c.peace.AddTime(3f);
      }
    }
    else
    {
      // Reached when the alert/awake/sight check fails. The message appears only for a living king
      // that cannot see the player.
      if ( c.IsAlive() && !c.CanSee(creature) )
      {
        UI.DoMessage("Where are you?", c.LabelThe() + " doesn't seem to notice you.");
      }
    }
  }
  
  public virtual bool IsBoots(Item it)
  {
    return  it.type.category == ItemCategory.Boots ;
  }
  
  public virtual bool IsBootType(ItemType it)
  {
    return  it.category == ItemCategory.Boots ;
  }
  
  /// <summary>
  /// Every item type that passes the filter is listed, except names starting with '-'. The arrays
  /// grow by one element per match through AddArrays.
  /// </summary>
  public virtual  IEnumerator SelectItemType(string title, string message, Predicate<ItemType> filter)
  {
    int[] types  = new int[0];
    string[] texts  = new string[0];
    Texture[] icons  = new Texture[0];
    int i  = 0;
    while ( i < Dungeon.instance.itemTypes.Length )
    {
      ItemType it = Dungeon.instance.itemTypes[i];
      if ( it.identifiedName[0] == "-"[0] || filter(it) == false )
      {
        i++;
        continue ;
      }
      types = (int[])RuntimeServices.AddArrays(typeof(int), types, new int[] { i });
      texts = (string[])RuntimeServices.AddArrays(typeof(string), texts, new string[] { it.Label() });
      icons = (Texture[])RuntimeServices.AddArrays(typeof(Texture), icons, new Texture[] { it.Icon() });
      i++;
    }
    yield return UI.DoList(texts, icons, title, message);
    if ( UI.messageAnswer >= 0 )
    {
      // The list row is translated back into an index into Dungeon.instance.itemTypes; a negative
      // value stays as a cancel. Example: with types 2 and 4 filtered out, rows map to [0, 1, 3,
      // 5], so row 2 yields 3.
      UI.messageAnswer = types[UI.messageAnswer];
    }
  }
  
  public virtual  IEnumerator DoLeprechaunKing(CreatureAndTime ct)
  {
    // The work lives in HelpLostLeprechaun; this method only returns its enumerator.
    return HelpLostLeprechaun(ct, this).GetEnumerator();
  }
  
  public static bool DoAttackDecoration(Decoration d)
  {
    return  instance.AttackDecoration(d) ;
  }
  
  /// <summary>
  /// The decoration falls over as a rigidbody only if an attack with reach 1 lands. The return
  /// value reports whether it did.
  /// </summary>
  public virtual bool AttackDecoration(Decoration d)
  {
    bool br  = false;
    if ( (creature.DoAttackThatCanReach(d.transform.position, 1f)?true:false) )
    {
      Player.didInteract = true;
      d.BecomeRigidbody();
      br = true;
    }
    else
    {
      br = false;
    }
    return br;
  }
  
  public static void DoMakePotionsFromMushrooms()
  {
    instance.StartMakePotionsFromMushrooms();
  }
  
  public virtual void StartMakePotionsFromMushrooms()
  {
    StartCoroutine_Auto(MakePotionsFromMushrooms());
  }
  
  public virtual  IEnumerator MakePotionsFromMushrooms()
  {
    // Waits one frame before building the recipe list.
    yield return null;
    PotionRecipe[] recipes  = new PotionRecipe[0];
    ItemType redMushroom = Dungeon.ItemTypeNamed("red mushroom", ItemCategory.Food);
    ItemType blueMushroom = Dungeon.ItemTypeNamed("blue mushroom", ItemCategory.Food);
    int red = creature.inventory.Count(redMushroom);
    int blue = creature.inventory.Count(blueMushroom);
    string[] cannotMake  = new string[0];
    PotionRecipe r = null;
    // Recipe tiers 1 up to the mycology value are scanned, and tier 0 is skipped. Recipes the
    // player can afford go to the list; the names of the others go to cannotMake. At mycology 0
    // nothing is listed and only the "any potions" message shows.
    for ( int i = 1 ; i <= Player.mycology.Value() ; i++ )
    {
      foreach ( object entry in Dungeon.mycologyPotionRecipes[i] )
      {
        r = (PotionRecipe)entry;
        if ( r.red <= red && r.blue <= blue )
        {
          recipes = (PotionRecipe[])RuntimeServices.AddArrays(typeof(PotionRecipe), recipes, new PotionRecipe[] { r });
        }
        else
        {
          cannotMake = (string[])RuntimeServices.AddArrays(typeof(string), cannotMake, new string[] { r.item });
        }
      }
    }
    string title = "Brew Potions";
    int count  = recipes.Length;
    string msg = "You don't have enough mushrooms to make ";
    if ( count == 0 )
    {
      msg = msg + "any potions.";
      UI.DoMessage(title, msg);
    }
    else
    {
      string[] texts  = new string[count];
      Texture[] icons  = new Texture[count];
      ItemType[] itemTypes  = new ItemType[count];
      for ( int i = 0 ; i < count ; i++ )
      {
        r = recipes[i];
        ItemType it  = Dungeon.ItemTypeNamed(r.item, ItemCategory.Potion);
        itemTypes[i] = it;
        // Each row shows the potion label over its ingredients. The red part is left out when
        // zero, and " and " appears only when both counts are nonzero.
        texts[i] = it.Label() + "\n" + (r.red == 0 ? string.Empty : Util.PluralNumber(r.red, "red mushroom")) + (r.blue == 0 ? string.Empty : (r.red == 0 ? string.Empty : " and ") + Util.PluralNumber(r.blue, "blue mushroom"));
        icons[i] = it.Icon();
      }
      // Joins the missing potion names. Example: [A, B, C] gives "A, B, or C potions." and [A]
      // gives "A potions.".
      if ( cannotMake.Length > 0 )
      {
        for ( int i = 0 ; i < cannotMake.Length ; i++ )
        {
          if ( i > 0 )
          {
            msg = msg + ", ";
          }
          if ( i > 0 && i == cannotMake.Length - 1 )
          {
            msg = msg + "or ";
          }
          msg = msg + cannotMake[i];
        }
        msg = msg + " potions.";
      }
      else
      {
        // When nothing is out of reach, the message is empty for a single recipe and otherwise
        // says all recipes can be made.
        msg = count != 1 ? "You can make all of your mushroom recipes." : string.Empty;
      }
      yield return UI.DoList(texts, icons, title, msg, new string[] { "Cancel" });
      if ( UI.messageAnswer >= 0 )
      {
        // recipes and itemTypes were filled in the same order, so the chosen row indexes both
        // arrays.
        ItemType it  = itemTypes[UI.messageAnswer];
        r = recipes[UI.messageAnswer];
        // Exactly the recipe's counts of each mushroom are taken out and used up. The potion is
        // generated in the current room, and brewing costs 1 unit of time.
        Item[] used  = (Item[])RuntimeServices.AddArrays(typeof(Item), creature.inventory.Remove(redMushroom, r.red), creature.inventory.Remove(blueMushroom, r.blue));
        for ( int j = 0 ; j < used.Length ; j++ )
        {
          used[j].UseUp();
        }
        creature.AddToInventory(it.GenerateInactive(creature.CurrentRoom()));
        UI.DoQuickMessage("You make " + it.LabelA());
        creature.UseTime(1f);
      }
    }
  }
  
  /// <summary>
  /// Unlike the earlier Do* wrappers, this returns the enumerator without starting it, so the
  /// caller must run it.
  /// </summary>
  public static IEnumerator DoSpawningWall(SpawningWall sw)
  {
    return instance.InteractSpawningWall(sw) ;
  }
  
  public virtual  IEnumerator InteractSpawningWall(SpawningWall sw)
  {
    // With no question, the wall does nothing beyond yielding once. Otherwise it acts only on
    // answer 1.
    if ( string.IsNullOrEmpty(sw.interactQuestion) == true )
    {
      yield return null;
    }
    else
    {
      yield return UI.DoModalDialog(sw.label, sw.interactQuestion, new string[] { "No", sw.interactAnswer });
      if ( UI.messageAnswer == 1 )
      {
        Player.didInteract = true;
        sw.DoInteractResult();
      }
    }
  }
  
  public static IEnumerator DoInteractiveSpecialWalls(InteractiveSpecialWalls sw)
  {
    return instance.InteractInteractiveSpecialWalls(sw) ;
  }
  
  public virtual  IEnumerator InteractInteractiveSpecialWalls(InteractiveSpecialWalls sw)
  {
    string question  = sw.InteractQuestion();
    // An empty question means the wall acts at once, with no confirmation.
    if ( string.IsNullOrEmpty(question) == false )
    {
      yield return UI.DoModalDialog(sw.InteractLabel(), question, new string[] { "No", sw.interactAnswer });
      if ( UI.messageAnswer == 1 )
      {
        Player.didInteract = true;
        sw.DoInteractResult();
      }
    }
    else
    {
      Player.didInteract = true;
      sw.DoInteractResult();
    }
  }
  
  /// <summary>
  /// Sets up a new game. The role is chosen first; then, if a creature exists, it records
  /// originalCreature, initialises skills, identifies starting items and raises the level, shows
  /// the intro, and finally gives the movement tutorial on non-mobile platforms.
  /// </summary>
  [System.Serializable]
  internal sealed class CharacterSetupGenerator  : GenericGenerator<YieldInstruction> {
    
    internal Player self;
    
    public CharacterSetupGenerator(Player self_) {
      this.self = self_;
    }
      
    public override IEnumerator<YieldInstruction> GetEnumerator()
    {
      return new Player.CharacterSetupGenerator.CharacterSetupEnumerator(self);
    }
    
    [System.Serializable]
    internal sealed class CharacterSetupEnumerator : GenericGeneratorEnumerator<YieldInstruction>, System.Collections.IEnumerator {
      
      /// <summary>
      /// These fields keep the item loop's state on the enumerator object between MoveNext calls.
      /// </summary>
      internal Inventory inventory;
      
      internal Item item;
      
      internal int index;
      
      internal Item[] items;
      
      internal int count;
      
      internal Player self;
      
      public CharacterSetupEnumerator(Player self_) {
        this.self = self_;
      }
        
      public override bool MoveNext()
      {
        switch ( _state )
        {
        case 1:
          return false;
        case 2:
          if ( ! Player.creature )
            return false;
          Player.originalCreature = Player.creature;
          Player.InitSkillsAndTalents();
          inventory = Player.creature.inventory;
          index = 0;
          items = inventory.items;
          count = items.Length;
          while ( index < count )
          {
            item = items[index];
            item.IdentifyFullySilently();
            // Items whose buc is Uncursed have bucKnown cleared, even though the item was just
            // fully identified.
            if ( item.buc == BUC.Uncursed )
            {
              item.bucKnown = false;
            }
            index++;
          }
          // Levels are gained one at a time from level 1 up to StartRoom.playerLevel, with UI
          // silence pushed for the duration of the loop.
          Player.creature.SetXPLevel(1);
          UI.PushSilence();
          while ( Player.creature.xpLevel < global::StartRoom.playerLevel )
          {
            Player.creature.GainLevel();
          }
          UI.PopSilence();
          // initScore is zeroed before CalculateScore so that the score it computes can become the
          // new baseline.
          Player.initScore = 0;
          Player.CalculateScore();
          Player.initScore = Player.score;
          self.InitLoadedPlayer();
          return Yield(3, UI.DoModalMessage("Hail, " + Player.creature.characterName + "!", self.IntroMessage()));
        case 3:
          if ( ! UI.mobile )
          {
            UI.GiveTutorial("movement", "Click somewhere, or use W, A, S, and D to move around. Click me!");
          }
          YieldDefault(1);
          return false;
        default:
          return Yield(2, self.StartCoroutine_Auto(UI.ChooseCharacterRole()));
        }
      }
      
    }
  }
  
  /// <summary>
  /// Stops the RestTime coroutine and clears resting, then yields once per step while the rest
  /// input is still pressed. Once the input is released, it sets UI.mode to None and ends.
  /// </summary>
  [System.Serializable]
  internal sealed class RestReleaseGenerator  : GenericGenerator<object> {
    
    internal Player self;
    
    public RestReleaseGenerator(Player self_) {
      this.self = self_;
    }
      
    public override IEnumerator<object> GetEnumerator()
    {
      return new Player.RestReleaseGenerator.RestReleaseEnumerator(self);
    }
    
    [System.Serializable]
    internal sealed class RestReleaseEnumerator : GenericGeneratorEnumerator<object>, System.Collections.IEnumerator {
      
      internal Player self;
      
      public RestReleaseEnumerator(Player self_) {
        this.self = self_;
      }
        
      public override bool MoveNext()
      {
        switch ( _state )
        {
        case 1:
          return false;
        case 2:
          break;
        default:
          self.StopCoroutine("RestTime");
          self.resting = false;
          break;
        }
        if ( UI.input.rest.Pressed() )
        {
          return YieldDefault(2);
        }
        UI.mode = UIMode.None;
        YieldDefault(1);
        return false;
      }
      
    }
  }
  
  /// <summary>
  /// Debug key handling. The key code is captured from Event.current before yielding, kept in a
  /// field so it survives the yield, and dispatched on the next step; unmatched keys do nothing.
  /// </summary>
  [System.Serializable]
  internal sealed class DebugKeyGenerator  : GenericGenerator<object> {
    
    internal Player self;
    
    public DebugKeyGenerator(Player self_) {
      this.self = self_;
    }
      
    public override IEnumerator<object> GetEnumerator()
    {
      return new Player.DebugKeyGenerator.DebugKeyEnumerator(self);
    }
    
    [System.Serializable]
    internal sealed class DebugKeyEnumerator : GenericGeneratorEnumerator<object>, System.Collections.IEnumerator {
      
      internal KeyCode key;
      
      internal Player self;
      
      public DebugKeyEnumerator(Player self_) {
        this.self = self_;
      }
        
      public override bool MoveNext()
      {
        switch ( _state )
        {
        case 1:
          return false;
        case 2:
          if ( key == KeyCode.Insert )
          {
            self.DebugWish();
          }
          else if ( key == KeyCode.Delete )
          {
            Player.DoWish();
          }
          else if ( key == KeyCode.Home )
          {
            self.StartCoroutine_Auto(self.Identify(null));
          }
          else if ( key == KeyCode.End )
          {
            self.StartCoroutine_Auto(self.Unidentify());
          }
          else if ( key == KeyCode.PageUp )
          {
            self.StartCoroutine_Auto(self.ControlledPolymorph());
          }
          else if ( key == KeyCode.PageDown )
          {
            self.StartCoroutine_Auto(self.ControlledCreateMonster());
          }
          else if ( key == KeyCode.J )
          {
            self.StartCoroutine_Auto(self.ControlledTeleport());
          }
          YieldDefault(1);
          return false;
        default:
          key = Event.current.keyCode;
          return YieldDefault(2);
        }
      }
      
    }
  }
  
  /// <summary>
  /// Each start flips self.detecting. While it is on, each cycle destroys the creature in the
  /// current slot of a 5-slot ring, yields, and then spawns a random main-branch monster with
  /// frequency above 0 into that slot. Starting it again turns detecting off, so the running loop
  /// and the new one both end at their next check.
  /// </summary>
  [System.Serializable]
  internal sealed class SpawnCycleGenerator  : GenericGenerator<object> {
    
    internal Player self;
    
    public SpawnCycleGenerator(Player self_) {
      this.self = self_;
    }
      
    public override IEnumerator<object> GetEnumerator()
    {
      return new Player.SpawnCycleGenerator.SpawnCycleEnumerator(self);
    }
    
    [System.Serializable]
    internal sealed class SpawnCycleEnumerator : GenericGeneratorEnumerator<object>, System.Collections.IEnumerator {
      
      internal int maxCreatures;
      
      internal Creature[] created;
      
      internal int index;
      
      internal MonsterType monsterType;
      
      internal Player self;
      
      public SpawnCycleEnumerator(Player self_) {
        this.self = self_;
      }
        
      public override bool MoveNext()
      {
        switch ( _state )
        {
        case 1:
          return false;
        case 2:
          monsterType = Player.creature.rnd.Next(Dungeon.instance.monsterTypes);
          // maxGenerated is raised on every picked type, whether or not a monster is spawned from
          // it.
          monsterType.maxGenerated = 999999;
          if ( monsterType.branch == Branch.Main && monsterType.frequency > 0 )
          {
            UnityEngine.Debug.Log("Create " + monsterType.name);
            created[index] = Dungeon.instance.GenerateMonster(Player.creature.CurrentRoom(), monsterType);
            // The slot advances only after a spawn and wraps around; for example, index 4 becomes
            // 0.
            index = (index + 1) % maxCreatures;
          }
          return YieldDefault(3);
        case 3:
          break;
        default:
          self.detecting = ! self.detecting;
          maxCreatures = 5;
          created = new Creature[maxCreatures];
          index = 0;
          break;
        }
        if ( self.detecting )
        {
          if ( created[index] )
          {
            created[index].DestroyGameObject();
          }
          return YieldDefault(2);
        }
        YieldDefault(1);
        return false;
      }
      
    }
  }
  
  [System.Serializable]
  internal sealed partial class RoomInteractionGenerator  : GenericGenerator<Coroutine> {
    
    internal Player self;
    
    public RoomInteractionGenerator(Player self_) {
      this.self = self_;
    }
      
    public override IEnumerator<Coroutine> GetEnumerator()
    {
      return new Player.RoomInteractionGenerator.RoomInteractionEnumerator(self);
    }
    
    [System.Serializable]
    internal sealed partial class RoomInteractionEnumerator : GenericGeneratorEnumerator<Coroutine>, System.Collections.IEnumerator {
      
      internal Room room;
      
      internal Interactive interactive;
      
      internal Player self;
      
      private System.Collections.IEnumerator twin;
      
      public RoomInteractionEnumerator(Player self_) {
        this.self = self_;
      }
      
      // runs the readable twin, Player.Interact
      public override bool MoveNext() {
        // The wrapped enumerator is created on the first MoveNext and kept in twin. Each value it
        // yields is passed on through an `as Coroutine` cast, so values that are not Coroutines
        // are yielded as null.
        if (twin == null)
          twin = self.Interact();
        if (twin.MoveNext())
          return Yield(2, twin.Current as Coroutine);
        YieldDefault(1);
        return false;
      }
    }
  }
}
