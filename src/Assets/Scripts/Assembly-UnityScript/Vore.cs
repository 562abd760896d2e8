using System;

[System.Serializable]
public enum Vore {
	None = 0,
	Herbi = 1,
	Carni = 2,
	Omni = 3,
	Processed = 4,
	MeatOrProcessed = 6,
	Normal = 15,
	Metali = 16,
	Litho = 32,
	Anything = 0xFFFF,
}
