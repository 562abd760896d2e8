// Level 2, "Game": the Dungeon with its data (Data.cs), the Player, the Minimap and the tombstone, with the objects every
// level holds (Scenes.Shared in Menu.cs).
using UnityEngine;

public static class Game {

	// The level in the level table, and the creature prefabs in the prefab table
	public static void Register() {
		Host.levels[Levels.Game] = ("Game", Build);
		Data.AddPrefabs();
	}

	static void Build() {
		UI ui = Scenes.Shared();

		GameObject dungeon = new GameObject("Dungeon");
		Data.SetUp(dungeon.AddComponent<Dungeon>());
		Scenes.Fill(dungeon);

		GameObject player = new GameObject("Player");
		Player p = player.AddComponent<Player>();
		p.introText = new TextAsset(
			"You are {NAME}, {knight a knight of the realm, sworn to protect the weak.}{valkyrie a valkyrie from the frozen north.}\n" +
			"{LG Your heart is good and your word is true.}{N You keep your own counsel.}{CG You follow your heart, not the law.}{LE You serve the law, and it serves you.}\n" +
			"{BR}Deep below lies the Amulet of Zaw. Go down, find it, and bring it back to the light.{BR}{MALE May he who dares win.}{FEMALE May she who dares win.}");
		p.winText = new TextAsset("{NAME} has escaped the dungeon with the Amulet of Zaw!");
		p.musicIntensities = new string[] {Scenes.music[1], Scenes.music[2], Scenes.music[3]}; // by threat
		GameObject line = new GameObject("GoingLine");
		line.transform.parent = player.transform;
		p.goingLine = line.AddComponent<LineRenderer>();
		p.goingLine.sharedMaterial = new Material(Shader.Find("Particles/Additive"));
		Scenes.Fill(player);

		GameObject minimap = new GameObject("Minimap");
		minimap.AddComponent<Minimap>();
		Scenes.Fill(minimap);

		// Shown on death; UI finds its texts as "Tombstone/Name" and "Tombstone/Description"
		GameObject tombstone = new GameObject("Tombstone");
		foreach (string part in new string[] {"Name", "Description"}) {
			GameObject text = new GameObject(part);
			text.transform.parent = tombstone.transform;
			text.AddComponent<TextMesh>().font = new Font();
			text.AddComponent<TextMeshFolder>().maxLines = part == "Name" ? 1 : 3;
		}
		Scenes.Fill(tombstone);
		ui.tombstone = ui.tombstoneMobile = tombstone;
	}
}
