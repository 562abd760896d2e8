/*
 * Matches the camera to the current quality level. Each level picks a rendering path, and the
 * listed records swap material textures and shaders depending on whether the camera actually ends
 * up vertex-lit. Start resolves shader names once and then applies everything; OnQualityChanged
 * can be called again later to reapply. On disable every record goes back to its normal texture
 * and shader, since the edits are made on shared Material objects.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds one material plus the textures and shaders to use for normal and vertex-lit rendering; a
/// null texture or shader leaves that property as it is.
/// </summary>
[Serializable]
public class MaterialChangeRecord
{
	public Material material;
	public Texture normalMainTexture;
	public Texture vertexLitMainTexture;
	public string normalShaderName = null;
	public string vertexLitShaderName = null;
	public Shader normalShader;
	public Shader vertexLitShader;
	public bool notWhileHallicinating = false;
}

[Serializable]
public class QualityRenderMode : MonoBehaviour
{
	public RenderingPath ifFastest;
	public RenderingPath ifFast;
	public RenderingPath ifSimple;
	public RenderingPath ifGood;
	public RenderingPath ifBeautiful;
	public RenderingPath ifFantastic;
	public QualityLevel useOverlayAbove;
	public MaterialChangeRecord[] materialChanged;
	public MaterialChangeRecord[] materialChangedMobile;
	private FXAA3 fxaa;
	private SSAOEffect ssao;

	public QualityRenderMode (){
		ifFastest = RenderingPath.VertexLit;
		ifFast = RenderingPath.DeferredLighting;
		ifSimple = RenderingPath.DeferredLighting;
		ifGood = RenderingPath.DeferredLighting;
		ifBeautiful = RenderingPath.Forward;
		ifFantastic = RenderingPath.Forward;
		useOverlayAbove = QualityLevel.Beautiful;
	}
	
	    public  virtual void  Start (){
	    	fxaa = (FXAA3)UI.mainCamera.GetComponent(typeof(FXAA3));
	    	ssao = (SSAOEffect)UI.mainCamera.GetComponent(typeof(SSAOEffect));
	    	foreach (MaterialChangeRecord c in materialChanged){
	    		// A non-empty name replaces the inspector-assigned shader with the Shader.Find
	    		// result; an empty name keeps the assigned one.
	    		if (!String.IsNullOrEmpty(c.normalShaderName)) c.normalShader = Shader.Find(c.normalShaderName);
	    		if (!String.IsNullOrEmpty(c.vertexLitShaderName)) c.vertexLitShader = Shader.Find(c.vertexLitShaderName);
	    	}
	    	foreach (MaterialChangeRecord c in materialChangedMobile){
	    		if (!String.IsNullOrEmpty(c.normalShaderName)) c.normalShader = Shader.Find(c.normalShaderName);
	    		if (!String.IsNullOrEmpty(c.vertexLitShaderName)) c.vertexLitShader = Shader.Find(c.vertexLitShaderName);
	    	}
	    	OnQualityChanged();
	    }
	    
	    public virtual void OnQualityChanged (){
	    	var qualityLevel = QualitySettings.GetQualityLevel();
	    	// Quality levels other than these six leave the camera's rendering path as it was.
	    	if (qualityLevel==(int)QualityLevel.Fastest) camera.renderingPath = ifFastest;
	    	else if (qualityLevel==(int)QualityLevel.Fast) camera.renderingPath = ifFast;
	    	else if (qualityLevel==(int)QualityLevel.Simple) camera.renderingPath = ifSimple;
	    	else if (qualityLevel==(int)QualityLevel.Good) camera.renderingPath = ifGood;
	    	else if (qualityLevel==(int)QualityLevel.Beautiful) camera.renderingPath = ifBeautiful;
	    	else if (qualityLevel==(int)QualityLevel.Fantastic) camera.renderingPath = ifFantastic;
	    	// Runs after the path is set because it checks actualRenderingPath, which can differ
	    	// from the requested path.
	    	UpdateMaterials();
	    	QualitySettings.antiAliasing = UI.antiAliasingChoice ? 4 : 0;
	    }
	    
	    public  virtual void  OnDisable (){
	    	ChangeMaterials(false);
	    }

	    public virtual void UpdateMaterials (){
	    	ChangeMaterials(camera.actualRenderingPath==RenderingPath.VertexLit);
	    }
	    
	    public virtual void ChangeMaterials ( bool vertexlit  ){
	    	// On mobile the mobile records follow the general ones, so for a material listed in
	    	// both they are applied last and win.
	    	var mc = UI.mobile ? materialChanged.Concat(materialChangedMobile).ToArray() : materialChanged;
	    	foreach (MaterialChangeRecord mcr in mc){
	    		// Records flagged this way are skipped while the player's creature exists and is
	    		// hallucinating.
	    		if (mcr.notWhileHallicinating && !!Player.creature && Player.creature.hallucination.On()) continue;
	    		if (vertexlit){
	    			if (mcr.vertexLitMainTexture) mcr.material.mainTexture = mcr.vertexLitMainTexture;
	    			if (mcr.vertexLitShader) mcr.material.shader = mcr.vertexLitShader;
	    		}
	    		else {
	    			if (mcr.normalMainTexture) mcr.material.mainTexture = mcr.normalMainTexture;
	    			if (mcr.normalShader) mcr.material.shader = mcr.normalShader;
	    		}
	    	}
	    }
	    	    public  virtual void  Main (){}
}
