/*
 * Implements a container item that owns its own inventory and a lock, and keeps the lock's look
 * and the lid spring in step with that state. FirstCreated fills a new container with random
 * items. SerializeTo and Deserialize save and restore the lock flags and contents, then reapply
 * the lock through SetLocked. GetValidInventoryActions builds the action strings that DoAction
 * carries out. A non-empty monsterType turns most actions into GoMonster, and a midas bag turns
 * its contents into gold items or coins.
 */
using UnityEngine;
using System;
using System.Linq;

[Serializable]
public class Container : Item {
  /// <summary>
  /// These flags are not saved by Unity serialization; SerializeTo and Deserialize write and read
  /// them through the TextTree instead.
  /// </summary>
  [NonSerialized] public bool locked = true;
  [NonSerialized] public bool lockable = true;
  [NonSerialized] public bool lockBroken = false;
  /// <summary>
  /// Created in the constructor with this container as its owner, so it exists before Deserialize
  /// or FirstCreated runs.
  /// </summary>
  [NonSerialized] public Inventory inventory;
  public Renderer lockRenderer;
  public HingeJoint spring;
  /// <summary>
  /// An empty array allows any category except Container; otherwise FirstCreated rerolls each item
  /// outside these categories.
  /// </summary>
  public ItemCategory[] limitCategories;
  public string monsterType = "";

  public Container() {
    inventory = new Inventory(this);
  }
    
  public override void SerializeTo(TextTree t, int n, bool equip) {
    base.SerializeTo(t, n, equip);
    t.Add("locked", locked);
    t.Add("lockable", lockable);
    t.Add("lockBroken", lockBroken);
    inventory.SerializeTo(t.Add("inventory"));
  }
    
  public override void Deserialize(TextTree t) {
    base.Deserialize(t);
    locked = t.GetBoolean("locked");
    lockable = t.GetBoolean("lockable");
    lockBroken = t.GetBoolean("lockBroken");
    inventory.Deserialize(t.Subtree("inventory"), this);
    // Runs after the inventory is restored, so the lid spring sees the real item count and the
    // lock renderer matches the loaded flag.
    SetLocked(locked);
  }
    
  public override void FirstCreated(Room room) {
    // With no lock renderer the container can never be locked; marking it broken makes
    // SetLocked(true) do nothing.
    if (!lockRenderer) {
      SetLocked(false);
      lockable = false;
      lockBroken = true;
    } else if (room.rnd.Next(2) == 0 && !TagBoolean("locked")) {
        SetLocked(false);
    }
    base.FirstCreated(room);
    int n = TagInt("count", -1);
    if (n < 0) {
      // For weight 1200, FloorToInt gives 2, so Next(6)+2 gives 2 to 7 items, and 2 more if
      // locked. Each loop pass then adds 1 to 3 items with chance (depth+1)/100, and it stops once
      // n reaches 50, so n can end at up to 52.
      n = room.rnd.Next(Mathf.FloorToInt(type.weight / 500) * 2 + 2) + 2;
      if (locked) n += 2;
      while (n < 50 && room.rnd.Next(100) <= room.depth) n += room.rnd.Next(3) + 1;
    }
    for (; n > 0; n--) {
      ItemType it = ItemType.ChooseRandom(room.rnd);
      // A rejected pick adds one back to n, so exactly n accepted items are generated.
      if (it.category == ItemCategory.Container || limitCategories.Length > 0 && Array.IndexOf(limitCategories, it.category) < 0) { n += 1; continue; }
      Item x = it.GenerateInactive(room);
      Add(x);
    }
  }
    
  public virtual bool ItemNotEquippedAndNotContainer(Item it) { return !it.equipped && it != this; }
  public override int ScoreValue() {
    int n = base.ScoreValue();
    foreach (Item it in inventory.items) n += it.ScoreValue();
    return n;
  }
    
  public override int ShopCost() {
    int n = base.ShopCost();
    // Contents count once per unit here, while ScoreValue adds each stack once.
    foreach (Item it in inventory.items) n += it.ShopCost() * it.count;
    return n;
  }
    
  public override ToolSlotType ToolSlot() { return ToolSlotType.Container; }
  public override String EquipAdjective() { return "holding " + owner.My() + " inventory"; }
  public override float Weight() { return base.Weight() + inventory.weight; }
  public override void Start() {
    base.Start();
    if(lockRenderer) UnmanageRenderer(lockRenderer);
  }

  public virtual void Add(Item it) { inventory.Add(it); }
    
  /// <summary>
  /// The loop only ends once UseUp has taken items out of this inventory.
  /// </summary>
  public virtual void DestroyContents() { while(inventory.items.Length > 0) inventory.items[0].UseUp(); }
  public override String[] GetValidInventoryActions(bool userActionsOnly) {
    string[] a = base.GetValidInventoryActions(userActionsOnly);
        
    // A locked container offers only Unlock. An equipped one offers only Stop using. "Force"
    // actions are handled by DoAction but are never listed here.
    if(locked) a = a.Concat(new[] { "Unlock" }).ToArray();
    else if(equipped) a = a.Concat(new[] { "Stop using" }).ToArray();
    else {
      a = a.Concat(new[] { "Use", "Open", "Add Stuff" }).ToArray();
      if(inventory.items.Length > 0) a = a.Concat(new[] { "Remove Stuff" }).ToArray();
      if(lockable) a = a.Concat(new[] { "Lock" }).ToArray();
    }
        
    if (!userActionsOnly) a = a.Concat(new[] { "Kick", equipped ? "Unequip" : "Equip" }).ToArray();
    return a;
  }
    
  public override bool DoAction(String action, bool giveNegativeFeedback) {
    if (action == "Open") {
      // A container with a monster type spawns that monster instead of opening.
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      Player.DoContainerInventory(this);
      return true;
    } else if (action == "Stop using" || action == "Unequip") {
      bool b = owner.Unequip(this);
      owner.inventory.RecalculateWeight();
      return b;
    } else if (action == "Use" || action == "Equip") {
      if(IsMidasBag()) {
        if (type.identified) { UI.DoMessage(LabelA(), "That would be a bad idea."); return false; }
        owner.inventory.SetFlags(0);
        // Each eligible pick adds 10 to i, so at most five picks are flagged: at i = 1, 12, 23, 34
        // and 45. The same index can be drawn again, so fewer distinct items may move.
        for (int i = 1; i < 50; i++) {
          int n = owner.rnd.Next(owner.inventory.items.Length);
          Item it = owner.inventory.items[n];
          if (!it.equipped && !(it as Container) && !it.type.unique) { owner.inventory.flags[n] = 1; i += 10; }
        }
        owner.inventory.MoveFlaggedTo(this);
        ProcessIfMidasBag();
        UI.DoQuickMessage("You stop putting things in the bag.");
        return false;
      }
        
      // Normal use flags every item in the container and moves them all to the owner before
      // equipping it.
      inventory.SetFlags(1);
      inventory.MoveFlaggedTo(owner);
      if (owner.TryEquip(this) == EquipResult.Success) {
        owner.inventory.RecalculateWeight();
        UI.DoMessage(LabelA(), "Everything you are not currently using is now stored in " + LabelThe());
        return true;
      }
      UI.DoMessage(LabelA(), "You can't");
      return false;
    } else if (action.StartsWith("Force")) {
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      int n = 0;
      Item it = null;
      // A suffix such as "Force3" uses equipment slot 3; with no numeric suffix, the first
      // equipped weapon is used.
      if(int.TryParse(action.Substring(5), out n)) it = Player.creature.equipmentSlots[n];
      else it = Player.creature.FirstEquipped(ItemCategory.Weapon);
      if(it) {
        // A tool breaks one time in ten and the lock stays intact.
        if(Player.creature.rnd.Next(10) == 0) {
          UI.DoQuickMessage("Your " + it.LabelX() + " snaps and is destroyed!");
          Player.creature.UseTime(0.25f);
          it.UseUp();
          return false;
        }
        UI.DoQuickMessage("You break the lock.");
        lockable = false; lockBroken = true;
        SetLocked(false);
        Player.creature.UseTime(0.25f);
        return true;
      }
      if(Player.creature.STR.Value() >= 18) {
        // Without a tool, STR 18 succeeds when Next(25) is below 18, which is 72%. At STR 25 or
        // more it always succeeds.
        if(Player.creature.rnd.Next(25) < Player.creature.STR.Value()) {
          UI.DoQuickMessage("You break the lock.");
          lockable = false; lockBroken = true;
          SetLocked(false);
          Player.creature.UseTime(1f);
          return true;
        }
        UI.DoQuickMessage("You try but fail to break the lock.");
        Player.creature.UseTime(2f);
        return false;
      }
      UI.DoQuickMessage("You are not strong enough to break the lock.");
      return false;
    } else if (action == "Kick") {
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      Sound.kickDoor.Play(transform.position);
      // A kick fails 70% of the time. On a failed kick, each breakable item inside has a 70%
      // chance to be destroyed.
      if(Player.creature.rnd.Next(10) < 7) {
        for(int i = 0; i < inventory.items.Length; i++) if(inventory.items[i].Breakable() && Player.creature.rnd.Next(10) < 7) {
          UI.DoQuickMessage("Something shatters inside " + LabelThe());
          inventory.items[i].UseUp();
        }
        UI.DoQuickMessage("Your kick fails to break the lock.");
        Player.creature.UseTime(0.5f);
        return false;
      }
      UI.DoQuickMessage("Your kick breaks the lock.");
      lockable = false; lockBroken = true;
      SetLocked(false);
      Player.creature.UseTime(0.5f);
      return true;
    } else if (action == "Add Stuff") {
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      Player.DoAddStuff(this);
      return true;
    } else if (action == "Remove Stuff") {
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      Player.DoRemoveStuff(this);
      return true;
    } else if(action == "Lock") {
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      // Lock and Unlock both need UnlockingTool("") to return true.
      if(Player.creature.UnlockingTool("")) { SetLocked(true); return true; }
      UI.DoQuickMessage("You have no key.");
      return false;
    } else if(action == "Unlock") {
      if(!String.IsNullOrEmpty(monsterType)) { GoMonster(); return false; }
      if(Player.creature.UnlockingTool("")) { SetLocked(false); return true; }
      UI.DoQuickMessage("You have no key.");
      return false;
    } else return base.DoAction(action, giveNegativeFeedback);
  }

  public virtual void SetLocked(bool on) {
    // A broken lock can still be opened but never locked again.
    if(lockBroken && on) return;
    locked = on;
    if(lockRenderer) lockRenderer.enabled = locked;
    if(spring) {
      JointSpring j = spring.spring;
      // A locked lid is held stiff at 1000. An unlocked lid uses 10 when it has contents and 0
      // when empty.
      j.spring = locked ? 1000 : inventory.items.Length > 0 ? 10 : 0;
      spring.spring = j;
    }
  }
    
  // Image
  public override UnityEngine.Texture Icon() {
    // On non-mobile platforms, an unlocked container that has or had a lock shows appearance icon
    // variant 1.
    if(!UI.mobile && !locked && (lockable || lockBroken))
      return Dungeon.AppearanceIcon(type.appearance, type.category, 1, gameObject);
    else return base.Icon();
  }
    
  // Special methods
  public virtual void GoMonster() {
    // Position and rotation are read before UseUp, so the monster appears where the container
    // stood.
    Vector3 p = transform.position;
    Quaternion rot = transform.rotation;
    UseUp();
    Creature mon = Dungeon.instance.GenerateCreature(p, Dungeon.MonsterTypeNamed(monsterType),
      CurrentRoom().rnd, false, true, true);
    if(mon) mon.transform.rotation = rot;
  }
    
  public virtual ItemType GoldType(Item it) {
    // First tries "gold " plus the item's label, then falls back by category. It returns null when
    // nothing matches.
    ItemType ty = Dungeon.ItemTypeNamed("gold " + it.type.Label(true, false, false), Player.creature.rnd);
    if(ty == null && it.type.category == ItemCategory.Potion) ty = Dungeon.ItemTypeNamed("golden potion", Player.creature.rnd);
    if(ty == null && it.type.category == ItemCategory.Spellbook) ty = Dungeon.ItemTypeNamed("gold spellbook", Player.creature.rnd);
    return ty;
  }
    
  /// <summary>
  /// Matches on the identified name, so this works before the player has identified the bag.
  /// </summary>
  public virtual bool IsMidasBag() { return type.identifiedName == "midas bag"; }
  public virtual void ProcessIfMidasBag() {
    if(!IsMidasBag()) return;
    int total = 0;
    int coins = 0;
    bool firstItem = false;
    String firstItemName = "";
    Item[] removeItems = new Item[0];
    Item[] addItems = new Item[0];
    for(int i = 0; i < inventory.items.Length; i++) {
      Item item = inventory.items[i];
      // Gold items stay as they are. All other items go into removeItems, and the lists are
      // applied after the loop, so the inventory is not changed while it is indexed.
      if(item.type.mainMaterial == ItemMaterialType.Gold) continue;
      ItemType goldtype = GoldType(item);
      removeItems = removeItems.Concat(new[] { item }).ToArray();
            
      // Items with no usable gold type are counted toward coins at their shop value instead.
      if(goldtype != null && !goldtype.TooMany()) {
        Item goldItem = item.MakeSimilar(goldtype);
        if(goldItem) {
          string msg = item.LabelThe() + " becomes " + goldItem.LabelA();
          if(!type.identified) {
            IdentifySilently();
            UI.DoMessage(LabelA(), msg);
          } else UI.DoQuickMessage(msg);
          addItems = addItems.Concat(new[] { goldItem }).ToArray();
        }
      } else {
        if(!firstItem) firstItemName = item.LabelThe();
        total += item.count;
        coins += item.ShopCost() * item.count;
        firstItem = true;
      }
    }
    foreach(Item item in addItems) Add(item);
    foreach(Item item in removeItems) item.UseUp();
    if(firstItem) {
      // For two unconverted items with shop cost 30 each, count 1, coins becomes 60 / 2 + 1 = 31.
      coins = coins / 2 + 1;
      inventory.AddCoins(coins);
      if(!type.identified) {
        IdentifySilently();
        UI.DoMessage(LabelA(), "The bag seems strangely light. Oh dear...");
      } else UI.DoQuickMessage((total != 1 ? "The " + total + " items turn" : firstItemName + " turns") + " into " + coins + " coins in the bag.");
    }
  }
}
