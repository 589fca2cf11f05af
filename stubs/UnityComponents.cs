// Stand-in for Unity's engine components and assets: Camera, audio, Animator, particles, renderers, materials, textures, curves, Canvas, Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine {
    public class Camera : Behaviour {
        public float fieldOfView = 60f;

        // The first enabled camera on an active GameObject tagged "MainCamera".
        public static Camera main {
            get {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour {
        bool playing;
        float _volume = 1f, _pitch = 1f;
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool isPlaying => playing && isActiveAndEnabled;

        public void Play() {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = true;
        }
        public void Stop() { playing = false; }
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }

    public class ParticleSystem : Component {
        bool playing;
        public bool isPlaying => playing;
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
    }

    public class Canvas : Behaviour { }

    public class Renderer : Component {
        Material shared;
        public bool enabled = true;

        public Material sharedMaterial { get => shared; set => shared = value; }

        // The renderer's own instance: the shared material is cloned the first time, unless it is already one this renderer made.
        public Material material {
            get {
                if (shared == null) shared = new Material { instanceOwner = this };
                else if (shared.instanceOwner != this) shared = new Material(shared) { name = shared.name + " (Instance)", instanceOwner = this };
                return shared;
            }
            set => shared = value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer {
        Vector3[] positions = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public bool receiveShadows = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public bool allowOcclusionWhenDynamic = true;

        public int positionCount {
            get => positions.Length;
            set { int n = Math.Max(0, value); Array.Resize(ref positions, n); }
        }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            positions[index] = position;
        }
        public Vector3 GetPosition(int index) {
            if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return positions[index];
        }
    }

    public class Material : Object {
        public Color color = Color.white;
        public Texture mainTexture;
        internal Renderer instanceOwner;   // the renderer that made this material as its own instance

        public Material() { }
        public Material(string name) { this.name = name; }
        public Material(Material source) {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture {
        readonly byte[] data;   // RGBA32, row 0 at the bottom
        public TextureFormat format { get; }
        public int mipmapCount { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(width, height)))) : 1;
            data = new byte[width * height * 4];
        }

        public void LoadRawTextureData(byte[] raw) {
            if (raw.Length < data.Length)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(raw, data, data.Length);
        }

        public Color[] GetPixels() {
            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = ReadPixel(i * 4);
            return pixels;
        }

        public void SetPixels(Color[] colors) {
            if (colors == null || colors.Length != width * height)
                throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
            for (int i = 0; i < colors.Length; i++) {
                data[i * 4] = ToByte(colors[i].r);
                data[i * 4 + 1] = ToByte(colors[i].g);
                data[i * 4 + 2] = ToByte(colors[i].b);
                data[i * 4 + 3] = ToByte(colors[i].a);
            }
        }

        public void Apply() { }   // the GPU upload; the pixels already live here

        Color ReadPixel(int o) => new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f);
        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
    }

    public struct Keyframe {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // Straight lines between the keys, clamped before the first and after the last.
    public class AnimationCurve {
        readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time) {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }

    public static class Resources {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        static Resources() { Engine.reset += () => assets.Clear(); }

        // Not Unity API: the start registers the assets the project keeps under Resources/.
        public static void Add(string name, Object asset) { assets[name] = asset; }

        public static T Load<T>(string path) where T : Object =>
            assets.TryGetValue(path, out Object asset) ? asset as T : null;
    }
}
