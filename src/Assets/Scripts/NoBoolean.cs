// Base of the game's value objects (IntrinsicState, GameInputField) that must not be tested as booleans:
// UnityScript tests any object as a boolean, so "if (creature.blindness)" would pass where
// "creature.blindness.On()" is meant. C# tests no object as a boolean, so nothing more is needed here.
[System.Serializable]
public class NoBoolean
{
}
