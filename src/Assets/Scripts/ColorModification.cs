/*
 * Serializable holder for two colors, stored in the from and to fields.
 */
using UnityEngine;
using System;
using System.Linq;
using Object = UnityEngine.Object;

[Serializable]
public class ColorModification
{
  public Color from;
  public Color to;
  public ColorModification()
  {
  }
}
