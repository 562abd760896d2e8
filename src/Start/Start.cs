// The start: what Unity's scenes did. Fills the level table and the prefab table, then runs the frames from level 0.
using UnityEngine;

public static class Start {
	public static int Main(string[] args) {
		string keys = args.Length > 0 ? args[0] : "-";
		string data = args.Length > 1 ? args[1] : "data";
		Scenes.AddLevels();
		Game.Register();
		return Host.Run(keys, data, Levels.Loader);
	}
}
