/*
 * Sets its game object's active state on wake from UI.mobile: deactivate hides it on mobile, and
 * activate hides it everywhere else.
 */
using UnityEngine;
using System;

[System.Serializable]
public class IfMobile : MonoBehaviour {
    public bool deactivate;
    public bool activate;

    public IfMobile() {
        deactivate = true;
    }

    public virtual void Awake() {
        if (UI.mobile) {
            if (deactivate) gameObject.SetActive(false);
            if (activate) gameObject.SetActive(true);
        } else {
            if (activate) gameObject.SetActive(false);
            if (deactivate) gameObject.SetActive(true);
        }
    }

}
