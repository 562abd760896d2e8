/*
 * On Start, strips transform curves from every clip of every Animation under this object,
 * including inactive ones, then by default destroys its own game object.
 */
using System;
using UnityEngine;

[Serializable]
public class RemoveAnimationCurves : MonoBehaviour
{
     public bool removeScale = true;
     public string[] removeLocationInAllBut = new string[]{"Armature", "Body", "Bone*"};
     public bool destroyAfterwards = true;
     
     public  virtual void  Start (){
     	var ans = GetComponentsInChildren<Animation>(true);
     	foreach (var a in ans){
     		foreach (AnimationState aState in a){
     			var clip = aState.clip;
     			// Only the children are walked, so curves on the Animation's own transform (empty
     			// path) are left untouched.
     			foreach (Transform c in a.transform){
	     			ClearCurves(clip, c, "");
	     		}
	     	}
	     }
     	if (destroyAfterwards) Destroy(gameObject);
     }
     
     private  void  ClearCurves ( UnityEngine.AnimationClip clip ,  Transform t ,  string path  ){
     	// Builds the path relative to the Animation; for example, Armature then Hips gives
     	// "Armature/Hips". Setting a null curve removes it.
     	if (path!="") path += "/";
     	path += t.name;
     	if (removeScale) clip.SetCurve(path, typeof(Transform), "localScale", null);
     	var found = true;
     	foreach (String p in removeLocationInAllBut){
     		// An entry matches by exact name, or as a prefix when it ends in '*'; "Bone*" keeps
     		// the position curves on "Bone.001".
     		if (p==t.name || p[p.Length-1]=='*' && t.name.StartsWith(p.Substring(0, p.Length-1))){
     			found = false;
     			break;
     		}
     	}
     	if (found){
     		clip.SetCurve(path, typeof(Transform), "localPosition", null);
     	}
     	foreach(Transform c in t.transform){
     		ClearCurves(clip,c,path);
     	}
     }
     	    public  virtual void  Main (){}
}
