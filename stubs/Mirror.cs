// Stand-in for Mirror: networking in one process, in host mode (no weaving: commands and RPCs run at once, a command only on an object the local client owns; SyncVar hooks fire after each frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Mirror {
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { public bool requiresAuthority = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { public string hook; }

    public abstract class NetworkConnection {
        public const int LocalConnectionId = 0;
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }
        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }
        public override string ToString() => $"connection({connectionId})";
    }

    public class NetworkConnectionToClient : NetworkConnection {
        public NetworkConnectionToClient(int connectionId) : base(connectionId) { }
    }

    public class NetworkIdentity : MonoBehaviour {
        public bool isLocalPlayer { get; internal set; }
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public NetworkConnectionToClient connectionToClient { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour {
        NetworkIdentity identity;
        internal bool clientStarted;

        public NetworkIdentity netIdentity {
            get {
                if (identity == null) identity = GetComponentInParent<NetworkIdentity>();
                return identity;
            }
            internal set { identity = value; }
        }
        public bool isLocalPlayer { get { var id = netIdentity; return id != null && id.isLocalPlayer; } }
        public bool isServer { get { var id = netIdentity; return id != null && id.isServer; } }
        public bool isClient { get { var id = netIdentity; return id != null && id.isClient; } }
        public NetworkConnectionToClient connectionToClient { get { var id = netIdentity; return id != null ? id.connectionToClient : null; } }

        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        // Sent by the engine when the component is destroyed.
        protected void OnDestroy() {
            if (!clientStarted) return;
            clientStarted = false;
            OnStopClient();
        }
    }

    public class NetworkTransformReliable : NetworkBehaviour {
        public bool syncPosition = true;
        public bool syncRotation = true;
        public bool syncScale = false;
    }

    public static class NetworkClient {
        public static bool active { get; internal set; }
        public static bool isConnected { get; internal set; }
    }

    public static class NetworkServer {
        public static bool active { get; internal set; }

        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player) {
            SyncVarTracker.Ensure();
            var identity = player.GetComponent<NetworkIdentity>();
            conn.identity = identity;
            identity.connectionToClient = conn;
            identity.isLocalPlayer = conn.connectionId == NetworkConnection.LocalConnectionId && NetworkClient.active;

            var fresh = new List<NetworkBehaviour>();
            Collect(player.transform, fresh);
            foreach (var nb in fresh) { nb.netIdentity = identity; nb.clientStarted = true; SyncVarTracker.Track(nb); }
            // Only OnStartClient is called on each behaviour under the player, whereas Mirror also
            // runs OnStartServer and, on the local player, OnStartLocalPlayer, which this stub
            // does not declare.
            foreach (var nb in fresh) {
                try { nb.OnStartClient(); }
                catch (Exception e) { Engine.Report(e, nb, nameof(nb.OnStartClient)); }
            }
            return true;
        }

        static void Collect(Transform t, List<NetworkBehaviour> into) {
            foreach (var nb in t.gameObject.GetComponents<NetworkBehaviour>())
                if (!nb.clientStarted) into.Add(nb);
            foreach (Transform child in t) Collect(child, into);
        }
    }

    public class NetworkManager : MonoBehaviour {
        public static NetworkManager singleton { get; internal set; }
        public GameObject playerPrefab;
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        public virtual void Awake() {
            SyncVarTracker.Ensure();
            singleton = this;
        }

        public void StartHost() {
            if (isNetworkActive) { Debug.LogWarning("Server or Client already started."); return; }
            SyncVarTracker.Ensure();
            CommandAuthority.Patch();
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkClient.isConnected = true;
            OnServerAddPlayer(new NetworkConnectionToClient(NetworkConnection.LocalConnectionId));
        }

        // No traffic leaves the process: the client's own player is spawned here as the host would.
        public void StartClient() {
            if (isNetworkActive) { Debug.LogWarning("Client already started."); return; }
            SyncVarTracker.Ensure();
            CommandAuthority.Patch();
            NetworkClient.active = true;
            NetworkClient.isConnected = true;
            OnServerAddPlayer(new NetworkConnectionToClient(NetworkConnection.LocalConnectionId));
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager."); return; }
            // Start positions are ignored here: the clone keeps the prefab's own position, whereas
            // Mirror's version places it at a NetworkStartPosition when one is registered.
            GameObject player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }
    }

    // Without weaving, each [Command] that requires authority gets a prefix: a call on an object the local client doesn't own is dropped.
    internal static class CommandAuthority {
        static bool patched;

        internal static void Patch() {
            if (patched) return;
            patched = true;
            var harmony = new Harmony("Mirror.CommandAuthority");
            var prefix = new HarmonyMethod(typeof(CommandAuthority).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            string mirror = typeof(NetworkBehaviour).Assembly.GetName().Name;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == mirror)))
                foreach (var type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(NetworkBehaviour))))
                    foreach (var method in type.GetMethods(flags))
                        if (method.GetCustomAttribute<CommandAttribute>()?.requiresAuthority == true) harmony.Patch(method, prefix);
        }

        static bool Prefix(NetworkBehaviour __instance, MethodBase __originalMethod) {
            if (__instance.isLocalPlayer) return true;
            Debug.LogWarning($"Command {__originalMethod.DeclaringType.Name}.{__originalMethod.Name} called on {__instance.transform.root.name} without authority; dropped.");
            return false;
        }
    }

    // The NetworkManager's tick: after each frame, compares every hooked SyncVar with its last value.
    internal static class SyncVarTracker {
        sealed class Hooked { public FieldInfo field; public MethodInfo hook; }
        sealed class Entry { public NetworkBehaviour behaviour; public Hooked[] hooks; public object[] last; }

        static readonly Dictionary<Type, Hooked[]> cache = new Dictionary<Type, Hooked[]>();
        static readonly List<Entry> entries = new List<Entry>();

        static SyncVarTracker() {
            Engine.frameEnd += Tick;
            Engine.reset += Clear;
        }

        internal static void Ensure() { }

        static void Clear() {
            entries.Clear();
            NetworkManager.singleton = null;
            NetworkServer.active = false;
            NetworkClient.active = false;
            NetworkClient.isConnected = false;
        }

        internal static void Track(NetworkBehaviour nb) {
            var hooks = HooksOf(nb.GetType());
            if (hooks.Length == 0) return;
            var last = new object[hooks.Length];
            for (int i = 0; i < hooks.Length; i++) last[i] = hooks[i].field.GetValue(nb);
            entries.Add(new Entry { behaviour = nb, hooks = hooks, last = last });
        }

        static Hooked[] HooksOf(Type type) {
            if (cache.TryGetValue(type, out var found)) return found;
            var list = new List<Hooked>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var field in type.GetFields(flags | BindingFlags.DeclaredOnly)) {
                var attr = field.GetCustomAttribute<SyncVarAttribute>();
                if (attr == null || string.IsNullOrEmpty(attr.hook)) continue;
                MethodInfo hook = null;
                foreach (var m in type.GetMethods(flags))
                    if (m.Name == attr.hook && m.GetParameters().Length == 2) { hook = m; break; }
                if (hook == null) Debug.LogError($"{type.Name}: SyncVar hook {attr.hook}(old, new) not found for {field.Name}");
                else list.Add(new Hooked { field = field, hook = hook });
            }
            return cache[type] = list.ToArray();
        }

        /// <summary>
        /// Only the value at frame end is compared, so a value changed and set back within one
        /// frame fires no hook, and several changes fire a single call, unlike Mirror, which calls
        /// the hook on each change.
        /// </summary>
        static void Tick() {
            entries.RemoveAll(e => e.behaviour == null || !e.behaviour.clientStarted);
            foreach (var e in entries.ToArray()) {
                for (int i = 0; i < e.hooks.Length; i++) {
                    if (e.behaviour == null) break;
                    object old = e.last[i], now = e.hooks[i].field.GetValue(e.behaviour);
                    bool same = old is UnityEngine.Object || now is UnityEngine.Object
                        ? ReferenceEquals(old, now) : Equals(old, now);
                    if (same) continue;
                    e.last[i] = now;
                    try { e.hooks[i].hook.Invoke(e.behaviour, new[] { old, now }); }
                    catch (TargetInvocationException tie) { Engine.Report(tie.InnerException ?? tie, e.behaviour, e.hooks[i].hook.Name); }
                }
            }
        }
    }
}
