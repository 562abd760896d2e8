/*
 * On each enable, compares UI.supplier with the configured supplier and sets the object's active
 * state: deactivate hides it on a match, and activate hides it otherwise.
 */
using UnityEngine;
using System;

[System.Serializable]
public class IfSupplier : MonoBehaviour {
    public string supplier;
    public bool deactivate;
    public bool activate;

    public IfSupplier() {
        supplier = "Desura";
        deactivate = true;
    }

    public virtual void OnEnable() {
        if (UI.supplier == supplier) {
            if (deactivate) gameObject.SetActive(false);
            if (activate) gameObject.SetActive(true);
        } else {
            if (activate) gameObject.SetActive(false);
            if (deactivate) gameObject.SetActive(true);
        }
    }

}
