using Photon.Pun;
using UnityEngine;

/// <summary>
/// The PlayerSpawner spawns the player when the level is started.
/// </summary>
public class PlayerSpawner : MonoBehaviour
{
    public GameObject playerPrefab;
    public Transform spawnPoint;

    void Start()
    {
        // Instantiate needs a live Photon room connection, otherwise no player is spawned.
        if (PhotonNetwork.IsConnectedAndReady)
        {
            // The prefab is looked up by this name through Photon, not through the playerPrefab
            // field.
            PhotonNetwork.Instantiate("playerPrefab", this.spawnPoint.position, this.spawnPoint.rotation, 0);
        }
    }
}
