/*
 * Shows the liquid in a bottle by switching between child objects named "Contents0" to
 * "Contents105", one for each 15 degrees of tilt. Only the child matching the bottle's current
 * tilt is active, and it is turned 5 degrees per update to track level. On mobile the tilted
 * children are destroyed and this component removes itself.
 */
using UnityEngine;

public class PotionContentsLevel : MonoBehaviour
{
	private GameObject[] contents;
	private int current = -1;
	private int ang;
	
	public void Awake()
	{
		if (UI.mobile) {
			// The loop covers 15 to 105, which leaves Contents0 as the only remaining child.
			for (var i = 15; i <= 15*7; i += 15) {
				var g = transform.Find("Contents" + i).gameObject;
				DestroyImmediate(g);
			}
			Destroy(this);
		}
	}

	public void Start()
	{
		current = 0;
		contents = new GameObject[7+1];
		for (var i = 0; i <= 15*7; i += 15) {
			var t = transform.Find("Contents" + i);
			if (t != null) {
				var g = t.gameObject;
				// Slots 0–7 follow the angle divided by 15, and only slot 0 starts visible.
				contents[i/15] = g;
				if (i != 0)
					g.SetActive(false);
			}
		}
	}

	public void OnEnable()
	{
		// Setting current to −1 makes UpdateLevel hide every part and choose again.
		current = -1;
	}

	public void Update()
	{
		if (!rigidbody.IsSleeping())  UpdateLevel();
	}
	
	public void UpdateLevel()
	{
		// Show the appropriate part of the bottle.

		if (current < 0) {
			foreach (var content in contents)
				content.SetActive(false);
		}

		// The tilt is clamped to 0–106, so b stays within 0–7. For example, a 40° tilt gives b =
		// 2, which is Contents30.
		var a = Mathf.Clamp(Vector3.Angle(transform.up, Vector3.up), 0, 7*15 + 1);
	    var b = (int)(a / 15);
	    if (b != current) {
	    	if (current >= 0)
	    		contents[current].SetActive(false);
	    	current = b;
    		contents[current].SetActive(true);
    	}

    	// Rotate the currently shown part to keep level.  

    	var c = Quaternion.AngleAxis(-b*15, Vector3.forward) * Vector3.up;  	
    	var d = default(Quaternion);
    	d.eulerAngles = new Vector3(270, 0, ang +  5);
    	var e = default(Quaternion);
    	e.eulerAngles = new Vector3(270, 0, ang -  5);
    	var f = Vector3.Angle(transform.rotation * d * c, Vector3.up);
    	var g = Vector3.Angle(transform.rotation * e * c, Vector3.up);

		// ang is tried at +5 and −5 by measuring how far each leaves the part's tilted up vector
		// from world up, then moves 5 degrees based on that comparison. ang persists across frames
		// and part switches.
		if (f <= g) ang -= 5; else ang += 5;
	    var rotation = contents[current].transform.localRotation;
	    rotation.eulerAngles = new Vector3(270, 0, ang);
	    contents[current].transform.localRotation = rotation;
	
	}
}
