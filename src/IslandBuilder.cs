/*
 * Turns a height field into the island's ground. Build makes a copy of the terrain material and
 * gives it the baked control map, the albedo and normal arrays, the level height and the region
 * size. It then splits the height grid into chunk meshes of at most 128×128 quads, and all of them
 * share that one material. BuildChunk reads heights straight from hf.Y and normals from NormalAt,
 * so both copies of a vertex on a chunk border come out the same. The bake methods sample the
 * field once per data cell at the cell centre. Ground mixes height, water class, slope, tree cover
 * and Perlin noise into one colour per texel, and PaintGround writes those colours into a texture.
 */
using CitySim.Simulation.Region;
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// Turns the height field into meshes with per-vertex position, normal and
    /// region-normalised uv, in 128x128-quad chunks (under the 16-bit index
    /// limit; adjacent chunks duplicate their shared edge vertices). Also
    /// bakes the terrain control map and the water depth map.
    /// </summary>
    public static class IslandBuilder
    {
        /// <summary>
        /// A 128×128-quad chunk has 129×129 = 16641 vertices, which fits the UInt16 index format
        /// that BuildChunk sets.
        /// </summary>
        private const int ChunkQuads = 128;
        // Ground texels per tile.
        private const int TexPerTile = 3;

        public static GameObject Build(RegionHeightField hf, Material terrainMaterial)
        {
            var root = new GameObject("Island");
            // The copy carries this island's control map, so the shared asset is not changed; the
            // caller owns both the copy and the texture.
            var mat = new Material(terrainMaterial) { name = "Terrain (runtime)" };
            mat.SetTexture("_Control", BakeControlMap(hf));
            mat.SetTexture("_AlbedoArr", Resources.Load<Texture2DArray>("Terrain/TerrainAlbedo"));
            mat.SetTexture("_NormalArr", Resources.Load<Texture2DArray>("Terrain/TerrainNormal"));
            mat.SetFloat("_LevelHeight", RegionHeightField.LevelHeight);
            mat.SetVector("_RegionSize", new Vector4(hf.RegionWidth, hf.RegionDepth, 0f, 0f));

            int NX = hf.NX, NZ = hf.NZ;
            // With NX vertices per row there are NX−1 quads, so the loops step over quad origins.
            // For NX = 300 the chunks start at 0, 128 and 256, and the last one is min(128,
            // 299−256) = 43 quads wide.
            for (int z0 = 0; z0 < NZ - 1; z0 += ChunkQuads)
            {
                for (int x0 = 0; x0 < NX - 1; x0 += ChunkQuads)
                {
                    int qx = Mathf.Min(ChunkQuads, NX - 1 - x0);
                    int qz = Mathf.Min(ChunkQuads, NZ - 1 - z0);
                    var go = new GameObject($"Chunk {x0},{z0}");
                    go.transform.SetParent(root.transform, false);
                    go.AddComponent<MeshFilter>().sharedMesh = BuildChunk(hf, x0, z0, qx, qz);
                    var r = go.AddComponent<MeshRenderer>();
                    r.sharedMaterial = mat;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    r.receiveShadows = true;
                }
            }
            return root;
        }

        private static Mesh BuildChunk(RegionHeightField hf, int ox, int oz, int qx, int qz)
        {
            // A chunk's last vertex row and column sit at ox+qx and oz+qz, which is the next
            // chunk's first row and column, so border vertices exist in both meshes.
            int VX = qx + 1, VZ = qz + 1;
            var verts = new Vector3[VX * VZ];
            var normals = new Vector3[VX * VZ];
            var uvs = new Vector2[VX * VZ];
            // One world unit per grid step, so a vertex's world x and z equal its grid indices.
            float s = 1f;
            for (int j = 0; j < VZ; j++)
            {
                for (int i = 0; i < VX; i++)
                {
                    int x = ox + i, z = oz + j;
                    float wx = x * s, wz = z * s;
                    // hf.Y is row-major with NX entries per row.
                    verts[j * VX + i] = new Vector3(wx, hf.Y[z * hf.NX + x], wz);
                    normals[j * VX + i] = hf.NormalAt(wx, wz);
                    // UVs run from 0 to 1 across the region; x = 256 with a region width of 512
                    // gives 0.5.
                    uvs[j * VX + i] = new Vector2(wx / hf.RegionWidth, wz / hf.RegionDepth);
                }
            }
            var tris = new int[qx * qz * 6];
            int ti = 0;
            for (int j = 0; j < qz; j++)
            {
                for (int i = 0; i < qx; i++)
                {
                    // a is corner (i, j), b is (i+1, j), c is (i, j+1) and d is (i+1, j+1). The
                    // order a, c, b is clockwise seen from above, which Unity draws as the front
                    // face.
                    int a = j * VX + i, b = a + 1, c = a + VX, d = c + 1;
                    tris[ti++] = a; tris[ti++] = c; tris[ti++] = b;
                    tris[ti++] = b; tris[ti++] = c; tris[ti++] = d;
                }
            }
            var mesh = new Mesh { name = "IslandChunk", indexFormat = UnityEngine.Rendering.IndexFormat.UInt16 };
            mesh.vertices = verts;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateBounds();
            return mesh;
        }

        // --- textures ------------------------------------------------------

        private static Texture2D PaintGround(RegionHeightField hf)
        {
            var t = hf.Terrain;
            // Each data tile gets TexPerTile texels per side, so a 512-wide terrain gives a
            // 1536-wide texture.
            int W = t.Width * TexPerTile, H = t.Height * TexPerTile;
            var px = new Color32[W * H];
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    // The sample is taken at the texel centre: texel 0 maps to world 0.5/3 ≈ 0.17.
                    float wx = (x + 0.5f) / TexPerTile, wz = (y + 0.5f) / TexPerTile;
                    px[y * W + x] = Ground(hf, wx, wz, x, y);
                }
            }
            // This is an sRGB colour texture with mipmaps, and Apply(true, false) generates them.
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, true, false) { name = "IslandGround" };
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 8;
            tex.SetPixels32(px);
            tex.Apply(true, false);
            return tex;
        }

        /// <summary>
        /// off shifts the sample point (z by 0.7×off), so calls with different offsets read
        /// different parts of the Perlin field.
        /// </summary>
        private static float Noise(float x, float z, float scale, float off)
            => Mathf.PerlinNoise(x * scale + off, z * scale + off * 0.7f);

        /// <summary>Control map: R = tree cover, one texel per data cell,
        /// bilinear so cell edges blend.</summary>
        public static Texture2D BakeControlMap(RegionHeightField hf)
        {
            var t = hf.Terrain;
            int W = t.Width, H = t.Height;
            var px = new Color32[W * H];
            for (int z = 0; z < H; z++)
            {
                for (int x = 0; x < W; x++)
                {
                    float cover = hf.TreeCoverAt(x + 0.5f, z + 0.5f);
                    // Cover is clamped before scaling to a byte; 0.4 becomes 102.
                    byte r = (byte)Mathf.RoundToInt(Mathf.Clamp01(cover) * 255f);
                    px[z * W + x] = new Color32(r, 0, 0, 255);
                }
            }
            // The last argument marks the data as linear, so the shader reads raw cover values
            // with no sRGB conversion.
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false, true) { name = "TerrainControl" };
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.SetPixels32(px);
            tex.Apply(false, false);
            return tex;
        }

        /// <summary>Water column depth from the seabed to the sea plane,
        /// normalised to 0..1 by maxDepth, one texel per data cell, for the
        /// ocean shader's depth-reveal.</summary>
        public static Texture2D BakeDepthMap(RegionHeightField hf, float maxDepth)
        {
            var t = hf.Terrain;
            int W = t.Width, H = t.Height;
            var px = new Color32[W * H];
            for (int z = 0; z < H; z++)
            {
                for (int x = 0; x < W; x++)
                {
                    float h = hf.HeightAt(x + 0.5f, z + 0.5f);
                    // Land (h ≥ 0) gives 0 and anything deeper than maxDepth gives 255; h = −0.8
                    // with maxDepth 3.2 gives 0.25, stored as 64.
                    float norm = Mathf.Clamp01(-h / maxDepth);
                    byte c = (byte)Mathf.RoundToInt(norm * 255f);
                    px[z * W + x] = new Color32(c, c, c, 255);
                }
            }
            var tex = new Texture2D(W, H, TextureFormat.RGBA32, false, true) { name = "WaterDepth" };
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;   // smooth column gradients
            tex.SetPixels32(px);
            tex.Apply(false, false);
            return tex;
        }

        // Ground palette.
        private static readonly Color Sand = new Color(0.80f, 0.72f, 0.52f);
        private static readonly Color WetSand = new Color(0.56f, 0.49f, 0.34f);
        private static readonly Color SeabedShallow = new Color(0.72f, 0.66f, 0.48f);
        private static readonly Color SeabedDeep = new Color(0.10f, 0.17f, 0.24f);
        private static readonly Color LakeBed = new Color(0.30f, 0.34f, 0.24f);
        private static readonly Color GrassLush = new Color(0.27f, 0.45f, 0.16f);
        private static readonly Color GrassMid = new Color(0.40f, 0.50f, 0.20f);
        private static readonly Color GrassDry = new Color(0.58f, 0.52f, 0.30f);
        private static readonly Color Rock = new Color(0.47f, 0.43f, 0.38f);
        private static readonly Color RockHigh = new Color(0.62f, 0.59f, 0.55f);
        private static readonly Color Forest = new Color(0.09f, 0.26f, 0.09f);

        private static Color Ground(RegionHeightField hf, float wx, float wz, int px, int py)
        {
            float h = hf.HeightAt(wx, wz);
            byte wc = hf.WaterClassAt(wx, wz);

            // per-pixel variation noise
            float n1 = Noise(wx, wz, 0.045f, 3.1f);
            float n2 = Noise(wx, wz, 0.19f, 8.2f);
            float n3 = Noise(wx, wz, 0.9f, 1.7f);           // tiny breakup
            // Per-texel brightness jitter between 0.93 and 1.07, keyed on pixel coordinates rather
            // than world position.
            float cell = 0.93f + 0.14f * Mathf.PerlinNoise(px * 0.8f, py * 0.8f);

            if (h < 0f)
            {
                // Lake water is drawn as lake bed; any other class under water uses the sea
                // colours.
                bool lake = wc == RegionTerrain.Lake;
                // 3.2 is the same depth scale Bootstrap gives the sea's depth map.
                float depth = Mathf.Clamp01(-h / 3.2f);
                var c = lake ? Color.Lerp(SeabedShallow * 0.8f, LakeBed, depth)
                             : Color.Lerp(SeabedShallow, SeabedDeep, Mathf.Sqrt(depth));
                return c * (0.90f + 0.2f * n2) * cell;
            }

            Vector3 nrm = hf.NormalAt(wx, wz);
            // steep is 0 on flat ground and grows as the normal tilts.
            float steep = 1f - nrm.y;

            // shoreline: wet sand just above the water, sand where low
            if (h < 0.12f) return Color.Lerp(WetSand, Sand, h / 0.12f) * cell;
            // Sand fades from full at h ≤ 0.15 to none at h ≥ 0.75; h = 0.45 gives 0.5.
            float sandAmt = Mathf.Clamp01((0.75f - h) / 0.6f);

            // grass: lush in noise pockets, drier higher up
            Color grass = Color.Lerp(Color.Lerp(GrassLush, GrassMid, Mathf.Clamp01(n1 * 1.4f + h * 0.05f)),
                                     GrassDry, Mathf.Clamp01((h - 4f) / 9f) * (0.4f + n2 * 0.6f));
            grass *= (0.88f + 0.24f * n2);

            // forest floor where tree cover is high, fading out on steep slopes
            float cover = hf.TreeCoverAt(wx, wz);
            // Forest floor starts at cover 0.25 and is nearly full by 0.70 (0.45 × 2.2 ≈ 0.99). It
            // fades out as steep goes from 0.12 to about 0.29.
            float forest = Mathf.Clamp01((cover - 0.25f) * 2.2f) * (0.7f + 0.3f * n3) *
                           (1f - Mathf.Clamp01((steep - 0.12f) * 6f));
            Color world = Color.Lerp(grass, Forest * (0.8f + 0.5f * n3), forest);

            // Rock comes from slope (full by steep ≈ 0.28) plus up to 0.7 more from height between
            // 14 and 20; the sum is clamped below.
            float rockAmt = Mathf.Clamp01((steep - 0.1f) * 5.5f) + Mathf.Clamp01((h - 14f) / 6f) * 0.7f;
            Color rock = Color.Lerp(Rock, RockHigh, Mathf.Clamp01((h - 8f) / 14f)) * (0.85f + 0.3f * n3);
            // Rock is layered over the grass and forest first, then sand; sand's weight is halved
            // under full forest.
            return Color.Lerp(Color.Lerp(world, rock, Mathf.Clamp01(rockAmt)), Sand, sandAmt * (1f - forest * 0.5f)) * cell;
        }
    }
}
