/*
 * At start, turns off this object's AudioListener and destroys the prediction marker on other
 * players' copies, keeping both only on the local player's copy.
 */
using UnityEngine;
using Mirror;

public class audiolistenersetup : NetworkBehaviour
{
    public GameObject predictionPoint;

    void Start()
    {
        Debug.Log("isLocalPlayer: " + isLocalPlayer);
        if (!isLocalPlayer)
        {
            GetComponent<AudioListener>().enabled = false;
            Destroy(predictionPoint);
        }
    }
}
