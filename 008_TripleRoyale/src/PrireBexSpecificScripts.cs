/*
 * Declares a Unity component whose Awake hook does nothing.
 */
using UnityEngine;


public class PrireBexSpecificScripts : MonoBehaviour {
    private void Awake() { }
}
