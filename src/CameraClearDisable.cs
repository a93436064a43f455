/*
 * Defines only an empty Start, so attaching it does no work.
 */
using UnityEngine;

public class CameraClearDisable : MonoBehaviour
{

    void Start()
    {
    }
}
