using Mirror;
using TMPro;
using UnityEngine;

public class NameTag : NetworkBehaviour
{
    public TextMeshPro textMeshPro;
    /// <summary>
    /// The hook fires on clients when the server changes the value, so the label follows the synced
    /// name rather than being set directly.
    /// </summary>
    [SyncVar(hook = nameof(OnUsernameChanged))] public string playerUsername;

    void Start()
    {
        // Only the owning client sends its own persona name, and only when Steam is initialised,
        // so other players never overwrite this one's name.
        if (SteamManager.Initialized && isLocalPlayer) {
            var playerName = Steamworks.SteamFriends.GetPersonaName();
            CmdSetUsername(playerName);
        }
    }

    void Update()
    {
        // The local player's own tag is left unrotated, since it is not meant to face that
        // player's camera.
        if (isLocalPlayer)
        {
            return;
        }

        Camera mainCamera = Camera.main;

        // Check if the main camera exists
        if (mainCamera != null)
        {
            // Compute a rotation that always points forward, ignoring the camera's rotation
            Quaternion lookRotation = Quaternion.LookRotation(transform.position - mainCamera.transform.position);
            // Zeroing x and z keeps only the yaw part of the quaternion, so the label turns to
            // face the camera but stays upright.
            lookRotation.x = 0; // Ignore rotation around the x-axis
            lookRotation.z = 0; // Ignore rotation around the z-axis

            // Apply the computed rotation
            textMeshPro.transform.rotation = lookRotation;
        }
    }

    private void OnUsernameChanged(string oldUsername, string newUsername)
    {
        this.textMeshPro.text = newUsername;
    }

    [Command]
    void CmdSetUsername(string username)
    {
        this.playerUsername = username;

    }
}
