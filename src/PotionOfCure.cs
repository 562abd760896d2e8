// The guild's potion of cure: the cures a player has gathered, and how many make one potion to offer a friend.
public class PotionOfCure {
	public static int cures;
	public static int curesNeededToMake = 3;
}
