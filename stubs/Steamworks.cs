// Stand-in for Steamworks.NET and the Steam client: the user comes from the environment, lobbies are files in a shared folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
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

    public struct SteamAPICall_t {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong call) { m_SteamAPICall = call; }
    }

    public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2, k_ELobbyTypeInvisible = 3 }

    public enum EResult { k_EResultNone = 0, k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3 }

    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_rgfChatPermissions; public bool m_bLocked; public uint m_EChatRoomEnterResponse; }
    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }

    public sealed class Callback<T> {
        public delegate void DispatchDelegate(T param);
        public static Callback<T> Create(DispatchDelegate handler) {
            SteamClient.handlers.Add((typeof(T), handler, o => handler((T)o)));
            return new Callback<T>();
        }
    }

    // The signed-in user, queued results and the lobbies: one file per lobby (its id as the name) in a folder every copy shares.
    internal static class SteamClient {
        public static bool initialized;
        public static CSteamID user;
        public static string persona = "";
        public static byte[] avatar;   // RGBA, top row first
        public static uint avatarW, avatarH;
        public static ulong lastCall;
        public static readonly List<(Type type, Delegate handler, Action<object> call)> handlers = new List<(Type, Delegate, Action<object>)>();
        public static List<object> queue = new List<object>();
        public static readonly List<CSteamID> lobbyList = new List<CSteamID>();
        static readonly List<string> created = new List<string>();

        static SteamClient() {
            Engine.reset += () => {
                initialized = false; user = CSteamID.Nil; persona = ""; avatar = null; avatarW = avatarH = 0;
                handlers.Clear(); queue.Clear(); lobbyList.Clear();
            };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { foreach (string f in created) try { File.Delete(f); } catch (Exception) { } };
        }

        public static void Check() { if (!initialized) throw new InvalidOperationException("Steamworks is not initialized."); }

        public static SteamAPICall_t Post(params object[] results) { queue.AddRange(results); return new SteamAPICall_t(++lastCall); }

        public static ulong IdFor(string name) {
            uint hash = 2166136261;   // FNV-1a, 32 bits: the account number
            foreach (byte b in Encoding.UTF8.GetBytes(name)) { hash ^= b; hash *= 16777619; }
            return 76561197960265728UL + hash;
        }

        static string FileOf(CSteamID lobby) {
            string dir = Environment.GetEnvironmentVariable("STEAM_LOBBIES_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "steam-lobbies");
            Directory.CreateDirectory(dir);
            return lobby == CSteamID.Nil ? dir : Path.Combine(dir, lobby.m_SteamID.ToString());
        }

        // File: "#lobby owner pid type max ownerName", then "#member id name" lines, then key=value lines (\, \n, \r escaped).
        // A lobby whose creating process is gone (or whose file is malformed) is stale: removed and treated as absent.
        public class Lobby {
            public CSteamID owner; public int pid, type, max;
            public readonly List<(CSteamID id, string name)> members = new List<(CSteamID, string)>();
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
        }

        public static Lobby Read(CSteamID id) {
            string file = FileOf(id);
            if (id == CSteamID.Nil || !File.Exists(file)) return null;
            var lobby = new Lobby();
            try {
                foreach (string line in File.ReadAllLines(file)) {
                    string[] f = line.Split(' ', 6);
                    if (f[0] == "#lobby") {
                        lobby.owner = new CSteamID(ulong.Parse(f[1])); lobby.pid = int.Parse(f[2]);
                        lobby.type = int.Parse(f[3]); lobby.max = int.Parse(f[4]);
                        lobby.members.Insert(0, (lobby.owner, f.Length > 5 ? f[5] : ""));
                    } else if (f[0] == "#member") {
                        f = line.Split(' ', 3);
                        lobby.members.Add((new CSteamID(ulong.Parse(f[1])), f.Length > 2 ? f[2] : ""));
                    } else if (line.IndexOf('=') > 0) {
                        lobby.data[line.Substring(0, line.IndexOf('='))] = Regex.Replace(line.Substring(line.IndexOf('=') + 1), @"\\(.)",
                            m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value);
                    }
                }
            } catch (Exception) { lobby.pid = 0; }
            if (Alive(lobby.pid)) return lobby;
            try { File.Delete(file); } catch (Exception) { }
            return null;
        }

        public static void Write(CSteamID id, Lobby lobby, bool createNew = false) {
            var sb = new StringBuilder($"#lobby {lobby.owner} {lobby.pid} {lobby.type} {lobby.max} {OneLine(lobby.members[0].name)}\n");
            for (int i = 1; i < lobby.members.Count; i++) sb.Append($"#member {lobby.members[i].id} {OneLine(lobby.members[i].name)}\n");
            foreach (var kv in lobby.data) sb.Append(kv.Key + "=" + kv.Value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r") + "\n");
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            using (var fs = new FileStream(FileOf(id), createNew ? FileMode.CreateNew : FileMode.Create)) fs.Write(bytes, 0, bytes.Length);
        }

        public static void AddMember(CSteamID id, CSteamID member, string name) => File.AppendAllText(FileOf(id), $"#member {member} {OneLine(name)}\n");

        static string OneLine(string s) => (s ?? "").Replace('\n', ' ').Replace('\r', ' ');

        static bool Alive(int pid) {
            try { return pid > 0 && !System.Diagnostics.Process.GetProcessById(pid).HasExited; } catch (Exception) { return false; }
        }

        // A new id in Steam's chat-room id range, claimed by creating its file.
        public static CSteamID NewLobby(Lobby lobby) {
            while (true) {
                var id = new CSteamID(0x0186000000000000UL | (uint)System.Random.Shared.Next(1, int.MaxValue));
                try { Write(id, lobby, true); created.Add(FileOf(id)); return id; } catch (IOException) { }
            }
        }

        public static List<CSteamID> AllLobbies() {
            var ids = new List<CSteamID>();
            foreach (string f in Directory.GetFiles(FileOf(CSteamID.Nil))) if (ulong.TryParse(Path.GetFileName(f), out ulong id)) ids.Add(new CSteamID(id));
            ids.Sort((a, b) => a.m_SteamID.CompareTo(b.m_SteamID));
            return ids;
        }

        // Binary PPM (P6): "P6 width height maxval" with # comments, one whitespace byte, then RGB triples, top row first.
        public static void LoadAvatar(string path) {
            avatar = null; avatarW = avatarH = 0;
            if (string.IsNullOrEmpty(path)) return;
            try {
                byte[] b = File.ReadAllBytes(path);
                int pos = 0;
                string Token() {
                    while (pos < b.Length && (char.IsWhiteSpace((char)b[pos]) || b[pos] == '#'))
                        if (b[pos] == '#') while (pos < b.Length && b[pos] != '\n') pos++; else pos++;
                    int start = pos;
                    while (pos < b.Length && !char.IsWhiteSpace((char)b[pos])) pos++;
                    return Encoding.ASCII.GetString(b, start, pos - start);
                }
                if (Token() != "P6") throw new InvalidDataException("not a binary PPM (P6)");
                uint w = uint.Parse(Token()), h = uint.Parse(Token()), maxval = uint.Parse(Token());
                pos++;
                if (w == 0 || h == 0 || maxval == 0 || maxval > 255 || pos + (long)w * h * 3 > b.Length) throw new InvalidDataException("unsupported or truncated PPM");
                var rgba = new byte[w * h * 4];
                for (long i = 0; i < w * h; i++) {
                    for (int c = 0; c < 3; c++) rgba[i * 4 + c] = (byte)(b[pos + i * 3 + c] * 255 / maxval);
                    rgba[i * 4 + 3] = 255;
                }
                avatar = rgba; avatarW = w; avatarH = h;
            } catch (Exception e) {
                Debug.LogWarning("Steam avatar " + Path.GetFileName(path) + " could not be read: " + e.Message);
            }
        }
    }

    public static class SteamAPI {
        public static bool Init() {
            string name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
            if (string.IsNullOrEmpty(name)) name = Environment.UserName;
            SteamClient.persona = name;
            SteamClient.user = new CSteamID(SteamClient.IdFor(name));
            SteamClient.LoadAvatar(Environment.GetEnvironmentVariable("STEAM_AVATAR"));
            SteamClient.initialized = true;
            return true;
        }

        public static void RunCallbacks() {
            if (!SteamClient.initialized) return;
            var due = SteamClient.queue; SteamClient.queue = new List<object>();
            foreach (object result in due)
                foreach (var (type, handler, call) in SteamClient.handlers.ToArray()) {
                    if (type != result.GetType()) continue;
                    try { call(result); }
                    catch (Exception e) { Console.WriteLine($"{e.GetType().Name}: {e.Message} (at {handler.Method.DeclaringType?.Name}.{handler.Method.Name})"); }
                }
        }
    }

    public static class SteamUser {
        public static CSteamID GetSteamID() { SteamClient.Check(); return SteamClient.user; }
    }

    public static class SteamFriends {
        const int AvatarHandle = 1;

        public static string GetPersonaName() { SteamClient.Check(); return SteamClient.persona; }

        public static string GetFriendPersonaName(CSteamID id) {
            SteamClient.Check();
            if (id == SteamClient.user) return SteamClient.persona;
            foreach (CSteamID lobbyId in SteamClient.AllLobbies()) {
                var lobby = SteamClient.Read(lobbyId);
                if (lobby != null) foreach (var m in lobby.members) if (m.id == id) return m.name;
            }
            return "";
        }

        // 0: no avatar set (only the signed-in user's own picture is known here).
        public static int GetMediumFriendAvatar(CSteamID id) {
            SteamClient.Check();
            return id == SteamClient.user && SteamClient.avatar != null ? AvatarHandle : 0;
        }

        internal static bool IsAvatar(int image) => image == AvatarHandle && SteamClient.avatar != null;
    }

    public static class SteamUtils {
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight) {
            SteamClient.Check();
            bool ok = SteamFriends.IsAvatar(iImage);
            pnWidth = ok ? SteamClient.avatarW : 0;
            pnHeight = ok ? SteamClient.avatarH : 0;
            return ok;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) {
            SteamClient.Check();
            if (!SteamFriends.IsAvatar(iImage) || pubDest == null) return false;
            int size = SteamClient.avatar.Length;
            if (nDestBufferSize < size || pubDest.Length < size) return false;
            Buffer.BlockCopy(SteamClient.avatar, 0, pubDest, 0, size);
            return true;
        }
    }

    public static class SteamMatchmaking {
        const uint EnterSuccess = 1, EnterDoesntExist = 2, EnterFull = 4;

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) {
            SteamClient.Check();
            var lobby = new SteamClient.Lobby { owner = SteamClient.user, pid = Environment.ProcessId, type = (int)eLobbyType, max = cMaxMembers };
            lobby.members.Add((SteamClient.user, SteamClient.persona));
            CSteamID id = SteamClient.NewLobby(lobby);
            return SteamClient.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID },
                                    new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = EnterSuccess });
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) {
            SteamClient.Check();
            var lobby = SteamClient.Read(steamIDLobby);
            uint response = EnterDoesntExist;
            if (lobby != null && lobby.members.Exists(m => m.id == SteamClient.user)) response = EnterSuccess;
            else if (lobby != null && lobby.max > 0 && lobby.members.Count >= lobby.max) response = EnterFull;
            else if (lobby != null) {
                response = EnterSuccess;
                SteamClient.AddMember(steamIDLobby, SteamClient.user, SteamClient.persona);
            }
            return SteamClient.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = response });
        }

        public static SteamAPICall_t RequestLobbyList() {
            SteamClient.Check();
            SteamClient.lobbyList.Clear();
            foreach (CSteamID id in SteamClient.AllLobbies()) {
                var lobby = SteamClient.Read(id);
                if (lobby != null && lobby.type == (int)ELobbyType.k_ELobbyTypePublic) SteamClient.lobbyList.Add(id);
            }
            return SteamClient.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)SteamClient.lobbyList.Count });
        }

        public static CSteamID GetLobbyByIndex(int iLobby) {
            SteamClient.Check();
            return iLobby >= 0 && iLobby < SteamClient.lobbyList.Count ? SteamClient.lobbyList[iLobby] : CSteamID.Nil;
        }

        public static bool RequestLobbyData(CSteamID steamIDLobby) {
            SteamClient.Check();
            if (steamIDLobby == CSteamID.Nil) return false;
            bool exists = SteamClient.Read(steamIDLobby) != null;
            SteamClient.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = (byte)(exists ? 1 : 0) });
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) {
            SteamClient.Check();
            var lobby = SteamClient.Read(steamIDLobby);
            return lobby != null && pchKey != null && lobby.data.TryGetValue(pchKey, out string v) ? v : "";
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) {
            SteamClient.Check();
            var lobby = SteamClient.Read(steamIDLobby);
            if (lobby == null || lobby.owner != SteamClient.user || string.IsNullOrEmpty(pchKey) || pchKey[0] == '#' || pchKey.IndexOfAny(new[] { '=', '\n', '\r' }) >= 0) return false;
            lobby.data[pchKey] = pchValue ?? "";
            SteamClient.Write(steamIDLobby, lobby);
            return true;
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) {
            SteamClient.Check();
            var lobby = SteamClient.Read(steamIDLobby);
            return lobby == null ? CSteamID.Nil : lobby.owner;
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
