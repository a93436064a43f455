/*
 * Defines a MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class TapjoyEventHandler : MonoBehaviour {
    void Start()
    {
    }

    void Update()
    {
    }
}
