/*
 * Player quick actions run here as coroutines: using fountains, working a lift, browsing shops,
 * reading, applying kits, occupations, eating and throwing. Each one yields on a UI dialog and
 * then reads the result from shared UI state: UI.messageAnswer, UI.inventorySelectedItem or an
 * inventory's flags array. The dialog must be yielded before those values are read, or they still
 * hold an earlier answer. A finished action marks itself through didInteract and charges game time
 * with Player.creature.UseTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public partial class Player : MonoBehaviour {     
    /// <summary>
    /// Button indices follow the option array: 0 is No, 1 is Dip and 2 is Drink.
    /// </summary>
    public IEnumerator EatFountain (FountainWall f) {
        if (f.charges == 0) {
            UI.DoQuickMessage("The fountain is dry.");
        }
        else {
            yield return UI.DoModalDialog("Fountain", "Drink from the fountain, or dip something into it?", new string[] { 
                "No", "Dip", "Drink"
            });
            if (UI.messageAnswer == 2) {
                f.QuaffBy(Player.creature);
                didInteract = true;
            }
            else if (UI.messageAnswer == 1) {
                yield return UI.DoInventorySelectOneFiltered(Player.creature.inventory, "Dip into Fountain", ItemIsDippable);
                if (UI.inventorySelectedItem) {
                    Item item;
                    int count = 1;
                    // For a stack, a second dialog limited to that same item (IsThis) asks how
                    // many to dip. The loop then takes the first nonzero flag as both the item and
                    // the count. For example, flags [0,3,0] give items[1] with count 3.
                    if (UI.inventorySelectedItem.count > 1) {
                        yield return UI.DoInventorySelectMultipleFiltered(
                            Player.creature.inventory,
                            "Dip into Fountain",
                            "Dip",
                            CompilerGenerated.ItemFilterAdapter.Adapt(UI.inventorySelectedItem.IsThis)
                        );
                        // An answer of 0 means the quantity dialog was cancelled, so item stays
                        // null and nothing is dipped.
                        if (UI.messageAnswer >= 1) {
                            item = null;
                            for (int i = 0; i < Player.creature.inventory.items.Length; i++) {
                                if (Player.creature.inventory.flags[i] > 0) {
                                    item = Player.creature.inventory.items[i];
                                    count = Player.creature.inventory.flags[i];
                                    break;
                                }
                            }
                        }
                        else {
                            item = null;
                        }
                    }
                    else {
                        item = UI.inventorySelectedItem;
                    }
                    
                    // Dipping costs half a time unit. It happens only when an item survived the
                    // selection steps.
                    if (item) {
                        UI.DoQuickMessage("You dip " + item.LabelThe(count) + " into the fountain.");
                        f.Activate(item, count);
                        Player.creature.UseTime(0.5f);
                        didInteract = true;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Every refusal below switches the lever back with lc.TurnOff, so the control does not stay in
    /// its turned state.
    /// </summary>
    public IEnumerator TurnLiftControl (LiftControl lc) {
        if (busy) {
            lc.TurnOff();
            yield break;
        }
        Vector3 liftPos = lc.lift.transform.position;
        Room liftRoom = Dungeon.instance.RoomAt(liftPos);
        if (lc.up) {
            // Bounds come from the gnomishMines depth range. With top 5 and height 10, going up is
            // refused at depth 6 or less, and going down is refused at depth 14 or more.
            if (liftRoom.depth <= Dungeon.instance.gnomishMines.top + 1) {
                UI.DoQuickMessage("You are already at the top.");
                lc.TurnOff();
                yield break;
            }
        }
        else {
            if (liftRoom.depth >= Dungeon.instance.gnomishMines.top + Dungeon.instance.gnomishMines.height - 1) {
                UI.DoQuickMessage("You are already at the bottom.");
                lc.TurnOff();
                yield break;
            }
        }
        
        // Creatures within 3 units that match lc.BlockingLift stop the lift. The player is named
        // first; otherwise the message depends on whether one creature blocks or several do.
        Creature[] creaturesOnLift = Creature.AllInRange(liftPos, 3, lc.BlockingLift);
        if (creaturesOnLift.Length > 0) {
            if (System.Array.IndexOf(creaturesOnLift, Player.creature) >= 0) {
                UI.DoQuickMessage("Your body is blocking the lift cage.");
            }
            else if (creaturesOnLift.Length == 1) {
                UI.DoQuickMessage(creaturesOnLift[0].LabelThe() + " is blocking the lift cage.");
            }
            else {
                UI.DoQuickMessage("Creatures are blocking the lift cage.");
            }
            lc.TurnOff();
            yield break;
        }

        Creature[] c = Creature.AllInRange(liftPos, 3, LiftControl.InLift);
        if (System.Array.IndexOf(c, Player.creature) < 0) {
            UI.DoQuickMessage("You're not in the lift cage!");
            lc.TurnOff();
            yield break;
        }

        // If any rider's time is behind the player's, the coroutine exits without moving. Unlike
        // the other exits, this one does not call lc.TurnOff.
        for (int i = 0; i < c.Length; i++) {
            if (c[i].time < Player.creature.time) {
                yield break;
            }
        }

        // The lift direction comes from lc.up, giving +10 for up and -10 for down. The control is
        // turned off only after MoveLift finishes.
        yield return StartCoroutine(MoveLift(2f, lc.up ? 10 : -10));
        lc.TurnOff();
    }
    
    public IEnumerator ShopBrowse (Shop s) {
        if (busy || UI.ScreenBusy() ) {
            yield break;
        }
        
        bool prompt = true;
        bool serving = false;
        Inventory shopInventory = s.GetInventory();
        // Special knowledge is applied to the shop's items before any listing shows them.
        ApplySpecialKnowledge(shopInventory, false);
        
        // Cleared so a stale answer from an earlier dialog cannot be read as a choice here.
        UI.messageAnswer = 0;
        
        // An absent keeper gives a message only when the shop names a keeper creature. It then
        // tells a dead or missing keeper apart from one who is simply away.
        if (!s.ShopKeeperPresent()) {
            if (!String.IsNullOrEmpty(s.shopKeeperCreature)) {
                if (s.shopKeeper == null || s.shopKeeper.IsDead()) {
                    UI.DoQuickMessage("The store seems abandoned.");
                }
                else {
                    UI.DoQuickMessage(s.shopKeeper.LabelThe() + " is not here to serve you.");
                }
            }
            yield break;
        }
        
        if (s.shopKeeper.peace.Off()) {
            yield break;
        }
        
        // 1.4 is just under the diagonal step distance of about 1.414, so the player must be
        // orthogonally or diagonally adjacent.
        if (s.shopKeeper.DistanceTo(Player.creature) > 1.4f) {
            yield break;
        }

        // hasBuy feeds the player's "Sell" option and hasSell feeds the player's "Buy" option.
        // hasService comes from sellCountDice not being "0", while servicesCount counts the
        // entries in s.services.
        bool hasBuy = s.buy != ShopBuyType.Nothing;
        bool hasSell = shopInventory.items.Length > 0;
        bool hasService = s.sellCountDice != "0";
        int servicesCount = s.services.Length;
        string msg = "Are you here ";
        // The greeting is picked by the first matching case. For example, hasBuy true, hasSell
        // false and 2 services give "Are you here for services or to sell?".
        if (hasBuy && hasSell && servicesCount != 0) {
            msg += "for services, to sell, or to buy?";
        }
        else if (hasBuy && hasSell) {
            msg += "to sell or to buy?";
        }
        else if (hasBuy && servicesCount != 0) {
            msg += "for services or to sell?";
        }
        else if (!hasBuy && hasSell && servicesCount != 0) {
            msg += "for services or to buy?";
        }
        else if (!hasBuy && hasSell) {
            msg += "to buy?";
        }
        else if (hasBuy && !hasSell) {
            msg += "to sell?";
        }
        else if (!hasBuy && servicesCount != 0) {
            msg += "for services?";
        }
        else {
            msg = String.Empty;
        }
        
        if (hasService && !hasSell) {
            msg = "I'm out of stock. " + msg;
        }
        
        if (s.storeCredit > 0) {
            msg += " You have " + s.storeCredit + " coins of store credit.";
        }
        else if (s.storeCredit < 0) {
            msg += " You still owe me " + (-s.storeCredit) + " coins.";
        }
            
        // Options are always built in the order Nothing, Services, Sell, Buy, leaving out those
        // that don't apply. Indices therefore shift, which is why the answer is matched by its
        // label text.
        string[] opts = new string[] { "Nothing" };
        if (servicesCount != 0) {
            opts = opts.Concat(new string[] { "Services" }).ToArray();
        }
        if (hasBuy) {
            opts = opts.Concat(new string[] { "Sell" }).ToArray();
        }
        if (hasSell) {
            opts = opts.Concat(new string[] { "Buy" }).ToArray();
        }
        
        // With neither hasBuy nor hasService, no dialog is shown. The shop goes straight to its
        // services if it has any; otherwise it sends the out-of-stock message.
        if (hasBuy || hasService) {
            yield return UI.DoModalDialog(
                s.shopKeeper.LabelA(),
                "\"" + msg + "\"",
                opts
            );
            if (UI.messageAnswer != 0) {
                didInteract = true;
                
                // Only a "Buy" choice leads to the purchase list. "Sell" leaves prompt false and
                // falls through to SellStuffToShop.
                prompt = (opts[UI.messageAnswer] == "Buy");
                
                if (opts[UI.messageAnswer] == "Services") {
                    yield return StartCoroutine(s.DoServices());
                    yield break;
                }
            }
            else {
                yield break;
            }
        }
        else {
            if (servicesCount != 0) {
                serving = true;
            }
            else {
                UI.DoQuickMessage("\"I'm out of stock. Come back later, maybe.\"");
                yield break;
            }
        }

        if (serving) {
            yield return StartCoroutine(s.DoServices());
            yield break;
        }

        if (prompt) {
            // The selection call can return null; then nothing is bought and no time passes.
            UnityEngine.YieldInstruction dlg = UI.DoInventorySelectMultiple(
                shopInventory,
                !s.ShopKeeperPresent() ? "Unkept Shop" : s.shopKeeper.LabelA(),
                "Buy"
            );
            if (dlg != null) {
                // The shop and mode are stored before the dialog is yielded, so the open dialog
                // can use them. A missing keeper switches the mode to Take.
                UI.inventoryShop = s;
                UI.inventoryShopMode = !s.ShopKeeperPresent() ? ShopMode.Take : ShopMode.Buy;
                yield return dlg;
            
                // Non-null flags mean the player confirmed a selection. Time is charged once, and
                // then SellFlagged handles the flagged items.
                if (shopInventory.flags != null) {
                    // Only use a move for purchasing shop goods.
                    Player.creature.UseTime(0.5f);

                    s.SellFlagged(shopInventory);
                }
            }
        }
        else {
            // This call is started rather than yielded, so ShopBrowse ends while selling runs on.
            StartCoroutine(SellStuffToShop(s));
        }
    }
    
    public IEnumerator TryDoOther () {
        string noLabel = string.Empty;
        
        // Graffiti on the current wall is read first, and the read list waits until its dialog
        // closes. The "else " inserted into the later empty-list message reflects that something
        // was already read.
        if (currentSpecialWalls is Graffiti) {
            StartCoroutine(currentSpecialWalls.Interact());
            yield return UI.WaitForDialog();
            noLabel = "else ";
        }
        
        StartCoroutine(OneActionOnSomething(
            "Read",
            "Read",
            "You have nothing " + noLabel + "to read.",
            scrollReadTime
        ));
    }
    
    public static IEnumerator ApplyKit (ItemModificationTool tool) {
        UnityEngine.YieldInstruction dlg = UI.DoInventorySelectMultipleFiltered(
            Player.creature.inventory,
            "Apply " + tool.LabelThe() + " to...",
            "Apply",
            CompilerGenerated.ItemFilterAdapter.Adapt(tool.ItemApplicable)
        );
        // A null dialog is treated as having no applicable item.
        if (dlg != null) {
            yield return dlg;
            
            if (Player.creature.inventory.flags != null) {
                bool applied = false;
                // Flagged items are applied in inventory order until ApplyTo fails. One half time
                // unit is charged if at least one item succeeded, whatever the count.
                for (int i = 0; i < Player.creature.inventory.items.Length; i++) {
                    if (Player.creature.inventory.flags[i] != 0) {
                        if (!tool.ApplyTo(Player.creature.inventory.items[i])) {
                            break;
                        }
                        else {
                            applied = true;
                        }
                    }
                }
                if (applied) {
                    Player.creature.UseTime(0.5f);
                }
            }
        }
        else {
            UI.DoQuickMessage("You have nothing to which to apply " + tool.LabelThe());
        }
    }

    // Start a lengthy occupation.
    public IEnumerator StartOccupation () {
        // occupied stays true for as long as the uncancellable dialog is open. The occupation is
        // put into messageExtra after the dialog is created but before it is yielded.
        occupied = true;
        UnityEngine.YieldInstruction dialog = UI.DoModalDialogNoInterrupt(occupation.Label(), occupation.Description(), new string[] { "Cancel" });
        UI.messageExtra = occupation;
        
        yield return dialog;
        
        occupied = false;
        // On close, an occupation that is still set is interrupted with an empty reason.
        if (occupation != null) occupation.Interrupt(string.Empty);
    }
    
    public IEnumerator TryEatNearby (bool prompt) {
        UI.messageAnswer = 0;
        
        // Ground food is reachable only when the creature is not levitating, or when it is inside
        // a climb zone. The search radius is pickUpRange plus 0.5.
        if (!Player.creature.levitation.On() || Player.creature.climbZone) {
            Inventory nearItems = Inventory.FilteredInRange(Player.creature.transform.position, pickUpRange + 0.5f, ItemIsFood);
            if (nearItems.items.Length > 0) {
                if (prompt) {
                    UI.SkipTutorial("hunger");
                    
                    // With one item, a Yes/No dialog chooses it directly through
                    // inventorySelectedItem. With several, the player confirms and then picks from
                    // a list.
                    if (nearItems.items.Length == 1) {
                        yield return UI.DoModalDialog(
                            nearItems.items[0].LabelX(),
                            "Eat " + nearItems.items[0].LabelThe() + "?",
                            new string[] { "No", "Eat" }
                        );
                        if (UI.messageAnswer == 0) {
                            yield break;
                        }
                        UI.inventorySelectedItem = nearItems.items[0];
                    }
                    else {
                        yield return UI.DoModalDialog(
                            "Eat",
                            "Eat the things lying here?",
                            new string[] { "No", "Eat..." }
                        );
                        if (UI.messageAnswer == 0) {
                            yield break;
                        }
                        
                        didInteract = true;
                        prompt = false; // Don't ask twice...
                    }
                }
            
                // With prompt false, the selection list is shown straight away. This is the path
                // EatAny uses.
                if (prompt == false) {
                    yield return UI.DoInventorySelectOne(
                        nearItems,
                        "Eat nearby food"
                    );
                }
                
                // didInteract is set again here because the single-item prompt path and the
                // no-prompt path never set it earlier.
                if (UI.inventorySelectedItem) {
                    didInteract = true;
                    Player.creature.UseTime(1f);

                    (UI.inventorySelectedItem as Food).EatBy(Player.creature);
                }
            }
        }
    }

    public IEnumerator EatAny () {
        // Reset first, so the check below reflects only whether TryEatNearby ate something. If it
        // did not, the inventory is offered.
        didInteract = false;

        yield return StartCoroutine(TryEatNearby(false));
        
        if (!didInteract) {
            StartCoroutine(OneActionOnSomething(
                "Eat",
                "Eat",
                "You have nothing to eat.",
                eatTime
            ));
        }
    }
    
    // Throw's short list: potions, hand weapons other than launchers, and projectiles the wielded launcher fires.
    public static bool ItemCommonlyThrown (Item it) {
        if (it.IsProjectile()) {
            // The launcher is the owner's first equipped weapon. A projectile with no owner, or
            // with no matching launcher, is not on the list.
            Weapon launcher = it.owner ? it.owner.FirstEquipped(ItemCategory.Weapon) as Weapon : null;
            return launcher && launcher.IsLauncherFor(it);
        }
        // && binds tighter than ||, so this reads as potion, or weapon that is not a launcher.
        return it.type.category == ItemCategory.Potion || it.type.category == ItemCategory.Weapon && !it.IsLauncher();
    }

    public IEnumerator ThrowAny () {
        // The extra "More..." button answers 1 and opens the full throw selection. When the call
        // returns null, that full selection opens at once.
        UnityEngine.YieldInstruction dlg = UI.DoInventorySelectOneFilteredExtraButton(
            Player.creature.inventory,
            "Throw",
            ItemCommonlyThrown,
            "More..."
        );

        if (dlg != null) {
            yield return dlg;
            
            if (UI.inventorySelectedItem) {
                UI.inventorySelectedItem.DoAction("Throw");
            }
            else if (UI.messageAnswer == 1) {
                ThrowAnything();
            }
        }
        else {
            ThrowAnything();
        }
    }
}
