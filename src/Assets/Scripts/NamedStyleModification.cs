/*
 * Serializable pair of a style name string and a float adjustment.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

[Serializable]
public class NamedStyleModification
{
  public string style;
  public float adjustment;
  public NamedStyleModification()
  {
  }
}
