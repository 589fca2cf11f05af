// Stand-in for Unity's UI package (Button, Slider), UnityEvents and SceneManager.
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0> {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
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
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        float _value, _min, _max = 1f;
        public float minValue { get => _min; set { _min = value; Set(_value); } }
        public float maxValue { get => _max; set { _max = value; Set(_value); } }
        public float value { get => _value; set => Set(value); }
        public void SetValueWithoutNotify(float input) { _value = Mathf.Clamp(input, _min, _max); }

        void Set(float input) {
            float v = Mathf.Clamp(input, _min, _max);
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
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
            Engine.reset += () => { pending.Clear(); active = new Scene { sceneName = "" }; };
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
