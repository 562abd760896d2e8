/*
 * Start-room object that destroys any earlier kept instance, on non-mobile builds keeps itself
 * across scene loads, and moves the main camera to its position plus initialCameraPosition.
 */
using UnityEngine;

[System.Serializable]
public class StartRoomDummy : MonoBehaviour {
    public static GameObject persistentGameObject;
    public Vector3 initialCameraPosition = new Vector3(2,-2,8);
    public virtual void Start () {
        // Destroying the stored copy first stops instances piling up across loads.
        if (persistentGameObject) {
            Destroy(persistentGameObject);
        }
        if (!UI.mobile) {
            persistentGameObject = gameObject;
            DontDestroyOnLoad(gameObject);
        }
        var smoother = Camera.main.GetComponent(typeof(SmoothMover)) as SmoothMover;
        smoother.MoveTo(transform.position+initialCameraPosition);
    }
}
