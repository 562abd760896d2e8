/*
 * Values are bit masks, and the composites are unions of them: Omni 3 is Herbi 1 plus Carni 2, and
 * Normal 15 covers bits 1 through 8.
 */
using System;

[System.Serializable]
public enum Vore {
	None = 0,
	Herbi = 1,
	Carni = 2,
	Omni = 3,
	Processed = 4,
	MeatOrProcessed = 6,
	Special = 8,
	Normal = 15,
	Metali = 16,
	Litho = 32,
	Item = 64,
	/// <summary>
	/// Sets all sixteen low bits, so it contains every other value here.
	/// </summary>
	Anything = 0xFFFF,
}
