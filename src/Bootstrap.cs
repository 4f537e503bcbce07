using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using CitySim.Simulation.Core;
using CitySim.Simulation.Region;
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// Client bootstrap for the island view. It sets up the camera and the
    /// atmosphere, then builds the terrain, the instanced vegetation, the sea
    /// and the plot overlay, and handles the view input.
    /// </summary>
    public sealed class Bootstrap : MonoBehaviour
    {
        /// <summary>
        /// Default seed when no -seed argument parses; R replaces it with a random one.
        /// </summary>
        public ulong Seed = 20261011UL;

        private RegionHeightField _field;
        private RegionTerrain _terrain;
        private RegionTerrainOptions _options;
        private GameObject _world;
        private OrbitCamera _orbit;
        private string _status = "";
        private PlotOverlay _plots;
        private int _selected = -1;
        private Material _water;

        private void Start()
        {
            Application.targetFrameRate = 60;
            ParseArgs();
            Init();
        }

        public void Init()
        {
            // Camera and atmosphere are created first so there is always
            // something on screen, then the island.
            var camGo = new GameObject("Region Camera");
            camGo.tag = "MainCamera";           // for Camera.main in ForestRenderer
            _cam = camGo.AddComponent<Camera>();
            _cam.fieldOfView = 38f;
            _cam.nearClipPlane = 1f;
            _cam.farClipPlane = 9000f;
            camGo.AddComponent<AudioListener>();
            _orbit = camGo.AddComponent<OrbitCamera>();
            _orbit.Cam = _cam;

            Atmosphere.Build(_cam);
            BuildIsland(Seed);
        }

        private void ParseArgs()
        {
            var args = Environment.GetCommandLineArgs();
            // Stops one short of the end so args[i + 1] always exists; a trailing "-seed" with no
            // value is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-seed")
                {
                    // A value that does not parse keeps the default.
                    if (ulong.TryParse(args[i + 1], out var seed)) Seed = seed;
                }
            }
        }

        public void BuildIsland(ulong seed)
        {
            // Destroy is deferred to the end of the frame, so the old world and the new one both
            // exist for this frame.
            if (_world != null) Destroy(_world);
            // The runtime water material and its depth map are not freed with the world.
            if (_water != null) { Destroy(_water.GetTexture("_DepthMap")); Destroy(_water); }
            Seed = seed;

            var tableAsset = Resources.Load<TextAsset>("data/region/terrain.json");
            // The table is reloaded and reparsed on every build, so edits to the terrain data show
            // on the next rebuild.
            _options = RegionTerrainOptions.FromTable(DataTable.Parse(tableAsset.text));

            var sw = Stopwatch.StartNew();
            RegionGenResult result = RegionGenerator.Generate(_options, seed);
            // On failure the previous world is already destroyed and _terrain, _field and _plots
            // keep their old values, so the screen shows only the status line.
            if (!result.Success)
            {
                _status = $"Seed {seed} did not make a usable island.";
                return;
            }

            _terrain = result.Terrain;
            _field = new RegionHeightField(_terrain);

            _world = new GameObject("World");
            var island = IslandBuilder.Build(_field, Resources.Load<Material>("Materials/Terrain"));
            island.transform.SetParent(_world.transform, false);

            // Vegetation: instanced trees, bucketed per cell for culling.
            var forestRoot = new GameObject("Forest");
            forestRoot.transform.SetParent(_world.transform, false);
            _forest = forestRoot.AddComponent<ForestRenderer>();
            _forest.Build(_field, Resources.Load<Material>("Materials/Foliage"), seed);
            Debug.Log($"Trees placed: {_forest.TreeCount}");

            // Sea: a flat plane at height 0 with a baked depth map for the
            // shore reveal.
            var sea = GameObject.CreatePrimitive(PrimitiveType.Plane);
            sea.name = "Sea";
            // The plane's collider is removed at once, not at frame end, so it never takes clicks
            // meant for the plots.
            UnityEngine.Object.DestroyImmediate(sea.GetComponent<Collider>());
            sea.transform.SetParent(_world.transform, false);
            // Centred on the map; the plane is scaled by width on both axes, so for a 512-wide map
            // the sea spans 10240 units and reaches well past the far clip.
            sea.transform.position = new Vector3(_terrain.Width / 2f, 0f, _terrain.Height / 2f);
            sea.transform.localScale = new Vector3(_terrain.Width * 2f, 1f, _terrain.Width * 2f);
            var mr = sea.GetComponent<MeshRenderer>();
            // Per-instance copy of the water material carries the depth map.
            var wmat = _water = new Material(Resources.Load<Material>("Materials/Water")) { name = "Water (runtime)" };
            // The 3.2 here must match _MaxDepth below and the depth scale in IslandBuilder.Ground,
            // or the shore reveal and the baked seabed colours drift apart.
            wmat.SetTexture("_DepthMap", IslandBuilder.BakeDepthMap(_field, 3.2f));
            wmat.SetVector("_MapRect", new Vector4(0f, 0f, _terrain.Width, _terrain.Height));
            wmat.SetFloat("_MaxDepth", 3.2f);
            wmat.SetFloat("_FoamWidth", 0.30f);
            mr.sharedMaterial = wmat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;

            // Plots: a fixed grid overlay; every plot is shown as free for now.
            var plotsRoot = new GameObject("Plots");
            plotsRoot.transform.SetParent(_world.transform, false);
            _plots = plotsRoot.AddComponent<PlotOverlay>();
            _plots.Field = _field;
            _plots.LineMaterial = Resources.Load<Material>("Materials/Line");
            _plots.Cols = _options.Cols;
            _plots.Rows = _options.Rows;
            _plots.PlotSize = _options.PlotSize;
            _plots.Build();
            // The handler is set after Build, so any clicks during Build are not reported.
            _plots.PlotClicked = OnPlotClicked;

            _orbit.Bounds = new Vector2(_terrain.Width, _terrain.Height);
            _orbit.MinDistance = 60f;
            // For a 512-wide map zoom tops out at about 717 units, and the initial view sits at
            // about 440.
            _orbit.MaxDistance = _terrain.Width * 1.4f;
            _orbit.SnapTo(new Vector3(_terrain.Width / 2f, 0f, _terrain.Height / 2f - 20f),
                          yaw: 0f, pitch: 52f, dist: _terrain.Width * 0.86f);
            // A rebuild clears the selection, so Escape has nothing to fly back from on the new
            // island.
            _selected = -1;

            // Attempt is zero-based, so the first try reads "attempt 1".
            _status = $"Island {seed} ready ({sw.ElapsedMilliseconds} ms, attempt {_terrain.Attempt + 1})";
            Debug.Log(_status);
        }

        private void OnPlotClicked(int index)
        {
            _selected = index;
            var c = _plots.PlotCentre(index);
            // Clamped at 0 so a plot over water is viewed from the sea surface, not the seabed.
            c.y = Mathf.Max(0f, _field.HeightAt(c.x, c.z));
            // Smooth fly-in, then hold at a view you could found a city from
            _orbit.FlyTo(c, yaw: 0f, pitch: 62f, dist: _options.PlotSize * 0.95f, 1.4f);
            // Overwritten by the next rebuild or left as is after Escape.
            _status = $"{_plots.PlotName(index)}: free. Founding and the city view come in a later step.";
        }

        private void Update()
        {
            // Range(1, int.MaxValue) excludes the upper bound and never yields 0 or a negative, so
            // the cast to ulong stays positive.
            if (Input.GetKeyDown(KeyCode.R)) BuildIsland((ulong)UnityEngine.Random.Range(1, int.MaxValue));
            // Only acts while a plot is selected; the fly-back target matches the initial view set
            // in BuildIsland.
            if (Input.GetKeyDown(KeyCode.Escape) && _selected >= 0)
            {
                _selected = -1;
                _orbit.FlyTo(new Vector3(_terrain.Width / 2f, 0f, _terrain.Height / 2f - 20f),
                             yaw: 0f, pitch: 52f, dist: _terrain.Width * 0.86f, 1.2f);
            }
        }

        private void OnGUI()
        {
            // A new style is built on every OnGUI call, which runs several times per frame.
            var style = new GUIStyle(GUI.skin.label) { fontSize = 15 };
            GUI.Label(new Rect(14, 10, 900, 24),
                $"CitySim region view   seed {Seed}", style);
            GUI.Label(new Rect(14, 32, 900, 24),
                "Right drag: rotate   Wheel: zoom   WASD: move   Q/E: turn   Click a plot: zoom in   Esc: back   R: new island", style);
            GUI.Label(new Rect(14, 54, 1200, 24), _status, style);
            // The hover tip is hidden while zoomed into a plot.
            if (_plots != null && _plots.Hovered >= 0 && _selected < 0)
            {
                Vector2 m = Event.current.mousePosition;
                GUI.Box(new Rect(m.x + 16, m.y + 12, 150, 28), _plots.PlotName(_plots.Hovered) + "  (free)");
            }
        }

        /// <summary>For screenshot runs: position the camera.</summary>
        public void SetView(float yaw, float pitch, float dist, Vector3 target)
        {
            // Assumes Init has run; _orbit is null before Start.
            _orbit.SnapTo(target, yaw, pitch, dist);
        }

        public ForestRenderer Forest => _forest;

        /// <summary>Screenshot harness needs the camera regardless of which path built the scene.</summary>
        public Camera RegionCamera => _cam;

        private ForestRenderer _forest;
        private Camera _cam;
    }
}
