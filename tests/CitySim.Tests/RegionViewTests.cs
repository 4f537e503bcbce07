/*
 * Drives the region view as the player does, through the View helper and the stub engine. Each
 * test starts the scene, sets keys, pointer and scroll through Input, and runs frames with
 * EngineLoop.RunFrame. It then checks the objects it finds by name, GUI.Texts, Graphics.Drawn and
 * the orbit camera's state, which hold only the last frame's texts and draws. The last test builds
 * a terrain by hand to check the height field alone.
 */
using System;
using System.IO;
using System.Linq;
using CitySim.Simulation.Region;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace CitySim.Tests
{
    /// <summary>Each job of the region view, through Bootstrap as the player runs it.</summary>
    public class RegionViewTests
    {
        /// <summary>
        /// The orbit target of the starting overview; Escape from a selected plot flies back to it.
        /// </summary>
        private static readonly Vector3 Overview = new Vector3(256f, 0f, 236f);

        [Fact]
        public void StartBuildsTheCameraTheAtmosphereAndTheDefaultIsland()
        {
            var b = View.Start();

            Assert.Equal("CitySim region view   seed 20261011", GUI.Texts[0]);
            Assert.Matches(@"^Island 20261011 ready \(\d+ ms, attempt \d+\)$", View.Status);
            Assert.True(Camera.main != null && GameObject.Find("Sun") != null);
            Assert.Equal(16, GameObject.Find("Island").transform.childCount);
            Assert.True(b.Forest.TreeCount > 0);
            Assert.True(View.Find<MeshRenderer>("Sea").sharedMaterial.GetTexture("_DepthMap") != null);
            Assert.True(View.Find<PlotOverlay>("Plots") != null);
        }

        [Fact]
        public void RBuildsAnotherIslandInPlaceOfTheOld()
        {
            var b = View.Start();
            var old = GameObject.Find("World");

            Input.SetKey(KeyCode.R, true);
            EngineLoop.RunFrame();

            Assert.True(old == null);
            Assert.True(GameObject.Find("World") != null);
            Assert.NotEqual(20261011UL, b.Seed);
            Assert.StartsWith($"Island {b.Seed} ready (", View.Status);
        }

        [Fact]
        public void ASeedWithNoUsableIslandSaysSo()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "data", "region", "terrain.json.txt");
            string shipped = File.ReadAllText(path);
            var b = View.Start();
            try
            {
                var table = JObject.Parse(shipped);
                // With minLand at 0.99 no island passes, so R fails on every attempt; the finally
                // block puts the shipped table back on disk for the tests that read it later.
                table["minLand"] = 0.99;
                File.WriteAllText(path, table.ToString());
                View.Press(KeyCode.R);
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }

            Assert.Equal($"Seed {b.Seed} did not make a usable island.", View.Status);
            Assert.True(GameObject.Find("World") == null);
        }

        [Fact]
        public void TerrainPutsTheSeaBelowZeroAndCoversTheGrid()
        {
            View.Start();
            var field = View.Find<PlotOverlay>("Plots").Field;
            var t = field.Terrain;
            // Heights holds one value per grid corner, Width + 1 to a row, with row 0 at z =
            // Height. For Width 4 and Height 4, index 12 is column 2, row 2, so px is 2 and pz is
            // 2.
            int peak = Array.IndexOf(t.Heights, t.Heights.Max());
            float px = peak % (t.Width + 1), pz = t.Height - peak / (t.Width + 1);

            Assert.True(field.HeightAt(0f, 0f) < 0f);
            Assert.True(field.HeightAt(px, pz) > 0f);

            var island = GameObject.Find("Island").transform;
            var bounds = Enumerable.Range(0, island.childCount)
                .Select(i => island.GetChild(i).GetComponent<MeshFilter>().sharedMesh.bounds).ToList();
            // The chunk meshes start at 0 and reach Width and Height, and their areas add up to
            // Width times Height, so together they cover the grid without overlap.
            Assert.Equal(0f, bounds.Min(c => c.min.x));
            Assert.Equal(0f, bounds.Min(c => c.min.z));
            Assert.Equal(t.Width, bounds.Max(c => c.max.x));
            Assert.Equal(t.Height, bounds.Max(c => c.max.z));
            Assert.Equal(t.Width * t.Height, bounds.Sum(c => c.size.x * c.size.z));

            var control = ((Texture2D)island.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_Control")).GetPixels32();
            var depth = ((Texture2D)View.Find<MeshRenderer>("Sea").sharedMaterial.GetTexture("_DepthMap")).GetPixels32();
            // The textures hold one texel per cell with rows flipped: cell row r is texel row
            // Height - 1 - r. With Width 4 and Height 4, tree index 5 gives tx 1 and tz 2.
            int tree = Array.IndexOf(t.Trees, true), tx = tree % t.Width, tz = t.Height - 1 - tree / t.Width;
            Assert.True(control[tz * t.Width + tx].r > 128);
            // The peak corner is clamped into the last texel when it lies on the far edge, and
            // reads depth 0; texel 0, a corner cell, reads the full 255.
            Assert.Equal(0, depth[(int)Math.Min(pz, t.Height - 1) * t.Width + (int)Math.Min(px, t.Width - 1)].r);
            Assert.Equal(255, depth[0].r);
        }

        [Fact]
        public void ForestDrawsWhatTheCameraSeesAtTheRightDetail()
        {
            var b = View.Start();
            // From the starting view only the LOD1 meshes are drawn; from 120 m away both levels
            // are.
            Assert.True(View.Instances("LOD1") > 0);
            Assert.Equal(0, View.Instances("LOD0"));

            b.SetView(0f, 30f, 120f, new Vector3(256f, 0f, 200f));
            EngineLoop.RunFrame();
            Assert.True(View.Instances("LOD0") > 0);
            Assert.True(View.Instances("LOD1") > 0);

            // At yaw 180, with the target off the grid at z = -200, the camera sees no trees, and
            // Drawn, which each frame clears, stays empty.
            b.SetView(180f, 30f, 100f, new Vector3(256f, 0f, -200f));
            EngineLoop.RunFrame();
            Assert.Empty(Graphics.Drawn);

            var side = new GameObject("Side Camera").AddComponent<Camera>();
            // Given the side camera, every draw is recorded as restricted to it.
            b.Forest.Draw(side, side);
            Assert.NotEmpty(Graphics.Drawn);
            Assert.All(Graphics.Drawn, d => Assert.Same(side, d.Camera));

            Assert.True(TreeMeshes.Broadleaf(0).triangles.Length > TreeMeshes.Broadleaf(1).triangles.Length);
            Assert.True(TreeMeshes.Conifer(0).triangles.Length > TreeMeshes.Conifer(1).triangles.Length);
        }

        [Fact]
        public void AtmosphereSetsTheSunFogAndPostEffects()
        {
            View.Start();

            Assert.Same(View.Find<Light>("Sun"), RenderSettings.sun);
            Assert.True(RenderSettings.fog);
            var volume = View.Find<Volume>("Post Processing");
            Assert.True(volume.isGlobal);
            var effects = volume.sharedProfile.components.Select(c => c.GetType()).ToList();
            Assert.Equal(new[] { typeof(Tonemapping), typeof(Bloom), typeof(ColorAdjustments), typeof(Vignette) }, effects);
        }

        [Fact]
        public void HoverNamesThePlotUnderThePointer()
        {
            View.Start();
            var plots = View.Find<PlotOverlay>("Plots");

            // At (400, 300) the pointer is over a plot: a Hover object appears and the last HUD
            // text names the plot as free.
            View.Point(400f, 300f);
            Assert.True(plots.Hovered >= 0);
            Assert.True(GameObject.Find("Hover") != null);
            Assert.Equal(plots.PlotName(plots.Hovered) + "  (free)", GUI.Texts.Last());

            // Off the island the hovered index falls to -1, the Hover object is destroyed and
            // three HUD texts remain.
            View.Point(0f, 720f);
            Assert.Equal(-1, plots.Hovered);
            Assert.True(GameObject.Find("Hover") == null);
            Assert.Equal(3, GUI.Texts.Count);
        }

        [Fact]
        public void ClickFliesToThePlot()
        {
            var b = View.Start();
            var plots = View.Find<PlotOverlay>("Plots");
            View.Point(400f, 300f);
            int plot = plots.Hovered;

            View.Press(KeyCode.Mouse0);
            Assert.Equal($"{plots.PlotName(plot)}: free. Founding and the city view come in a later step.", View.Status);

            // After 90 frames, 1.5 s at 60 a second, the camera sits 256 × 0.95 = 243.2 m from the
            // plot centre. That centre is raised to the ground or to sea level, whichever is
            // higher, and the distance is checked to two decimals.
            View.Frames(90);
            var centre = plots.PlotCentre(plot);
            centre.y = Mathf.Max(0f, plots.Field.HeightAt(centre.x, centre.z));
            Assert.Equal(256f * 0.95f, Vector3.Distance(b.RegionCamera.transform.position, centre), 2);
            Assert.True(plots.Hovered >= 0);
            Assert.Equal(3, GUI.Texts.Count);
        }

        [Fact]
        public void EscapeFliesBackOnlyFromASelectedPlot()
        {
            var b = View.Start();
            var cam = b.RegionCamera.transform;
            var orbit = cam.GetComponent<OrbitCamera>();
            var overview = cam.position;

            View.Press(KeyCode.Escape);
            Assert.False(orbit.Flying);
            View.Near(overview, cam.position);

            View.Point(400f, 300f);
            View.Press(KeyCode.Mouse0);
            View.Frames(90);
            // From a selected plot, Escape starts a flight; 80 frames later the camera and its
            // target are back at the overview.
            View.Press(KeyCode.Escape);
            Assert.True(orbit.Flying);
            View.Frames(80);
            View.Near(overview, cam.position);
            View.Near(Overview, orbit.Target);
        }

        [Fact]
        public void CameraMovesTurnsZoomsOrbitsAndPansWithinItsLimits()
        {
            var b = View.Start();
            var orbit = b.RegionCamera.GetComponent<OrbitCamera>();

            // Holding W for 10 frames moves the target along +z only; holding S for 120 frames
            // drives z down to its limit of 0.
            View.Hold(KeyCode.W, 10);
            Input.SetKey(KeyCode.W, false);
            Assert.True(orbit.Target.z > Overview.z);
            Assert.Equal(Overview.x, orbit.Target.x);
            View.Hold(KeyCode.S, 120);
            Input.SetKey(KeyCode.S, false);
            Assert.Equal(0f, orbit.Target.z);

            // Q and E turn the camera 1 degree a frame: 30 frames of Q give a yaw of -30, and 60
            // frames of E then give +30.
            View.Hold(KeyCode.Q, 30);
            Input.SetKey(KeyCode.Q, false);
            Assert.Equal(-30f, orbit.Yaw, 3);
            View.Hold(KeyCode.E, 60);
            Input.SetKey(KeyCode.E, false);
            Assert.Equal(30f, orbit.Yaw, 3);

            // One frame of scroll, in either direction, clamps the distance to its minimum or its
            // maximum.
            Input.Scroll(5f);
            EngineLoop.RunFrame();
            Assert.Equal(orbit.MinDistance, orbit.Distance);
            Input.Scroll(-5f);
            EngineLoop.RunFrame();
            Assert.Equal(orbit.MaxDistance, orbit.Distance);

            // Right-drag from (0, 360) to (70, 0): the mouse axes read 7 and -36, so yaw gains 7 ×
            // 3 = 21 degrees and pitch stops at its top of 88. Moving on to (70, 720) gives +72 on
            // the y axis, and pitch stops at 25.
            View.Point(0f, 360f);
            View.Hold(KeyCode.Mouse1, 1);
            View.Point(70f, 0f);
            Assert.Equal(88f, orbit.Pitch);
            Assert.Equal(30f + 7f * 3f, orbit.Yaw, 3);
            View.Point(70f, 720f);
            Assert.Equal(25f, orbit.Pitch);
            Input.SetKey(KeyCode.Mouse1, false);

            var before = orbit.Target;
            // A middle-drag to (600, 720) pans the target by more than a metre.
            View.Hold(KeyCode.Mouse2, 1);
            View.Point(600f, 720f);
            Assert.True(Vector3.Distance(before, orbit.Target) > 1f);
            Input.SetKey(KeyCode.Mouse2, false);
        }

        [Fact]
        public void ScreenshotCallsPlaceTheCameraAndHandOutWhatStartBuilt()
        {
            var b = View.Start();

            // Yaw 90 and pitch 0, at 100 m from (100, 10, 200), put the camera at (0, 10, 200),
            // level and facing +x.
            b.SetView(90f, 0f, 100f, new Vector3(100f, 10f, 200f));
            View.Near(new Vector3(0f, 10f, 200f), b.RegionCamera.transform.position);
            View.Near(new Vector3(0f, 90f, 0f), b.RegionCamera.transform.rotation.eulerAngles);
            Assert.Same(Camera.main, b.RegionCamera);
            Assert.Same(View.Find<ForestRenderer>("Forest"), b.Forest);
        }

        [Fact]
        public void NormalAtIsTheSurfaceNormalOnASlope()
        {
            // A ramp rising 0.75 m a metre along x, wholly under the sea so the field adds no relief:
            // a slope of about 37 degrees.
            const int n = 64;
            var t = new RegionTerrain
            {
                Width = n, Height = n, SeaLevel = 1000, Heights = new float[(n + 1) * (n + 1)],
                Water = Enumerable.Repeat(RegionTerrain.Sea, n * n).ToArray(), Trees = new bool[n * n],
            };
            // Column x of the corners gets x × 0.75 metres, expressed in levels, so the surface is
            // y = 0.75x. Its unit normal is (-0.75, 1, 0) / 1.25 = (-0.6, 0.8, 0).
            for (int i = 0; i < t.Heights.Length; i++) t.Heights[i] = i % (n + 1) * 0.75f / RegionHeightField.LevelHeight;

            var normal = new RegionHeightField(t).NormalAt(32f, 32f);

            View.Near(new Vector3(-0.6f, 0.8f, 0f), normal, 0.001f);
        }
    }
}
