// The callbacks that the UI's inventory, icon-list and dialog modes call back.
public delegate bool InventoryFilterCallback(Item item, string[] args);
public delegate string[] InventoryGetActionsCallback(Item item);
public delegate void InventoryDoActionCallback(Item item, string action);
/// <summary>
/// Has the shape of Comparison&lt;Item&gt;, returning an int for a pair of items, the form that
/// Array.Sort and List.Sort take.
/// </summary>
public delegate int InventorySortCallback(Item a, Item b);
/// <summary>
/// This is the index-based counterpart of InventoryGetActionsCallback: entries are addressed by
/// their position rather than by an Item.
/// </summary>
public delegate string[] IconListActionsCallback(int index);
public delegate void IconListDoActionCallback(int index, string action);
public delegate void GuiFunctionCallback();
public delegate bool GuiAnswerValidatorCallback(int button);
public delegate void GuiConfirmCallback(int button);
public delegate void ItemsChoosenCallback(Item[] items);
