// Stand-in for Unity's UI package (Button, Slider), UnityEvents (and the editor's UnityEventTools) and SceneManager.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Persistent calls (the Inspector's, bound to an Object) go with the event when its component is instantiated,
    // retargeted to the copies; runtime listeners (AddListener) stay with the original, as in Unity.
    public abstract class UnityEventBase {
        internal readonly List<Delegate> persistentCalls = new List<Delegate>();
        internal readonly List<Delegate> calls = new List<Delegate>();


        internal Delegate[] Listeners() =>
            persistentCalls.Where(d => !(d.Target is Object o) || o != null).Concat(calls).ToArray();

        internal UnityEventBase CloneFor(IDictionary<Object, Object> map) {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate d in persistentCalls)
                copy.persistentCalls.Add(d.Target is Object o && map.TryGetValue(o, out Object clone)
                    ? Delegate.CreateDelegate(d.GetType(), clone, d.Method) : d);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction call in Listeners()) call(); }
    }
}

namespace UnityEditor.Events {
    using UnityEngine.Events;

    // What the Inspector does when a call is wired to an event; the start uses it for the scene and prefabs it builds.
    public static class UnityEventTools {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { Add(unityEvent, call); }

        static void Add(UnityEventBase unityEvent, Delegate call) {
            if (!(call.Target is UnityEngine.Object))
                throw new ArgumentException("Could not register callback " + call.Method.Name + ": persistent calls need a UnityEngine.Object target");
            unityEvent.persistentCalls.Add(call);
        }
    }
}

namespace UnityEngine.UI {
    using UnityEngine.Events;

    public class Selectable : Behaviour { }

    public class Button : Selectable {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable {
        float _value, _min, _max = 1f;
        public float minValue { get => _min; set { _min = value; this.value = _value; } }
        public float maxValue { get => _max; set { _max = value; this.value = _value; } }
        public float value { get => _value; set => _value = Mathf.Clamp(value, _min, _max); }
    }
}

namespace UnityEngine.SceneManagement {
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal string sceneName;
        public string name => sceneName;
    }

    // LoadScene records the scene and raises sceneLoaded at the end of the frame, as Unity loads it on the next
    // frame; building the scene's objects is the sceneLoaded handler's part. No objects are destroyed.
    public static class SceneManager {
        static Scene active = new Scene { sceneName = "" };
        static readonly List<(string name, LoadSceneMode mode)> pending = new List<(string, LoadSceneMode)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() {
            Engine.frameEnd += LoadPending;
            Engine.reset += () => { pending.Clear(); sceneLoaded = null; active = new Scene { sceneName = "" }; };
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending.Add((sceneName, mode)); }

        static void LoadPending() {
            while (pending.Count > 0) {
                var (name, mode) = pending[0];
                pending.RemoveAt(0);
                var scene = new Scene { sceneName = name };
                if (mode == LoadSceneMode.Single) active = scene;
                sceneLoaded?.Invoke(scene, mode);
            }
        }
    }
}
