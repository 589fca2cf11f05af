// Stand-in for Photon PUN and its servers: rooms are files in a shared folder, callbacks arrive after each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Realtime;

namespace Photon.Realtime {
    public enum DisconnectCause { None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic, DisconnectByClientLogic }

    public class Player {
        public bool IsLocal { get; }
        public string NickName { get; set; }
        public Player(string nickName, bool isLocal) { NickName = nickName; IsLocal = isLocal; }
    }

    public class Room {
        public string Name { get; }
        public Room(string name) { Name = name; }
    }

    public class AppSettings {
        public string FixedRegion;
    }
}

namespace Photon.Pun {
    public class ServerSettings {
        public AppSettings AppSettings = new AppSettings();
    }

    public struct PhotonMessageInfo {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public PhotonMessageInfo(Player sender, PhotonView view) { Sender = sender; photonView = view; }
    }

    public interface IPunObservable {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream {
        readonly List<object> data;
        int readIndex;
        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public PhotonStream(bool write, object[] incomingData) {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }
        public void SendNext(object obj) {
            if (!IsWriting) throw new InvalidOperationException("Error: you cannot write/send to a stream that is in reading mode");
            data.Add(obj);
        }
        public object ReceiveNext() {
            if (IsWriting) throw new InvalidOperationException("Error: you cannot read this stream for you are writing!");
            return data[readIndex++];
        }
        public object[] ToArray() => data.ToArray();
    }

    public class PhotonView : MonoBehaviour {
        public int ViewID;
        public bool IsMine { get; internal set; }
    }

    public class MonoBehaviourPun : MonoBehaviour {
        PhotonView cached;
        public PhotonView photonView {
            get { if (cached == null) cached = GetComponentInParent<PhotonView>(); return cached; }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
    }

    public static class PhotonNetwork {
        public static ServerSettings PhotonServerSettings = new ServerSettings();
        public static string NickName = "";
        public static bool IsConnected { get; private set; }
        public static bool IsConnectedAndReady => IsConnected && pending == 0;
        public static bool IsMasterClient { get; private set; }
        public static Room CurrentRoom { get; private set; }

        static List<Action> queue = new List<Action>();
        static int pending, lastViewId, knownPlayers, actorNumber;
        static readonly List<string> createdRooms = new List<string>();

        static PhotonNetwork() {
            Engine.frameEnd += AfterFrame;
            Engine.reset += () => {
                PhotonServerSettings = new ServerSettings(); NickName = "";
                IsConnected = IsMasterClient = false; CurrentRoom = null;
                queue.Clear(); pending = lastViewId = knownPlayers = actorNumber = 0;
            };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { foreach (string f in createdRooms) try { File.Delete(f); } catch (Exception) { } };
        }

        static string RoomsDir {
            get {
                string dir = Environment.GetEnvironmentVariable("PHOTON_ROOMS_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "photon-rooms");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // The file name is the room name, with characters a file name can't hold written as %XX.
        static string RoomFile(string name) {
            var sb = new StringBuilder();
            char[] bad = Path.GetInvalidFileNameChars();
            foreach (char c in name) {
                if (c == '%' || Array.IndexOf(bad, c) >= 0 || (sb.Length == 0 && c == '.')) sb.Append('%').Append(((int)c).ToString("X2"));
                else sb.Append(c);
            }
            return Path.Combine(RoomsDir, sb.ToString());
        }

        static string RoomName(string file) => Uri.UnescapeDataString(Path.GetFileName(file));

        // A room file lists its players, one "pid nickname" a line, the creator first. A room whose creator is gone is stale.
        static bool RoomOpen(string file) {
            string[] lines;
            try { lines = File.ReadAllLines(file); } catch (Exception) { return false; }
            if (lines.Length > 0 && int.TryParse(lines[0].Split(' ')[0], out int pid) && Alive(pid)) return true;
            try { File.Delete(file); } catch (Exception) { }
            return false;
        }

        static bool Alive(int pid) {
            try { return !System.Diagnostics.Process.GetProcessById(pid).HasExited; } catch (Exception) { return false; }
        }

        static string PlayerLine => Environment.ProcessId + " " + (NickName ?? "").Replace('\n', ' ').Replace('\r', ' ') + "\n";

        static void Queue(Action result) { pending++; queue.Add(() => { pending--; result(); }); }

        static void Dispatch(Action<MonoBehaviourPunCallbacks> call) {
            foreach (var target in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>()) {
                if (target == null || !target.enabled) continue;
                try { call(target); } catch (Exception e) { Report(e, target, "callback"); }
            }
        }

        // Printed as the engine prints an exception from a script.
        static void Report(Exception e, Component target, string where) =>
            Console.WriteLine($"{e.GetType().Name}: {e.Message} (at {target.GetType().Name}.{where})");

        static bool Check(bool ok, string operation, string why) {
            if (!ok) Debug.LogError(operation + " failed. " + why);
            return ok;
        }

        public static bool ConnectUsingSettings() {
            if (IsConnected || pending > 0) return Check(false, "ConnectUsingSettings()", "Client is already connected or connecting.");
            Queue(() => { IsConnected = true; Dispatch(t => t.OnConnectedToMaster()); });
            return true;
        }

        public static bool JoinLobby() {
            if (!Check(IsConnectedAndReady && CurrentRoom == null, "JoinLobby()", "Client is not connected to the Master Server or is busy.")) return false;
            Queue(() => Dispatch(t => t.OnJoinedLobby()));
            return true;
        }

        public static bool CreateRoom(string roomName) {
            if (!Check(IsConnectedAndReady && CurrentRoom == null, "CreateRoom()", "Client is not on the Master Server or is busy.")) return false;
            if (string.IsNullOrEmpty(roomName)) roomName = Guid.NewGuid().ToString();
            string file = RoomFile(roomName);
            bool created = false;
            for (int attempt = 0; attempt < 2 && !created; attempt++) {
                try {
                    using (var fs = new FileStream(file, FileMode.CreateNew)) { byte[] b = Encoding.UTF8.GetBytes(PlayerLine); fs.Write(b, 0, b.Length); }
                    created = true;
                } catch (Exception) { if (RoomOpen(file)) break; }
            }
            if (created) {
                createdRooms.Add(file);
                Queue(() => { EnterRoom(roomName, true, 1); Dispatch(t => t.OnJoinedRoom()); });
            } else {
                Queue(() => Dispatch(t => t.OnCreateRoomFailed(32766, "A game with the specified id already exists.")));
            }
            return true;
        }

        public static bool JoinRoom(string roomName) {
            if (!Check(IsConnectedAndReady && CurrentRoom == null, "JoinRoom()", "Client is not on the Master Server or is busy.")) return false;
            if (!Check(!string.IsNullOrEmpty(roomName), "JoinRoom()", "A room name is required.")) return false;
            Join(RoomFile(roomName), () => Dispatch(t => t.OnJoinRoomFailed(32758, "Game does not exist")));
            return true;
        }

        public static bool JoinRandomRoom() {
            if (!Check(IsConnectedAndReady && CurrentRoom == null, "JoinRandomRoom()", "Client is not on the Master Server or is busy.")) return false;
            var files = new List<string>(Directory.GetFiles(RoomsDir));
            files.Sort(StringComparer.Ordinal);
            string file = files.Find(RoomOpen);
            Join(file, () => Dispatch(t => t.OnJoinRandomFailed(32760, "No match found")));
            return true;
        }

        static void Join(string file, Action fail) {
            if (file == null || !RoomOpen(file)) { Queue(fail); return; }
            File.AppendAllText(file, PlayerLine);
            int players = File.ReadAllLines(file).Length;
            Queue(() => { EnterRoom(RoomName(file), false, players); Dispatch(t => t.OnJoinedRoom()); });
        }

        static void EnterRoom(string name, bool master, int players) {
            CurrentRoom = new Room(name); IsMasterClient = master; knownPlayers = actorNumber = players;
        }

        public static void LoadLevel(string levelName) { SceneManager.LoadScene(levelName); }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0) {
            if (!Check(CurrentRoom != null, "Instantiate(" + prefabName + ")", "Client should be in a room.")) return null;
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (!Check(prefab != null, "Instantiate(" + prefabName + ")", "No prefab of that name in a Resources folder.")) return null;
            // The clone is made inactive and set up before it wakes, so its scripts see their view as theirs in Awake.
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go;
            try { go = UnityEngine.Object.Instantiate(prefab, position, rotation); } finally { prefab.SetActive(wasActive); }
            foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true)) {
                view.IsMine = true;
                view.ViewID = actorNumber * 1000 + ++lastViewId;   // as PUN numbers them: unique within the room
            }
            go.SetActive(wasActive);
            return go;
        }

        static void AfterFrame() {
            var due = queue; queue = new List<Action>();
            foreach (Action a in due) a();
            WatchRoom();
            foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>()) {
                if (!view.IsMine) continue;
                var info = new PhotonMessageInfo(new Player(NickName, true), view);
                // Unity would have run a script's Start before PUN's serialization step reaches it.
                foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>()) {
                    if (!(mb is IPunObservable observable) || !mb.started) continue;
                    try { observable.OnPhotonSerializeView(new PhotonStream(true, null), info); } catch (Exception e) { Report(e, mb, "OnPhotonSerializeView"); }
                }
            }
        }

        // Another copy that joined our room has added a line to its file.
        static void WatchRoom() {
            if (CurrentRoom == null) return;
            string[] lines;
            try { lines = File.ReadAllLines(RoomFile(CurrentRoom.Name)); } catch (Exception) { return; }
            for (; knownPlayers < lines.Length; knownPlayers++) {
                string line = lines[knownPlayers];
                int space = line.IndexOf(' ');
                var player = new Player(space < 0 ? "" : line.Substring(space + 1), false);
                Dispatch(t => t.OnPlayerEnteredRoom(player));
            }
        }
    }
}
