/*
 * Drives the Steam lobby browser screen. Opening it hides the main buttons and the multiplayer
 * canvas, shows the menu and asks the steamlobby singleton for the lobby list. Each time lobby
 * data comes back, DisplayLobbies gets the requested ids and the update. It adds a row only for
 * the lobby that update describes. Created rows are kept in listOfLobbies so that the back button
 * can destroy them all when it closes the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using UnityEngine.UI;

public class LobbiesListManager : MonoBehaviour
{
    //vars
    public static LobbiesListManager instance;

    public GameObject lobbiesMenu;
    public Button backButton;
    public GameObject lobbyDataItemPrefab;
    public Canvas multiplayerUI;
    public GameObject lobbyListContent;
    public GameObject lobbiesButton;
    public GameObject hostButton;

    public List<GameObject> listOfLobbies = new List<GameObject>();

    void Awake(){
        // The first instance becomes the shared one; later ones are not assigned but are not
        // removed either.
        if (instance == null){
            instance = this;
        }
    }

    void Start(){
        // Going back shows the lobbies button again but leaves the host button hidden.
        backButton.onClick.AddListener(() => {
            lobbiesMenu.SetActive(false);
            multiplayerUI.enabled = true;
            lobbiesButton.SetActive(true);

            DestroyLobbies();
        });
    }

    public void GetListOfLobbies(){
        lobbiesButton.SetActive(false);
        hostButton.SetActive(false);
        lobbiesMenu.SetActive(true);
        multiplayerUI.enabled = false;

        steamlobby.Instance.GetLobbiesList();
    }

    public void DisplayLobbies(List<CSteamID> lobbyIds, LobbyDataUpdate_t result){
        for (int i = 0; i < lobbyIds.Count; i++){
            // Only the lobby named in this data update gets a row; a repeated update for the same
            // lobby adds another one.
            if (lobbyIds[i].m_SteamID == result.m_ulSteamIDLobby){
                GameObject createdItem = Instantiate(lobbyDataItemPrefab);

                createdItem.GetComponent<LobbyDataEntry>().lobbyId = lobbyIds[i];

                // Reads the "name" metadata key; a lobby without one gives an empty string, which
                // SetLobbyData replaces.
                createdItem.GetComponent<LobbyDataEntry>().lobbyName = SteamMatchmaking.GetLobbyData(lobbyIds[i], "name");

                createdItem.GetComponent<LobbyDataEntry>().SetLobbyData();

                createdItem.transform.SetParent(lobbyListContent.transform);
                // Resets the scale after parenting so each row keeps the prefab's size inside the
                // list.
                createdItem.transform.localScale = Vector3.one;

                listOfLobbies.Add(createdItem);
            }

        }

    }

    public void DestroyLobbies(){
        foreach (GameObject entry in listOfLobbies){
            Destroy(entry);
        }
        // Clearing after destroying lets the next listing start from an empty list.
        listOfLobbies.Clear();
    }

}
