using System;

// What a path between rooms may use (Room.FindConnectedRoom): the first bits are Room's up/down directions.
[Flags]
[Serializable]
public enum ConnectivityOption {
	None = 0,
	AllowUpward = 1,
	AllowDownward = 2,
	IgnorePlayer = 16,
	StrikeOutDilemmas = 32,
}
