/*
 * Loops lightning on the title screen while the main menu is shown. Each round walks a random path
 * through effectPositions until zapRange is used up and draws it as offset-vertex line segments.
 * It puts a light at each joint and the sound at the first one, then waits and destroys the line
 * and lights after random delays.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LightningTitle : MonoBehaviour {
  public float zapRange;
  public LineRenderer visualEffectPrefab;
  public Transform lightPrefab;
  public Transform soundSource;
  public float waitMin;
  public float waitMax;
  public float persistTime;
  public Transform[] effectPositions;
  public LightningTitle() {
    zapRange = 10f;
    waitMin = 0.2f;
    waitMax = 1.2f;
    persistTime = 0.1f;
    effectPositions = new Transform[0];
  }
  public virtual void Main() {}
  public virtual IEnumerator Start() {
    for (;;) {
      // Outside the main menu, the sound stays muted and the coroutine waits a frame at a time.
      while (UI.mode != UIMode.Menus || UI.menu != Menu.Main) {
	soundSource.audio.volume = 0;
	yield return null;
      }
      soundSource.audio.volume = 1;
      var range = zapRange;
      var effectPoints = new Vector3[]{transform.position};
      int[] used = new int[0];
      var last = transform.position;
      while (range > 0) {
	int p = Random.Range(0, effectPositions.Length), np;
	var e = effectPositions[p].position;
	var edist = float.PositiveInfinity;
	// Of up to nine random picks, keeps the unused one nearest to last, which stays at this
	// object's position. If none qualifies, the first pick p is kept even if it was already used.
	for (int attempt = 1; attempt < 10; attempt++) {
	  np = Random.Range(0, effectPositions.Length);
	  var ne = effectPositions[np].position;
	  if (System.Array.IndexOf(used, np) >= 0) continue;
	  if ((ne - last).sqrMagnitude >= edist) continue;
	  e = ne;
	  p = np;
	  edist = (ne - last).sqrMagnitude;
	}
	effectPoints = (Vector3[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(Vector3), effectPoints, new Vector3[]{
	    e
	  });
	used = (int[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(int), used, new int[]{p});
	// Length is measured from the previous point, so the final hop can overshoot zapRange.
	range -= (effectPoints[effectPoints.Length - 2] - e).magnitude;
      }

      var veo = (GameObject)MonoBehaviour.Instantiate(visualEffectPrefab.gameObject, transform.position, Quaternion.identity);
      veo.transform.parent = transform;
      var lr = veo.GetComponent<LineRenderer>();
      lr.SetVertexCount(effectPoints.Length * 2 - 2);
      var lights = new GameObject[0];
      for (int i = 0; i < effectPoints.Length - 1; i++) {
	lr.SetPosition(i * 2, effectPoints[i]);
	lr.SetPosition(i * 2 + 1, (effectPoints[i] + effectPoints[i + 1] * 20) / 21);	
	var lo = (GameObject)MonoBehaviour.Instantiate(lightPrefab.gameObject, effectPoints[i + 1], Quaternion.identity);	
	lights = (GameObject[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(GameObject), lights, new GameObject[]{lo});	
      }
      soundSource.position = effectPoints[1];
      yield return new WaitForSeconds(Random.Range(waitMin, waitMax));
      // The line and each light live for a random fraction of persistTime.
      Destroy(veo, Random.value * persistTime);
      foreach (var l in lights)
	Destroy(l, Random.value * persistTime);
    }
  }
}
