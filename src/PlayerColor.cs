using Mirror;
using UnityEngine;

public class PlayerColor : NetworkBehaviour
{
    public ObjectStatus tagged;
    Color playerColor;
    public Color randomColor;
    public Material highlightMaterial;

    void Start() 
    {
        if(isLocalPlayer) {
            // Each channel is drawn from 0 to 1, so any RGB colour can come up, with alpha fixed
            // at 1.
            playerColor = new Color(Random.value, Random.value, Random.value);
            randomColor = playerColor;
            CmdSetColor(playerColor.r, playerColor.g, playerColor.b);
        }

    }

    private void Update()
    {
        // Only the owning client pushes its highlight colour, and it sends a command every frame.
        if (!isLocalPlayer) return;
        
        highlightMaterial.color = playerColor;
        CmdSyncHightlightMaterialColor(playerColor.r, playerColor.g, playerColor.b);
    }

    [Command]
    public void CmdSetColor(float r, float g, float b)
    {
        // Check if the player is tagged before setting the color
        if (tagged.tagged)
        {
            return; // Exit the method if the player is tagged
        }


        playerColor = new Color(r, g, b);
        SetColorClient(r, g, b); // Update color on all clients
    }
    [ClientRpc]
    void SetColorClient(float r, float g, float b)
    {
        // Clients check the tagged state again, in case their synced value already marks the
        // player as infected.
        if (tagged.tagged)
        {
            return; // Exit the method if the player is tagged
        }

        GetComponent<SkinnedMeshRenderer>().material.color = new Color(r, g, b);
    }
    public void ChangeColorFromUI(float r, float g, float b)
    {
        // This returns early on the client too, so a tagged player sends no command.
        if (tagged.tagged)
        {
            return; // Exit the method if the player is tagged
        }
        CmdSetColor(r, g, b); // Call Command to update color on server and sync to clients
    }

    [Command]
    public void CmdSyncHightlightMaterialColor(float r, float g, float b)
    {
        if (tagged.tagged)
        {
            return; // Exit the method if the player is tagged
        }
        RpcSyncHightlightMaterialColor(r, g, b);
    }

    [ClientRpc]
    public void RpcSyncHightlightMaterialColor(float r, float g, float b)
    {
        if (tagged.tagged)
        {
            return; // Exit the method if the player is tagged
        }
        if (highlightMaterial != null)
        {
            highlightMaterial.color = new Color(r, g, b);
        }
    }
}
