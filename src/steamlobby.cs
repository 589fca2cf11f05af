using System.Collections.Generic;
using UnityEngine;
using Mirror;
using Steamworks;
using TMPro;

/// <summary>
/// Steam lobbies for the Mirror game: hosting creates a public lobby and starts the host, the
/// browser lists lobbies, and joining one starts a client on the host address stored in it.
/// </summary>
public class steamlobby : MonoBehaviour
{
    public static steamlobby Instance;

    protected Callback<LobbyCreated_t> lobbyCreated;
    protected Callback<LobbyEnter_t> lobbyEntered;
    protected Callback<LobbyMatchList_t> lobbyList;
    protected Callback<LobbyDataUpdate_t> lobbyDataUpdated;

    public List<CSteamID> lobbyIDs = new List<CSteamID>();
    public TextMeshProUGUI loading;
    public bool joined;

    private const string HostAddressKey = "HostAddress";

    void Awake(){
        if (Instance == null){
            Instance = this;
        }
    }

    void Start(){
        if (!SteamManager.Initialized){
            return;
        }

        lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        lobbyList = Callback<LobbyMatchList_t>.Create(OnGetLobbyList);
        lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnGetLobbyData);
    }

    public void HostLobby(){
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, NetworkManager.singleton.maxConnections);
    }

    void OnLobbyCreated(LobbyCreated_t callback){
        if (callback.m_eResult != EResult.k_EResultOK){
            return;
        }

        NetworkManager.singleton.StartHost();

        // Clients connect through the host's Steam id, so it is stored with the lobby.
        CSteamID lobbyID = new CSteamID(callback.m_ulSteamIDLobby);
        SteamMatchmaking.SetLobbyData(lobbyID, HostAddressKey, SteamUser.GetSteamID().ToString());
        SteamMatchmaking.SetLobbyData(lobbyID, "name", SteamFriends.GetPersonaName() + "'s lobby");
    }

    public void GetLobbiesList(){
        lobbyIDs.Clear();
        SteamMatchmaking.RequestLobbyList();
    }

    void OnGetLobbyList(LobbyMatchList_t result){
        // The names are not in the list itself; each lobby's data arrives later in OnGetLobbyData.
        for (int i = 0; i < result.m_nLobbiesMatching; i++){
            CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);
            lobbyIDs.Add(lobbyID);
            SteamMatchmaking.RequestLobbyData(lobbyID);
        }
    }

    void OnGetLobbyData(LobbyDataUpdate_t result){
        LobbiesListManager.instance.DisplayLobbies(lobbyIDs, result);
    }

    public void JoinLobby(CSteamID lobbyID){
        SteamMatchmaking.JoinLobby(lobbyID);
    }

    /// <summary>
    /// The host enters its own lobby too, with its server already running, so only other members
    /// start a client.
    /// </summary>
    void OnLobbyEntered(LobbyEnter_t callback){
        joined = true;
        loading.enabled = false;

        if (NetworkServer.active){
            return;
        }

        NetworkManager.singleton.networkAddress = SteamMatchmaking.GetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), HostAddressKey);
        NetworkManager.singleton.StartClient();
    }
}
