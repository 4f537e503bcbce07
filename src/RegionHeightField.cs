using CitySim.Simulation.Region;
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// Height at mesh resolution, bicubically upsampled from the region terrain's corner
    /// heights, blurred, smoothed away from the water and given light noise relief.
    /// </summary>
    public sealed class RegionHeightField
    {
        public readonly RegionTerrain Terrain;
        /// <summary>
        /// HeightAt, the sampling loop and the grid size all assume one sample per metre; NX and NZ
        /// do not scale with Samples.
        /// </summary>
        public const int Samples = 1;   // fine mesh: one quad per world metre
        public const float LevelHeight = 1.6f;
        public readonly int NX, NZ;
        public readonly float[] Y;
        public float RegionWidth => Terrain.Width;
        public float RegionDepth => Terrain.Height;

        public RegionHeightField(RegionTerrain t)
        {
            Terrain = t;
            NX = t.Width + 1;
            NZ = t.Height + 1;
            Y = new float[NX * NZ];
            int cw = t.Width + 1;
            // Heights are later measured from half a level below the sea level, so water cells end
            // near zero.
            float sea = t.SeaLevel - 0.5f;

            // upsample the tile's height field (bicubic); a light blur then smooths the
            // terracing, and the heights are rescaled relative to the water surface.
            for (int z = 0; z < NZ; z++)
                for (int x = 0; x < NX; x++)
                {
                    float tx = x / (float)Samples;
                    // Z is flipped: terrain rows count from the far edge, world z counts from the
                    // near edge.
                    Y[z * NX + x] = Bicubic(t, cw, tx, t.Height - z / (float)Samples);
                }

            // 3 passes of a blur before the terrain noise goes on
            Blur(Y, 3, 2);
            // This must come before the noise so the noise is not blurred away, and after the
            // first blur so it blends already smoothed heights.
            SmoothOpenLand(t);

            // above ground: low-frequency noise adds rises, hollows and shoulders so it
            // reads as living country.
            for (int z = 0; z < NZ; z++)
                for (int x = 0; x < NX; x++)
                {
                    float w = Y[z * NX + x];
                    float n = Mathf.PerlinNoise(x * 0.09f + 11.3f, z * 0.09f + 4.7f) * 0.6f
                            + Mathf.PerlinNoise(x * 0.31f, z * 0.31f + 9f) * 0.25f - 0.43f;      // ~±0.43
                    // Noise fades in over 1.5 levels above the water line, so the shore and water
                    // stay flat.
                    float land = Mathf.Clamp01((w - sea) / 1.5f);       // off the water's new level
                    // For example, w - sea = 2 with n = 0.2 gives (2 + 0.1) * 1.6 = 3.36 world
                    // units.
                    Y[z * NX + x] = (w - sea + n * 0.5f * land) * LevelHeight;
                }
        }

        private static float Corner(RegionTerrain t, int cw, int x, int y)
        {
            // Clamping repeats edge corners, so the 4x4 stencil works at the map border.
            x = Mathf.Clamp(x, 0, t.Width);
            y = Mathf.Clamp(y, 0, t.Height);
            return t.Heights[y * cw + x];
        }
        private static float Cubic(float p0, float p1, float p2, float p3, float f)
        {
            // This is a Catmull-Rom cubic, passing through p1 at f = 0 and p2 at f = 1, so it can
            // overshoot past neighbouring heights.
            return p1 + 0.5f * f * (p2 - p0 +
                f * (2f * p0 - 5f * p1 + 4f * p2 - p3 + f * (3f * (p1 - p2) + p3 - p0)));
        }
        private static float Bicubic(RegionTerrain t, int cw, float x, float y)
        {
            int ix = Mathf.FloorToInt(x), iy = Mathf.FloorToInt(y);
            float fx = x - ix, fy = y - iy;
            var col = new float[4];
            for (int j = -1; j <= 2; j++)
                col[j + 1] = Cubic(Corner(t, cw, ix - 1, iy + j), Corner(t, cw, ix, iy + j),
                                   Corner(t, cw, ix + 1, iy + j), Corner(t, cw, ix + 2, iy + j), fx);
            return Cubic(col[0], col[1], col[2], col[3], fy);
        }

        /// <summary>
        /// Land more than five cells from any water takes a heavily blurred copy of the
        /// heights, so open country rolls gently; near the water the heights stay as they
        /// are, with the border between the two feathered.
        /// </summary>
        private void SmoothOpenLand(RegionTerrain t)
        {
            var heights = (float[])Y.Clone();
            Blur(heights, 3, 6);
            var nearWater = new float[Y.Length];
            for (int z = 0; z < NZ; z++)
                for (int x = 0; x < NX; x++)
                {
                    float near = 0f;
                    // near becomes 1 when any water cell lies within 5 cells; the outer loop stops
                    // once it is found.
                    for (int dz = -5; dz <= 5 && near == 0f; dz++)
                        for (int dx = -5; dx <= 5; dx++)
                        {
                            int sx = Mathf.Clamp(x + dx, 0, t.Width - 1);
                            int sy = Mathf.Clamp(t.Height - (z + dz), 0, t.Height - 1);
                            // Water is indexed per cell (Width × Height), not per corner like
                            // Heights.
                            if (t.Water[sy * t.Width + sx] != RegionTerrain.Land) { near = 1f; break; }
                        }
                    nearWater[z * NX + x] = near;
                }
            Blur(nearWater, 2, 3);                         // feather the edge
            for (int i = 0; i < Y.Length; i++)
                Y[i] = Mathf.Lerp(heights[i], Y[i], Mathf.Clamp01(nearWater[i] * LevelHeight));
        }

        /// <summary>
        /// A separable box blur: horizontal then vertical, with the window cut at the edges so
        /// border cells average fewer samples.
        /// </summary>
        private void Blur(float[] values, int passes, int radius)
        {
            var tmp = new float[values.Length];
            for (int pass = 0; pass < passes; pass++)
            {
                for (int z = 0; z < NZ; z++)
                    for (int x = 0; x < NX; x++)
                    {
                        float sum = 0; int n = 0;
                        for (int dx = -radius; dx <= radius; dx++)
                        {
                            int sx = x + dx;
                            if (sx < 0 || sx >= NX) continue;
                            sum += values[z * NX + sx]; n++;
                        }
                        tmp[z * NX + x] = sum / n;
                    }
                for (int z = 0; z < NZ; z++)
                    for (int x = 0; x < NX; x++)
                    {
                        float sum = 0; int n = 0;
                        for (int dz = -radius; dz <= radius; dz++)
                        {
                            int sz = z + dz;
                            if (sz < 0 || sz >= NZ) continue;
                            sum += tmp[sz * NX + x]; n++;
                        }
                        values[z * NX + x] = sum / n;
                    }
            }
        }

        /// <summary>Height at an arbitrary continuous world position (clamped to the grid).</summary>
        public float HeightAt(float x, float z)
        {
            // The upper clamp sits just under NX - 1, so ix + 1 stays in range at the far edge.
            float sx = Mathf.Clamp(x * Samples, 0f, NX - 1.001f);
            float sz = Mathf.Clamp(z * Samples, 0f, NZ - 1.001f);
            int ix = (int)sx, iz = (int)sz;
            float fx = sx - ix, fz = sz - iz;
            float a = Y[iz * NX + ix], b = Y[iz * NX + ix + 1];
            float c = Y[(iz + 1) * NX + ix], d = Y[(iz + 1) * NX + ix + 1];
            return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fz);
        }

        /// <summary>Outward normal at an arbitrary world position (for snapping props to slopes).</summary>
        public Vector3 NormalAt(float x, float z)
        {
            const float e = 1f;
            float hL = HeightAt(x - e, z), hR = HeightAt(x + e, z);
            float hD = HeightAt(x, z - e), hU = HeightAt(x, z + e);
            // Central differences over 2 m, so the y term is 2e.
            return new Vector3(hL - hR, 2f * e, hD - hU).normalized;
        }

        public byte WaterClassAt(float x, float z)
        {
            int ix = Mathf.Clamp((int)x, 0, Terrain.Width - 1);
            // Rows are flipped the same way as during construction.
            int iz = Mathf.Clamp((int)(Terrain.Height - z), 0, Terrain.Height - 1);
            return Terrain.Water[iz * Terrain.Width + ix];
        }

        public float TreeCoverAt(float x, float z)
        {
            // The 0.5 offset samples cell centres, so cover blends smoothly across cell edges.
            float tx = x - 0.5f, tz = (Terrain.Height - z) - 0.5f;
            int ix = Mathf.FloorToInt(tx), iz = Mathf.FloorToInt(tz);
            float fx = tx - ix, fz = tz - iz;
            float a = Tree(ix, iz), b = Tree(ix + 1, iz), c = Tree(ix, iz + 1), d = Tree(ix + 1, iz + 1);
            float bilinear = Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fz);
            float noise = Mathf.PerlinNoise(x * 0.45f + 40f, z * 0.45f + 17f) * 0.6f +
                          Mathf.PerlinNoise(x * 1.3f, z * 1.3f + 5f) * 0.4f;
            // Cover is scaled up and jittered by up to about ±0.275, so edges of woods break up;
            // cells outside the terrain count as bare.
            return Mathf.Clamp01(bilinear * 1.25f + (noise - 0.5f) * 0.55f);
        }

        private float Tree(int tx, int ty)
        {
            if (tx < 0 || ty < 0 || tx >= Terrain.Width || ty >= Terrain.Height) return 0f;
            return Terrain.Trees[ty * Terrain.Width + tx] ? 1f : 0f;
        }
    }
}
