// Objects kept in a SimpleIndex: the index is their number in saved games.
public interface SimpleIndexable
{
	void SetIndex(int i);
	int GetIndex();
}
