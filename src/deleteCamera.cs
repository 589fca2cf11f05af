/*
 * At start, turns off the Camera on every copy except the local player's.
 */
using UnityEngine;
using Mirror;

public class deleteCamera : NetworkBehaviour
{
   void Start()
    {
        if (!isLocalPlayer)
        {
            GetComponent<Camera>().enabled = false;
        }
    }
}
