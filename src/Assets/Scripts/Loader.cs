/*
 * When Unity starts this component, Start passes control to UI.DoMainMenu.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Loader : MonoBehaviour {

    public Loader() { }

    public virtual void Start() {
        UI.DoMainMenu();
    }

}
