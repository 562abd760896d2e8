/*
 * Grabs full-screen frames into a Texture2D on request. SetCaptureVideo turns capture on or off on
 * the single instance. While it is on, a coroutine reads the screen at the end of a frame whenever
 * no frame is waiting. TakeVideoFrame hands that frame to the caller and clears the slot, which
 * lets the next frame be captured. Update records the screen size in static fields and deactivates
 * the object whenever capture is off.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class VideoCapture : MonoBehaviour
{
	private static VideoCapture instance;
	// If it isn't there, then we consider the width/height to be 1 - so any calculations like aspect ratio still still
	// work fine - handy in case of errors in user-written scripts.
	public static int gameScreenWidth = 1;
	public static int gameScreenHeight = 1;
	Texture2D capturedFrame;
	static bool captureVideo;

	public virtual void Awake(){
		instance = this;
	}

	public virtual void Update(){
		gameScreenWidth = Screen.width;
		gameScreenHeight = Screen.height;
		if (!captureVideo) gameObject.SetActive(false);
	}

	public static string SetCaptureVideo(bool on){
		// Returns an empty string on success or when nothing changes, and an error message
		// otherwise.
		if (captureVideo == on) return string.Empty;
		if (!instance) return "No VideoCapture object in hierarchy.";
		instance.StopCoroutine("CaptureVideo");
		captureVideo = on;
		instance.gameObject.SetActive(on);
		if (on) instance.StartCaptureVideo();
		return string.Empty;
	}

	public static Texture2D TakeVideoFrame(){
		if (!instance) return null;
		var ret = instance.capturedFrame;
		instance.capturedFrame = null;
		return ret;
	}

	public static int HeightForWidth(int w){
		// Keeps the screen's aspect ratio: on a 1920x1080 screen, a width of 320 gives 180.
		return w * gameScreenHeight / gameScreenWidth;
	}

	public static int GameScreenWidth() {
		return gameScreenWidth;
	}

	/// <summary>
	/// The caller owns the returned texture; a frame whose width differs is scaled down, and the
	/// original is destroyed.
	/// </summary>
	public static Texture2D TakeVideoFrame(int width){
		if (!instance) return null;
		var ret = instance.capturedFrame;
		instance.capturedFrame = null;
		if (!ret || ret.width == width) return ret; // nothing to do
		// render to small texture
		var prev = RenderTexture.active;
		var small = new RenderTexture(width, HeightForWidth(width), 0);
		Graphics.Blit(ret, small);
		Object.Destroy(ret);
		ret = new Texture2D (small.width, small.height, TextureFormat.RGB24, false);
		// Graphics.Blit left `small` as the active render texture, so ReadPixels reads the scaled
		// image; afterwards the previous target is restored.
		ret.ReadPixels(new Rect(0, 0, small.width, small.height), 0, 0, false);
		RenderTexture.active = prev;
		Object.Destroy(small);
		return ret;
	}

	void StartCaptureVideo(){
		StartCoroutine(CaptureVideo());
	}

	IEnumerator CaptureVideo(){
		while (Application.isPlaying){
			if (!capturedFrame){
				// The screen can only be read after rendering finishes, so the capture waits for
				// the end of the frame.
				yield return new WaitForEndOfFrame();
				var width = Screen.width;
				var height = Screen.height;
				var tex = new Texture2D (width, height, TextureFormat.RGB24, false);
				tex.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
				tex.Apply();
				capturedFrame = tex;
			}else yield return null;
		}
	}
}
