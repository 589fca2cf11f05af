// Stand-in for Steamworks.NET and the Steam client: the user comes from the environment, lobbies are files in a shared folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Steamworks;

namespace Steamworks {
    public struct CSteamID {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static explicit operator CSteamID(ulong id) => new CSteamID(id);
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && other.m_SteamID == m_SteamID;
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public struct SteamAPICall_t { }
    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }
    public enum EResult { k_EResultNone, k_EResultOK, k_EResultFail }

    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }

    public sealed class Callback<T> {
        public delegate void DispatchDelegate(T param);
        public static Callback<T> Create(DispatchDelegate handler) {
            SteamClient.handlers.Add(o => { if (o is T result) handler(result); });
            return new Callback<T>();
        }
    }

    // The signed-in user, the queued results, and the lobbies: one file per lobby (its id as the name) of key=value lines.
    internal static class SteamClient {
        public static CSteamID user;
        public static string persona = "";
        public static readonly List<Action<object>> handlers = new List<Action<object>>();
        public static readonly List<object> queue = new List<object>();
        public static readonly List<CSteamID> lobbyList = new List<CSteamID>();
        static readonly List<string> created = new List<string>();

        static SteamClient() {
            Engine.reset += () => { handlers.Clear(); queue.Clear(); lobbyList.Clear(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => created.ForEach(File.Delete);
        }

        public static SteamAPICall_t Post(params object[] results) { queue.AddRange(results); return new SteamAPICall_t(); }

        public static string FileOf(CSteamID lobby) {
            string dir = Environment.GetEnvironmentVariable("STEAM_LOBBIES_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "steam-lobbies");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, lobby.m_SteamID.ToString());
        }

        public static Dictionary<string, string> Read(CSteamID lobby) =>
            File.Exists(FileOf(lobby)) ? File.ReadAllLines(FileOf(lobby)).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : null;

        public static void Write(CSteamID lobby, Dictionary<string, string> data) =>
            File.WriteAllLines(FileOf(lobby), data.Select(p => p.Key + "=" + p.Value));

        public static CSteamID Create() {
            var id = new CSteamID(0x0186000000000000UL | (uint)System.Random.Shared.Next(1, int.MaxValue));
            Write(id, new Dictionary<string, string>());
            created.Add(FileOf(id));
            return id;
        }

        // Binary PPM (P6): "P6 width height 255", one whitespace byte, then RGB triples, top row first; given as RGBA.
        public static byte[] Avatar(out uint width, out uint height) {
            width = height = 0;
            string path = Environment.GetEnvironmentVariable("STEAM_AVATAR");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            byte[] b = File.ReadAllBytes(path);
            string[] header = Encoding.ASCII.GetString(b, 0, Math.Min(b.Length, 64)).Split((char[])null, 5, StringSplitOptions.RemoveEmptyEntries);
            if (header.Length < 5 || header[0] != "P6") return null;
            width = uint.Parse(header[1]);
            height = uint.Parse(header[2]);
            int start = b.Length - (int)(width * height * 3);
            var rgba = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++) {
                Array.Copy(b, start + i * 3, rgba, i * 4, 3);
                rgba[i * 4 + 3] = 255;
            }
            return rgba;
        }
    }

    public static class SteamAPI {
        public static bool Init() {
            string name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
            SteamClient.persona = string.IsNullOrEmpty(name) ? Environment.UserName : name;
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(SteamClient.persona)) hash = (hash ^ b) * 16777619;
            SteamClient.user = new CSteamID(76561197960265728UL + hash);
            return true;
        }

        public static void RunCallbacks() {
            var due = SteamClient.queue.ToList();
            SteamClient.queue.Clear();
            foreach (object result in due)
                foreach (var handler in SteamClient.handlers.ToList()) handler(result);
        }
    }

    public static class SteamUser {
        public static CSteamID GetSteamID() => SteamClient.user;
    }

    public static class SteamFriends {
        public static string GetPersonaName() => SteamClient.persona;
        public static string GetFriendPersonaName(CSteamID id) => id == SteamClient.user ? SteamClient.persona : "";
        // Image handle 1 is the signed-in user's own picture; 0 is none.
        public static int GetMediumFriendAvatar(CSteamID id) => id == SteamClient.user ? 1 : 0;
    }

    public static class SteamUtils {
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight) {
            pnWidth = pnHeight = 0;
            return iImage == 1 && SteamClient.Avatar(out pnWidth, out pnHeight) != null;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) {
            byte[] rgba = iImage == 1 ? SteamClient.Avatar(out _, out _) : null;
            if (rgba == null || nDestBufferSize < rgba.Length) return false;
            Array.Copy(rgba, pubDest, rgba.Length);
            return true;
        }
    }

    public static class SteamMatchmaking {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) {
            CSteamID id = SteamClient.Create();
            return SteamClient.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID },
                                    new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = 1 });
        }

        // 1: entered; 2: the lobby doesn't exist.
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) =>
            SteamClient.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = SteamClient.Read(steamIDLobby) != null ? 1u : 2u });

        public static SteamAPICall_t RequestLobbyList() {
            SteamClient.lobbyList.Clear();
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(SteamClient.FileOf(CSteamID.Nil))))
                if (ulong.TryParse(Path.GetFileName(f), out ulong id)) SteamClient.lobbyList.Add(new CSteamID(id));
            return SteamClient.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)SteamClient.lobbyList.Count });
        }

        public static CSteamID GetLobbyByIndex(int iLobby) =>
            iLobby >= 0 && iLobby < SteamClient.lobbyList.Count ? SteamClient.lobbyList[iLobby] : CSteamID.Nil;

        public static bool RequestLobbyData(CSteamID steamIDLobby) {
            byte found = (byte)(SteamClient.Read(steamIDLobby) != null ? 1 : 0);
            SteamClient.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = found });
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
            SteamClient.Read(steamIDLobby) is var data && data != null && data.TryGetValue(pchKey, out string v) ? v : "";

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) {
            var data = SteamClient.Read(steamIDLobby);
            if (data == null) return false;
            data[pchKey] = pchValue;
            SteamClient.Write(steamIDLobby, data);
            return true;
        }
    }
}

// Steamworks.NET's helper script: initialises Steam in Awake and pumps its callbacks every frame.
public class SteamManager : MonoBehaviour {
    public static bool Initialized { get; private set; }

    static SteamManager() { Engine.reset += () => Initialized = false; }

    void Awake() { Initialized = SteamAPI.Init(); }

    void Update() { if (Initialized) SteamAPI.RunCallbacks(); }
}
