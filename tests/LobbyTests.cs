/*
 * Drives the menu and lobby scene through Do scripts of clicks, typed text and frame counts, then
 * checks components found by path and the captured log text. Two flows are covered. One is the
 * Steam lobby browser, whose lobbies are files in the folder named by STEAM_LOBBIES_DIR. The other
 * is the Photon room flow, whose rooms are files under PHOTON_ROOMS_DIR in the stub. Each instance
 * takes a fresh GUID-based name that serves both as its own lobby subfolder and as its room name,
 * so lobbies or rooms left by other tests or copies do not collide with it.
 */
using System;
using System.IO;
using Mirror;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests : SceneTest
{
    /// <summary>
    /// Unique per test instance: the stub reports a create failure when a room file of the same
    /// name already exists, so a fixed name could clash with a room another test or copy left
    /// behind.
    /// </summary>
    readonly string lobbies, room = "room" + Guid.NewGuid();

    // A lobby folder of this test's own, so the browser lists only what it makes.
    public LobbyTests()
    {
        // GetEnvironmentVariable gives null when STEAM_LOBBIES_DIR is unset, and Path.Combine then
        // throws, so the variable must be set before this class is built; setting it afterwards
        // makes every later read in this process see the nested folder.
        lobbies = Path.Combine(Environment.GetEnvironmentVariable("STEAM_LOBBIES_DIR"), room);
        Environment.SetEnvironmentVariable("STEAM_LOBBIES_DIR", lobbies);
        Directory.CreateDirectory(lobbies);
    }

    [Fact]
    public void HostingCreatesANamedLobbyThatTheBrowserListsAndJoins()
    {
        Do("frames 2\nclick StartButton\nclick CreateButton\nclick HostButton\nframes 3");
        Assert.True(Get<NetworkIdentity>("Player[connId=0]").isLocalPlayer);
        Assert.Same(Get<Camera>(Body + "/Camera"), Get<mainMenu>("MainMenu").playerCamera);
        // The lobby list is requested by code rather than through the menu, then given two frames
        // to fill in before the single entry is read.
        Get<LobbiesListManager>("LobbiesListManager").GetListOfLobbies();
        Do("frames 2");
        var entry = Assert.Single(Get<LobbiesListManager>("LobbiesListManager").listOfLobbies);
        Assert.Equal("Tester's lobby", entry.GetComponent<TMP_Text>().text);
        Do("click LobbyEntry(Clone)");
        Assert.False(Find("LobbiesMenu").activeSelf);
        // Right after the click the loading text shows, and one frame later it is hidden and the
        // lobby counts as joined.
        Assert.True(Get<TMP_Text>("Loading").enabled);
        Do("frames 1");
        Assert.False(Get<TMP_Text>("Loading").enabled);
        Assert.True(Get<steamlobby>("SteamLobby").joined);
    }

    [Fact]
    public void UnnamedLobbyShowsPlaceholderBackDestroysEntriesAndJoiningStartsTheClient()
    {
        // A lobby file holding only a host address and no name, so its entry falls back to the
        // placeholder text.
        File.WriteAllText(Path.Combine(lobbies, "777"), "HostAddress=host777\n");
        Do("frames 2\nclick StartButton\nclick JoinButton\nclick LobbiesButton\nframes 2");
        var entry = Find("LobbyEntry(Clone)");
        Assert.Equal("Unnamed Lobby", entry.GetComponent<TMP_Text>().text);
        Do("click LobbiesBackButton\nframes 1");
        // Assert.Null would fail here, because the C# reference is still set; only Unity's
        // overloaded == reports a destroyed object as null.
        Assert.True(entry == null);
        Assert.Empty(Get<LobbiesListManager>("LobbiesListManager").listOfLobbies);
        Assert.False(Find("LobbiesMenu").activeSelf);
        Do("click LobbiesButton\nframes 2\nclick LobbyEntry(Clone)\nframes 2");
        // Joining copies the lobby's HostAddress into the network address and starts only a
        // client, which still gets the local player as connection 0.
        Assert.Equal("host777", NetworkManager.singleton.networkAddress);
        Assert.True(NetworkClient.isConnected && !NetworkServer.active);
        Assert.True(Get<NetworkIdentity>("Player[connId=0]").isLocalPlayer);
    }

    [Fact]
    public void CreatingARoomJoinsItAndLoadsTheGameScene()
    {
        // The first three frames let the stub's queued connect and lobby callbacks run, since each
        // callback arrives only after the frame that follows its request.
        Do($"frames 3\ntype RoomCreateInput {room}\nclick CreateRoomButton\nframes 2");
        Assert.Contains("Joined Lobby", log.ToString());
        Assert.Equal(room, PhotonNetwork.CurrentRoom.Name);
        Assert.Equal("gameScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AnotherCopysRoomIsJoinedByNameOrAtRandom()
    {
        // PHOTON_ROOMS_DIR must be set or Path.Combine throws; the file is written directly as if
        // another copy made the room, and the stub deletes at exit only rooms it created itself,
        // so the test deletes this one.
        string name = room + "b", file = Path.Combine(Environment.GetEnvironmentVariable("PHOTON_ROOMS_DIR"), name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "");
        Do($"frames 3\ntype RoomJoinInput {name}\nclick JoinRoomButton\nframes 1");
        Assert.Equal(name, PhotonNetwork.CurrentRoom.Name);
        // Join random takes the first room file in ordinal name order, which may be some other
        // room in the shared folder, so only the number of joins is checked afterwards.
        Do("click JoinRandomButton\nframes 1");
        File.Delete(file);
        // Two joins split the log into three pieces on the marker, giving a count of 2.
        Assert.Equal(2, log.ToString().Split("Joined Room: ").Length - 1);
    }

    [Fact]
    public void JoinRandomWithNoRoomOpenCreatesTheNamedRoom()
    {
        // A fresh subfolder holds no room files (the stub creates the folder on first use), so
        // join random fails with NoRandomMatchFound and the game falls back to creating a room,
        // which an empty name refuses.
        Environment.SetEnvironmentVariable("PHOTON_ROOMS_DIR", Path.Combine(Environment.GetEnvironmentVariable("PHOTON_ROOMS_DIR"), room));
        Do("frames 3\nclick JoinRandomButton\nframes 1");
        Assert.Contains("No available rooms. Creating a room...", log.ToString());
        Assert.Contains("Room name cannot be empty!", log.ToString());
        Assert.Null(PhotonNetwork.CurrentRoom);
        // With a name typed, the same fallback creates and joins that room.
        Do($"type RoomCreateInput {room}\nclick JoinRandomButton\nframes 2");
        Assert.Equal(room, PhotonNetwork.CurrentRoom.Name);
        Assert.Contains("Joined Room: " + room, log.ToString());
    }

    [Fact]
    public void RoomErrorsAreLogged()
    {
        // The first two clicks come before any frame, while the stub has not yet marked the client
        // connected; after three frames an empty name is refused and an unknown name gets the
        // stub's "Game does not exist" failure.
        Do("click CreateRoomButton\nclick JoinRoomButton\nframes 3\nclick CreateRoomButton\ntype RoomJoinInput nowhere\nclick JoinRoomButton\nframes 1");
        string text = log.ToString();
        Assert.Contains("Cannot create room. Not connected", text);
        Assert.Contains("Cannot join room. Not connected", text);
        Assert.Contains("Room name cannot be empty!", text);
        Assert.Contains("Failed to join room: Game does not exist", text);
        Assert.Null(PhotonNetwork.CurrentRoom);
    }

    [Fact]
    public void TheRoomSpawnsThePlayerAndKeepsTheGunOnItsCamera()
    {
        Do($"frames 3\ntype RoomCreateInput {room}\nclick CreateRoomButton\nframes 4");
        Assert.Equal(new Vector3(10, 1, 10), Find("playerPrefab(Clone)").transform.position);
        Transform gun = Find("grappleGun(Clone)").transform, camera = Find("playerPrefab(Clone)/Camera").transform;
        Assert.Same(camera, gun.parent);
        // The gun is moved away in world space, and one frame later it is back at its camera's
        // local origin with no local rotation.
        Do("put grappleGun(Clone) 3 3 3\nframes 1");
        Assert.Equal(Vector3.zero, gun.localPosition);
        Assert.Equal(Quaternion.identity, gun.localRotation);
        // Writing order is position then rotation, so a reader must take them back in that order.
        var stream = new PhotonStream(true, null);
        Get<GrappleGunManager>("playerPrefab(Clone)").OnPhotonSerializeView(stream, default);
        Assert.Equal(new object[] { gun.position, gun.rotation }, stream.ToArray());
        // This copy is made without PhotonNetwork, so its PhotonView is not owned and the stub
        // never serializes it; reading the host's stream into it must simply not throw.
        var remote = GameObject.Instantiate(Resources.Load<GameObject>("playerPrefab"));
        Do("frames 1");
        remote.GetComponent<GrappleGunManager>().OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), default);
    }
}
