/*
 * One row of the lobby list. It shows the lobby's name and on join hands its id to steamlobby,
 * hides the lobby menu and turns on the loading display.
 */
using UnityEngine;
using Steamworks;
using TMPro;

public class LobbyDataEntry : MonoBehaviour
{
    public static LobbyDataEntry instance;

    public CSteamID lobbyId;
    public string lobbyName;
    public TMP_Text LobbyNameText;

    public void SetLobbyData(){
        // An empty name is shown as "Unnamed Lobby" rather than a blank row.
        if (lobbyName == ""){
            lobbyName = "Unnamed Lobby";
        }

        LobbyNameText.text = lobbyName;
    }

    public void JoinLobby(){
        steamlobby.Instance.JoinLobby(lobbyId);
        LobbiesListManager.instance.lobbiesMenu.SetActive(false);

        steamlobby.Instance.loading.enabled = true;
    }
}
