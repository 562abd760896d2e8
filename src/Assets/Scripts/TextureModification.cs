/*
 * Serializable holder for two textures, stored in the from and to fields.
 */
using UnityEngine;
using System;
using System.Linq;
using Object = UnityEngine.Object;

[Serializable]
public class TextureModification
{
  public Texture2D from;
  public Texture2D to;
  public TextureModification()
  {
  }
}
