/*
 * Runs the Photon matchmaking flow before the game scene. Start connects with the region fixed to
 * "us" unless already connected. Reaching the master server sets a flag and joins the lobby, and
 * losing the connection clears that flag. Create, join and random-join requests are refused
 * without the flag, and the first two also need a non-empty trimmed name from their input field.
 * Joining a room loads "gameScene". A random join that finds no room falls through to CreateRoom,
 * using the create field's name.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using TMPro;

public class gameManager : MonoBehaviourPunCallbacks
{
    public TMP_InputField input_Create, input_Join;

    private bool isConnectedToMaster = false;

    void Start(){
        if (!PhotonNetwork.IsConnected){
            Debug.Log("🔄 Connecting to Photon...");
            // The region is set before connecting so that the settings-based connect uses it.
            PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "us";
            PhotonNetwork.ConnectUsingSettings();
        } else{
            Debug.Log("✅ Already connected to Photon.");
        }
    }

    public override void OnConnectedToMaster(){
        Debug.Log("✅ Connected to Master Server!");
        // This flag is what CreateRoom, JoinRoom and JoinRandomRoom check before making any
        // request.
        isConnectedToMaster = true;
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby(){
        Debug.Log("🏠 Joined Lobby. Now you can create or join a room.");
    }

    public override void OnDisconnected(DisconnectCause cause){
        Debug.LogError("❌ Disconnected from Photon: " + cause);
        isConnectedToMaster = false;
    }

    public void CreateRoom(){
        if (!isConnectedToMaster){
            Debug.LogError("❌ Cannot create room. Not connected to Master Server.");
            return;
        }

        // Trimming means a name of only spaces becomes empty and is refused.
        string roomName = input_Create.text.Trim();
        if (!string.IsNullOrEmpty(roomName)){
            PhotonNetwork.CreateRoom(roomName);
            Debug.Log("🚪 Creating Room: " + roomName);
        } else{
            Debug.LogError("❌ Room name cannot be empty!");
        }
    }

    public void JoinRoom(){
        if (!isConnectedToMaster){
            Debug.LogError("❌ Cannot join room. Not connected to Master Server.");
            return;
        }

        string roomName = input_Join.text.Trim();
        if (!string.IsNullOrEmpty(roomName)){
           PhotonNetwork.JoinRoom(roomName);
            Debug.Log("🔗 Joining Room: " + roomName);
        } else{
            Debug.LogError("❌ Room name cannot be empty!");
        }
    }

    public void JoinRandomRoom(){
        if (!isConnectedToMaster){
            Debug.LogError("❌ Cannot join room. Not connected to Master Server.");
            return;
        }

        Debug.Log("🔄 Attempting to join a random room...");
        PhotonNetwork.JoinRandomRoom();
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("🎮 Joined Room: " + PhotonNetwork.CurrentRoom.Name);
        // Runs when a room is entered, including rooms this client has just created.
        PhotonNetwork.LoadLevel("gameScene");
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        // A failed random join arrives here through OnJoinRandomFailed; creating then takes its
        // name from input_Create, so an empty create field only logs an error.
        if (returnCode == ErrorCode.NoRandomMatchFound) {
            Debug.LogWarning("⚠️ No available rooms. Creating a room...");

            CreateRoom();
        } else {
            Debug.LogError("❌ Failed to join room: " + message);
        }
    }
    
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        // Random-join failures share the same handling as named joins.
        OnJoinRoomFailed(returnCode, message);
    }

    public override void OnCreateRoomFailed(short returnCode, string message) {
        Debug.LogError("❌ Failed to create room: " + message);
    }
}
