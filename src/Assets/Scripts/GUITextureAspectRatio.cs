/*
 * Keeps a GUITexture from looking stretched by recomputing its vertical scale from its horizontal
 * scale every frame, in the editor too.
 */
using System;
using UnityEngine;

[Serializable]
[ExecuteInEditMode]
public class GUITextureAspectRatio : MonoBehaviour
{
		public float pixelAspectRatio;

		public GUITextureAspectRatio (){
			pixelAspectRatio = 1;
		}

		 public  virtual void  Update (){
     	// Height = width scale × texture h/w × pixel ratio × screen w/h. For example, 0.5 ×
     	// 128/256 × 1 × 1920/1080 ≈ 0.44; a screen height of zero counts as 1.
     	float s = transform.localScale.x * 
     		guiTexture.texture.height/guiTexture.texture.width
     		*pixelAspectRatio*Screen.width/(Screen.height>0?Screen.height:1);
     		Vector3 sc = transform.localScale;
     		sc.y = s;
     		transform.localScale = sc;
     	}
     	    public  virtual void  Main (){}
}
