/*
 * Sets up the scene's look from one call: it creates a directional sun and registers it as the
 * scene sun, tunes the sky material when it loads, and sets trilight ambient and exponential fog.
 * It then points the given camera at the skybox with MSAA, post processing and SMAA, and adds a
 * global volume whose runtime profile holds tonemapping, bloom, colour adjustments and vignette.
 * Each call creates a new Sun and a new Post Processing object.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace CitySim
{
    /// <summary>
    /// Sun, sky, fog, and volume post on the main camera.
    /// </summary>
    public static class Atmosphere
    {
        public static Light Build(Camera cam)
        {
            // Sun: warm, raking
            var sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.color = new Color(1f, 0.95f, 0.84f);
            sun.intensity = 1.55f;
            sun.shadows = LightShadows.Soft;
            sun.shadowStrength = 0.82f;
            sun.transform.rotation = Quaternion.Euler(42f, -32f, 0f);
            // Registering the light as RenderSettings.sun lets a procedural skybox place its sun
            // disc along this light's direction.
            RenderSettings.sun = sun;

            // Procedural sky gradient, with the gameplay palette tuned in
            var sky = Resources.Load<Material>("Materials/Sky");
            // Without the material the current skybox stays, but ambient and fog below are still
            // set.
            if (sky != null)
            {
                // These writes go to the loaded material itself, so every user of that asset sees
                // them.
                sky.SetFloat("_AtmosphereThickness", 1.0f);
                sky.SetFloat("_SunSize", 0.035f);
                sky.SetColor("_SkyTint", new Color(0.50f, 0.62f, 0.85f));
                sky.SetColor("_GroundColor", new Color(0.62f, 0.72f, 0.80f));
                RenderSettings.skybox = sky;
            }
            RenderSettings.ambientMode = AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.50f, 0.62f, 0.80f);
            RenderSettings.ambientEquatorColor = new Color(0.50f, 0.55f, 0.55f);
            RenderSettings.ambientGroundColor = new Color(0.26f, 0.28f, 0.24f);

            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Exponential;
            RenderSettings.fogColor = new Color(0.66f, 0.78f, 0.88f);
            // Exponential fog keeps exp(-density × distance) of the colour: about 0.67 at 1000
            // units and about 0.03 at 9000.
            RenderSettings.fogDensity = 0.0004f;

            cam.clearFlags = CameraClearFlags.Skybox;
            cam.allowMSAA = true;       // Foliage alpha coverage wants MSAA
            var cameraData = cam.GetUniversalAdditionalCameraData();
            cameraData.renderPostProcessing = true;
            // SMAA is a post-processing pass, so it depends on renderPostProcessing above.
            cameraData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            cameraData.antialiasingQuality = AntialiasingQuality.High;

            var volGo = new GameObject("Post Processing");
            var vol = volGo.AddComponent<Volume>();
            vol.isGlobal = true;
            // Passing true to Add marks every parameter of the new component as overridden; the
            // Override calls then set the values.
            var p = ScriptableObject.CreateInstance<VolumeProfile>();
            var tone = p.Add<Tonemapping>(true);
            tone.mode.Override(TonemappingMode.ACES);
            var bloom = p.Add<Bloom>(true);
            // Only pixels brighter than 1.0 bloom, so ordinary lit surfaces mostly stay out of it.
            bloom.threshold.Override(1.0f);
            bloom.intensity.Override(0.35f);
            bloom.scatter.Override(0.6f);
            var col = p.Add<ColorAdjustments>(true);
            col.saturation.Override(14f);
            col.contrast.Override(10f);
            col.postExposure.Override(0.15f);
            var vig = p.Add<Vignette>(true);
            vig.intensity.Override(0.22f);
            vig.smoothness.Override(0.6f);
            vol.sharedProfile = p;
            return sun;
        }
    }
}
