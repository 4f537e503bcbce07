using System.Collections.Generic;
using CitySim.Simulation.Region;
using UnityEngine;
using UnityEngine.Rendering;

namespace CitySim
{
    /// <summary>
    /// Vegetation via Graphics.RenderMeshInstanced, with lod views selected
    /// per cell by camera distance and frustum planes tested against each
    /// cell's bounds (the instances are fixed once placed). Culling is
    /// frustum-only, with bounds padded for crown radius.
    /// </summary>
    public sealed class ForestRenderer : MonoBehaviour
    {
        /// <summary>
        /// For a 512-wide map this gives 16 by 16 cells; a width not divisible by 32 leaves a
        /// partial last column.
        /// </summary>
        public const int CellSize = 32;

        private Mesh[] _broad = new Mesh[2];
        private Mesh[] _coni = new Mesh[2];

        public float Lod0Distance = 190f;
        public bool CastShadows = true;

        private sealed class Cell
        {
            public Bounds Bounds;           // world space, cpu frustum tests
            public Matrix4x4[] Broadleaf;
            public Matrix4x4[] Conifer;
        }

        private Cell[] _cells;
        private int _cellsX, _cellsZ;
        private Material _material;
        public int TreeCount;

        public void Build(RegionHeightField hf, Material material, ulong seed)
        {
            _material = material;
            _broad[0] = TreeMeshes.Broadleaf(0); _broad[1] = TreeMeshes.Broadleaf(1);
            _coni[0] = TreeMeshes.Conifer(0); _coni[1] = TreeMeshes.Conifer(1);
            var t = hf.Terrain;
            _cellsX = Mathf.CeilToInt(t.Width / (float)CellSize);
            _cellsZ = Mathf.CeilToInt(t.Height / (float)CellSize);
            var broad = new List<Matrix4x4>[_cellsX * _cellsZ];
            var coni = new List<Matrix4x4>[_cellsX * _cellsZ];

            // vegetation stream from the island seed
            var rng = new System.Random((int)(seed % int.MaxValue));
            TreeCount = 0;
            for (int z = 0; z < t.Height; z++)
            {
                for (int x = 0; x < t.Width; x++)
                {
                    // Trees is indexed row-major with z as the row, in data order.
                    if (!t.Trees[z * t.Width + x]) continue;
                    // A copse: one or two trees, scattered within the cell
                    int n = rng.NextDouble() < 0.45 ? 2 : 1;
                    for (int k = 0; k < n; k++)
                    {
                        float wx = x + 0.15f + (float)rng.NextDouble() * 0.7f;
                        // Data row z is flipped to world z, so data row 0 lies at the far edge of
                        // the map.
                        float wz = (t.Height - z - 1) + 0.15f + (float)rng.NextDouble() * 0.7f;
                        float h = hf.HeightAt(wx, wz);
                        // Trees are dropped below height 0.25 and on slopes steeper than about 37
                        // degrees (normal y < 0.8).
                        if (h < 0.25f || hf.NormalAt(wx, wz).y < 0.80f) continue;
                        // Height is divided by the level height, giving levels; above roughly
                        // 8.5 levels (6.5 to 10.5 with jitter) a tree becomes a conifer.
                        bool conifer = h / RegionHeightField.LevelHeight >
                                       8.5f + (float)(rng.NextDouble() - 0.5) * 4f;
                        float s = (conifer ? 0.85f : 0.80f) + (float)rng.NextDouble() * 0.7f;
                        if (k != 0) s *= 0.80f;           // the rest of the copse is a bit smaller
                        var m = Matrix4x4.TRS(new Vector3(wx, h - 0.05f, wz),
                                              Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f),
                                              new Vector3(s, s * (0.9f + (float)rng.NextDouble() * 0.3f), s));
                        // Clamped so that a partial last cell holds the trees past the last full
                        // cell boundary.
                        int cx = Mathf.Min(x / CellSize, _cellsX - 1);
                        int cz = Mathf.Min((t.Height - 1 - z) / CellSize, _cellsZ - 1);
                        int ci = cx + cz * _cellsX;
                        var bucket = conifer ? (coni[ci] ??= new List<Matrix4x4>())
                                             : (broad[ci] ??= new List<Matrix4x4>());
                        bucket.Add(m);
                        TreeCount++;
                    }
                }
            }

            // Bounds for culling, padded for crown radius.
            _cells = new Cell[_cellsX * _cellsZ];
            for (int i = 0; i < _cells.Length; i++)
            {
                int cx = i % _cellsX, cz = i / _cellsX;
                // Bounds span a fixed 0 to 40 in height regardless of terrain, so trees above 40
                // may be culled too early.
                float minY = 0f, maxY = 40f;
                _cells[i] = new Cell
                {
                    Bounds = new Bounds(
                        new Vector3((cx + 0.5f) * CellSize, (minY + maxY) * 0.5f, (cz + 0.5f) * CellSize),
                        new Vector3(CellSize + 4f, maxY - minY, CellSize + 4f)),
                    Broadleaf = broad[i]?.ToArray(),
                    Conifer = coni[i]?.ToArray(),
                };
            }
        }

        /// <summary>
        /// Camera.main finds the camera through the MainCamera tag set in Bootstrap.Init.
        /// </summary>
        private void Update() => Draw(Camera.main, null);

        /// <summary>Draws the cells visible from cam; if only is non-null,
        /// rendering is restricted to that camera (screenshot capture from a
        /// side camera).</summary>
        public void Draw(Camera cam, Camera only)
        {
            if (_cells == null || cam == null) return;
            var planes = GeometryUtility.CalculateFrustumPlanes(cam);
            var camPos = cam.transform.position;
            foreach (var c in _cells)
            {
                // Empty cells were left null, not zero-length, and are skipped before any culling
                // work.
                if (c.Broadleaf == null && c.Conifer == null) continue;
                if (!GeometryUtility.TestPlanesAABB(planes, c.Bounds)) continue;
                float d = (c.Bounds.center - camPos).magnitude;
                // Only lod 0 casts shadows, so distant trees neither cost shadow passes nor show
                // in them.
                int lod = d < Lod0Distance ? 0 : 1;
                var rp = new RenderParams(_material)
                {
                    worldBounds = c.Bounds,
                    shadowCastingMode = CastShadows && lod == 0 ? ShadowCastingMode.On
                                                                : ShadowCastingMode.Off,
                    receiveShadows = true,
                };
                if (only != null) rp.camera = only;
                if (c.Broadleaf != null)
                    Graphics.RenderMeshInstanced(rp, _broad[lod], 0, c.Broadleaf);
                if (c.Conifer != null)
                    Graphics.RenderMeshInstanced(rp, _coni[lod], 0, c.Conifer);
            }
        }
    }
}
