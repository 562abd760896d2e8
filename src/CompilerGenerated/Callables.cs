// The callable types that the Boo/UnityScript compiler generated for the game's item filters and inventory callbacks.
namespace CompilerGenerated
{
	public delegate bool qi(Item item);
	public delegate bool qm(Item item, string[] args);
	public delegate string[] qn(Item item);
	public delegate void qo(Item item, string action);

	// Adapts a one-argument item filter to a filter that takes arguments (and ignores them).
	public static class rr
	{
		public static qm Adapt(qi filter)
		{
			return (item, args) => filter(item);
		}
	}
}
