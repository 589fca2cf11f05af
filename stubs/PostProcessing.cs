// Stand-in for Unity's Post Processing package (v2): a volume's profile holds effect settings such as Vignette.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing {
    public class ParameterOverride<T> {
        public T value;
        public ParameterOverride() { }
        public ParameterOverride(T value) { this.value = value; }
        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    public class FloatParameter : ParameterOverride<float> {
        public FloatParameter() { }
        public FloatParameter(float value) : base(value) { }
    }

    public class ColorParameter : ParameterOverride<Color> {
        public ColorParameter() { }
        public ColorParameter(Color value) : base(value) { }
    }

    public abstract class PostProcessEffectSettings { }

    public class Vignette : PostProcessEffectSettings {
        public ColorParameter color = new ColorParameter(new Color(0f, 0f, 0f, 1f));
        public FloatParameter intensity = new FloatParameter(0f);
        public FloatParameter smoothness = new FloatParameter(0.2f);
    }

    public class PostProcessProfile : Object {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings {
            foreach (var s in settings)
                if (s.GetType() == typeof(T)) throw new InvalidOperationException("Effect already exists in the stack");
            T effect = (T)Activator.CreateInstance(typeof(T));
            settings.Add(effect);
            return effect;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings {
            outSetting = null;
            foreach (var s in settings)
                if (s.GetType() == typeof(T)) { outSetting = (T)s; return true; }
            return false;
        }
    }

    public class PostProcessVolume : Behaviour {
        public PostProcessProfile profile;
    }
}
