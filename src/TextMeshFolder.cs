/*
 * Re-folds the text mesh, also in the editor, whenever its text or pixel width changes, passing
 * cached copies and the line limit to Util.SetTextMeshFoldedText.
 */
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]
public class TextMeshFolder : MonoBehaviour {

	public string text;
	public float pixelWidth = 100;
	public int maxLines = 3;
	private string _text;
	private float _pixelWidth;
	
	public virtual void Start() {
		Update();
	}

	public virtual void Update() {
		// maxLines is not tracked, so changing it alone does not trigger a re-fold.
		if (this.text != _text || _pixelWidth != this.pixelWidth) {
			_text = this.text;
			_pixelWidth = this.pixelWidth;
			Recalculate();
		}
	}
	
	private void Recalculate() {
		Util.SetTextMeshFoldedText(this, _pixelWidth, _text, maxLines);
	}

	public void Main() {
		
	}
}
