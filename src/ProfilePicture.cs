/*
 * Reads a Steam user's medium avatar as raw RGBA bytes, turns it into a vertically flipped
 * Texture2D and sets it as this object's Renderer main texture. The local player builds the avatar
 * in Start and sends it to the server, which stores it in a SyncVar whose change hook reapplies it
 * and also returns it to the owning client by target RPC.
 */
using UnityEngine;
using Steamworks;
using Mirror;

public class ProfilePicture : NetworkBehaviour
{
    public CSteamID userSteamID;
    [SyncVar(hook = nameof(OnAvatarChanged))]
    private Texture2D avatarTexture;

    void Start()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("Steam is not initialized.");
            return;
        }
        // A Nil ID falls back to the signed-in user's own ID, so an unassigned field shows the
        // local account's avatar.
        if (userSteamID == CSteamID.Nil) {
            userSteamID = SteamUser.GetSteamID();
            }
            
        if (isLocalPlayer) {
            avatarTexture = GetAvatar(userSteamID);
            CmdSetAvatar(avatarTexture); // Send avatar to server
        }

        // Non-local instances reach here with a texture only if the synced value was already set.
        if (avatarTexture != null)
        {
            ApplyAvatarToPlane(avatarTexture);
        }
        else
        {
            Debug.LogError("Failed to retrieve Steam avatar.");
        }
    }
    
    public static string GetFriendlyName(CSteamID id) {
        return SteamFriends.GetFriendPersonaName(id);
    }

    public static Texture2D GetAvatar(CSteamID id) {
        int avatarInt = SteamFriends.GetMediumFriendAvatar(id);
        Texture2D avatarTexture = null;

        if (SteamUtils.GetImageSize(avatarInt, out uint width, out uint height) && width > 0 && height > 0) {
            // Four bytes per pixel for RGBA; a 64 by 64 avatar needs 16384 bytes.
            byte[] avatarImage = new byte[width * height * 4];
            
            // Request the full size of the image's buffer
            SteamUtils.GetImageRGBA(avatarInt, avatarImage, (int)(width * height) * 4);

            avatarTexture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
            avatarTexture.LoadRawTextureData(avatarImage);
            // Returns a new texture, so the Apply call after it acts on the flipped copy.
            avatarTexture = FlipTextureVertically(avatarTexture);
            avatarTexture.Apply();
        } else {
            Debug.LogError("Avatar size is invalid or not retrieved.");
        }

        return avatarTexture;
    }

    private static Texture2D FlipTextureVertically(Texture2D texture)
    {
        Texture2D flippedTexture = new Texture2D(texture.width, texture.height, texture.format, texture.mipmapCount > 1);
        Color[] pixels = texture.GetPixels();
        Color[] flippedPixels = new Color[pixels.Length];
        int width = texture.width;
        int height = texture.height;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Row y moves to row height - y - 1: with height 4, row 0 goes to row 3 and row 3
                // to row 0, while columns stay put.
                flippedPixels[(height - y - 1) * width + x] = pixels[y * width + x];
            }
        }
        
        flippedTexture.SetPixels(flippedPixels);

        flippedTexture.Apply();

        return flippedTexture;
    }
    
    private void ApplyAvatarToPlane(Texture2D avatarTexture)
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.material.mainTexture = avatarTexture;
        }
        else
        {
            Debug.LogError("Renderer not found on the Plane.");
        }
    }

    [Command]
    private void CmdSetAvatar(Texture2D avatar) {
        avatarTexture = avatar; // Update SyncVar, which will sync to all clients
        
        TargetSetAvatar(avatarTexture); // This will only update the avatar for the target client
    }

    [TargetRpc]
    private void TargetSetAvatar(Texture2D avatar)
    {
        if (isLocalPlayer) {
            avatarTexture = avatar;
            ApplyAvatarToPlane(avatarTexture);
        }
    }

    /// <summary>
    /// Called on a change of the synced texture; applies the new one without checking for null.
    /// </summary>
    private void OnAvatarChanged(Texture2D oldAvatar, Texture2D newAvatar)
    {
        ApplyAvatarToPlane(newAvatar);
    }
}
