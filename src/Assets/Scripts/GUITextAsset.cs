/*
 * Appends the assigned text asset's contents to the sibling GUIText's existing text when the
 * object wakes.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(GUIText))]
public class GUITextAsset : MonoBehaviour
{
		public TextAsset textAsset;
		    public  virtual void  Awake (){
		     	GUIText guiText = GetComponent<GUIText>();
		     	guiText.text = guiText.text + textAsset.text;
		     }
		     public  virtual void  Main (){}
}
