// Stand-in for the engine's render pipeline (Unity's core and Universal pipelines), which can't be
// had here: what src/ sets on cameras, volumes and post effects is held and does nothing more.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum AmbientMode { Trilight }
    public enum IndexFormat { UInt16 }

    public sealed class Volume : Behaviour
    {
        public bool isGlobal;
        public VolumeProfile sharedProfile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored here, so every parameter keeps overrideState false.
        /// URP's VolumeProfile.Add sets all overrides to that argument. It also throws when the
        /// profile already holds a component of that type, where this stub adds a second one.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public sealed class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { SubpixelMorphologicalAntiAliasing }
    public enum AntialiasingQuality { High }
    public enum TonemappingMode { ACES }

    public sealed class UniversalAdditionalCameraData : Component
    {
        public bool renderPostProcessing;
        public AntialiasingMode antialiasing;
        public AntialiasingQuality antialiasingQuality;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's pipeline data, added on first use.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera cam)
        {
            var data = cam.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : cam.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public readonly VolumeParameter<TonemappingMode> mode = new VolumeParameter<TonemappingMode>();
    }

    public sealed class Bloom : VolumeComponent
    {
        public readonly VolumeParameter<float> threshold = new VolumeParameter<float>();
        public readonly VolumeParameter<float> intensity = new VolumeParameter<float>();
        public readonly VolumeParameter<float> scatter = new VolumeParameter<float>();
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public readonly VolumeParameter<float> saturation = new VolumeParameter<float>();
        public readonly VolumeParameter<float> contrast = new VolumeParameter<float>();
        public readonly VolumeParameter<float> postExposure = new VolumeParameter<float>();
    }

    public sealed class Vignette : VolumeComponent
    {
        public readonly VolumeParameter<float> intensity = new VolumeParameter<float>();
        public readonly VolumeParameter<float> smoothness = new VolumeParameter<float>();
    }
}
