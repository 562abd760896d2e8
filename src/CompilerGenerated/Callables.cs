// The callable types that the Boo/UnityScript compiler generated for the game's item filters; the inventory's filters
// and callbacks that take more are UIDelegates.cs's.
namespace CompilerGenerated
{
	public delegate bool ItemFilterCallback(Item item);

	// Adapts a one-argument item filter to a filter that takes arguments (and ignores them).
	public static class ItemFilterAdapter
	{
		public static InventoryFilterCallback Adapt(ItemFilterCallback filter)
		{
			// The extra arguments are dropped, so a one-argument filter can be passed wherever an
			// InventoryFilterCallback is expected.
			return (item, args) => filter(item);
		}
	}
}
