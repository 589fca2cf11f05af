// Stand-in for Photon PUN and its servers: rooms are files in a shared folder, callbacks arrive after each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Realtime;

namespace Photon.Realtime {
    public enum DisconnectCause { None, Exception, ServerTimeout, DisconnectByClientLogic }

    public class Player {
        /// <summary>
        /// IsLocal is never set in this stub, so it is always false, unlike PUN, where it is true
        /// for the local player.
        /// </summary>
        public bool IsLocal { get; }
    }

    public class Room {
        public string Name { get; }
        public Room(string name) { Name = name; }
    }

    public class AppSettings {
        public string FixedRegion;
    }

    public static class ErrorCode {
        public const short NoRandomMatchFound = 32760;
    }
}

namespace Photon.Pun {
    public class ServerSettings {
        public AppSettings AppSettings = new AppSettings();
    }

    public struct PhotonMessageInfo { }

    public interface IPunObservable {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream {
        readonly List<object> data;
        int readIndex;
        public bool IsWriting { get; }
        public PhotonStream(bool write, object[] incomingData) {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }
        public void SendNext(object obj) { data.Add(obj); }
        public object ReceiveNext() => data[readIndex++];
        public object[] ToArray() => data.ToArray();
    }

    public class PhotonView : MonoBehaviour {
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
        /// <summary>
        /// The stub never raises this callback, while PUN calls it when another player joins the
        /// room.
        /// </summary>
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
    }

    public static class PhotonNetwork {
        public static ServerSettings PhotonServerSettings = new ServerSettings();
        public static bool IsConnected { get; private set; }
        public static bool IsConnectedAndReady => IsConnected;
        public static bool IsMasterClient { get; private set; }
        public static Room CurrentRoom { get; private set; }

        static List<Action> queue = new List<Action>();
        static readonly List<string> createdRooms = new List<string>();

        static PhotonNetwork() {
            Engine.frameEnd += AfterFrame;
            Engine.reset += () => {
                PhotonServerSettings = new ServerSettings();
                IsConnected = IsMasterClient = false; CurrentRoom = null;
                queue.Clear();
            };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => createdRooms.ForEach(File.Delete);
        }

        // One file a room, named after it, in a folder every copy of the program shares.
        static string RoomFile(string name) {
            string dir = Environment.GetEnvironmentVariable("PHOTON_ROOMS_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "photon-rooms");
            Directory.CreateDirectory(dir);
            return name == null ? dir : Path.Combine(dir, name);
        }

        static void Dispatch(Action<MonoBehaviourPunCallbacks> call) => queue.Add(() => {
            foreach (var target in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
                if (target.enabled) call(target);
        });

        public static bool ConnectUsingSettings() {
            queue.Add(() => IsConnected = true);
            Dispatch(t => t.OnConnectedToMaster());
            return true;
        }

        public static bool JoinLobby() {
            Dispatch(t => t.OnJoinedLobby());
            return true;
        }

        public static bool CreateRoom(string roomName) {
            if (File.Exists(RoomFile(roomName))) {
                Dispatch(t => t.OnCreateRoomFailed(32766, "A game with the specified id already exists."));
                return true;
            }
            File.WriteAllText(RoomFile(roomName), "");
            createdRooms.Add(RoomFile(roomName));
            Enter(roomName, true);
            return true;
        }

        public static bool JoinRoom(string roomName) {
            if (File.Exists(RoomFile(roomName))) Enter(roomName, false);
            else Dispatch(t => t.OnJoinRoomFailed(32758, "Game does not exist"));
            return true;
        }

        public static bool JoinRandomRoom() {
            string file = Directory.GetFiles(RoomFile(null)).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file != null) Enter(Path.GetFileName(file), false);
            else Dispatch(t => t.OnJoinRandomFailed(ErrorCode.NoRandomMatchFound, "No match found"));
            return true;
        }

        static void Enter(string name, bool master) {
            queue.Add(() => { CurrentRoom = new Room(name); IsMasterClient = master; });
            Dispatch(t => t.OnJoinedRoom());
        }

        public static void LoadLevel(string levelName) { SceneManager.LoadScene(levelName); }

        /// <summary>
        /// The group argument is ignored here, unlike PUN, which uses it as the interest group; the
        /// object is made only in this copy.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0) {
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabName), position, rotation);
            foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true)) view.IsMine = true;
            return go;
        }

        // Callbacks arrive after the frame; then each owned view's observed scripts write their state.
        static void AfterFrame() {
            var due = queue; queue = new List<Action>();
            foreach (Action a in due) a();
            foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>()) {
                if (!view.IsMine) continue;
                // Each observed script writes into a fresh stream that is then dropped, so no
                // other copy reads it, unlike PUN, which sends the written state to the other
                // clients in the room.
                foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
                    if (mb is IPunObservable observable && mb.started) observable.OnPhotonSerializeView(new PhotonStream(true, null), default);
            }
        }
    }
}
