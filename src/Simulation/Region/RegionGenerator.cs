using System;
using System.Collections.Generic;

namespace CitySim.Simulation.Region
{
    public sealed class RegionGenResult
    {
        public bool Success;
        /// <summary>The first usable island; null when no attempt made one.</summary>
        public RegionTerrain Terrain;
    }

    /// <summary>
    /// Makes an island from a seed. Each attempt draws a shape of fractal noise that falls off
    /// toward the map's edge, in whole levels; cells whose four corners all lie below the sea
    /// level are water, sea where it joins the map's edge and lake where land closes it in; forest
    /// grows where a second noise field passes the cover. The first attempt whose land share lies
    /// within the bounds and whose edge is all sea is taken.
    /// </summary>
    public static class RegionGenerator
    {
        public static RegionGenResult Generate(RegionTerrainOptions options, ulong seed)
        {
            for (int attempt = 0; attempt < options.Attempts; attempt++)
            {
                var terrain = Attempt(options, seed, attempt);
                if (Usable(options, terrain)) return new RegionGenResult { Success = true, Terrain = terrain };
            }
            return new RegionGenResult { Success = false };
        }

        private static RegionTerrain Attempt(RegionTerrainOptions o, ulong seed, int attempt)
        {
            int w = o.Cols * o.PlotSize, h = o.Rows * o.PlotSize, cw = w + 1;
            // Each attempt has its own stream of (seed, attempt), so a seed always makes the same
            // island.
            var rng = new Random((int)Mix(Mix(seed) + (ulong)attempt));
            int shapeSalt = rng.Next(), forestSalt = rng.Next();
            var t = new RegionTerrain
            {
                Width = w, Height = h, SeaLevel = o.SeaLevel, Attempt = attempt,
                Heights = new float[cw * (h + 1)], Water = new byte[w * h], Trees = new bool[w * h],
            };

            for (int y = 0; y <= h; y++)
                for (int x = 0; x <= w; x++)
                {
                    // 1 at the centre, 0 at the middle of each edge and below it further out, so the
                    // rim of the map is seabed.
                    float dx = 2f * x / w - 1f, dy = 2f * y / h - 1f;
                    float fall = 1f - (dx * dx + dy * dy);
                    float e = Fractal(x / o.FeatureSize, y / o.FeatureSize, o.Octaves, shapeSalt) * 1.6f * fall - 0.15f;
                    e = Math.Clamp(e, 0f, 1f);
                    t.Heights[y * cw + x] = (float)Math.Round(o.DeepestLevel + (o.HighestLevel - o.DeepestLevel) * e);
                }

            var sea = new Queue<int>();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x, c = y * cw + x;
                    float top = Math.Max(Math.Max(t.Heights[c], t.Heights[c + 1]),
                                         Math.Max(t.Heights[c + cw], t.Heights[c + cw + 1]));
                    if (top < o.SeaLevel)
                    {
                        // Water is a lake until the flood from the edge reaches it.
                        t.Water[i] = RegionTerrain.Lake;
                        if (x == 0 || y == 0 || x == w - 1 || y == h - 1)
                        {
                            t.Water[i] = RegionTerrain.Sea;
                            sea.Enqueue(i);
                        }
                    }
                    else
                    {
                        t.Trees[i] = top < o.TreeLine &&
                                     Fractal(x / o.ForestSize, y / o.ForestSize, o.Octaves, forestSalt) > o.TreeCover;
                    }
                }
            while (sea.Count > 0)
            {
                int i = sea.Dequeue(), x = i % w, y = i / w;
                Flood(t, x - 1, y, sea); Flood(t, x + 1, y, sea);
                Flood(t, x, y - 1, sea); Flood(t, x, y + 1, sea);
            }
            return t;
        }

        private static void Flood(RegionTerrain t, int x, int y, Queue<int> sea)
        {
            if (x < 0 || y < 0 || x >= t.Width || y >= t.Height) return;
            int i = y * t.Width + x;
            if (t.Water[i] != RegionTerrain.Lake) return;
            t.Water[i] = RegionTerrain.Sea;
            sea.Enqueue(i);
        }

        private static bool Usable(RegionTerrainOptions o, RegionTerrain t)
        {
            int land = 0;
            for (int i = 0; i < t.Water.Length; i++)
                if (t.Water[i] == RegionTerrain.Land) land++;
            float share = land / (float)t.Water.Length;
            if (share < o.MinLand || share > o.MaxLand) return false;
            for (int x = 0; x < t.Width; x++)
                if (t.Water[x] != RegionTerrain.Sea || t.Water[(t.Height - 1) * t.Width + x] != RegionTerrain.Sea) return false;
            for (int y = 0; y < t.Height; y++)
                if (t.Water[y * t.Width] != RegionTerrain.Sea || t.Water[y * t.Width + t.Width - 1] != RegionTerrain.Sea) return false;
            return true;
        }

        /// <summary>Octaves of value noise, each twice as fine and half as strong; 0..1.</summary>
        private static float Fractal(float x, float y, int octaves, int salt)
        {
            float sum = 0f, amp = 1f, total = 0f;
            for (int i = 0; i < octaves; i++)
            {
                sum += Value(x, y, salt + i) * amp;
                total += amp;
                x *= 2f; y *= 2f; amp *= 0.5f;
            }
            return sum / total;
        }

        private static float Value(float x, float y, int salt)
        {
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            fx = fx * fx * (3f - 2f * fx); fy = fy * fy * (3f - 2f * fy);
            float v00 = Lattice(x0, y0, salt), v10 = Lattice(x0 + 1, y0, salt);
            float v01 = Lattice(x0, y0 + 1, salt), v11 = Lattice(x0 + 1, y0 + 1, salt);
            float a = v00 + (v10 - v00) * fx;
            float b = v01 + (v11 - v01) * fx;
            return a + (b - a) * fy;
        }

        private static float Lattice(int x, int y, int salt)
        {
            uint h = unchecked((uint)x * 0x8DA6B343u ^ (uint)y * 0xD8163841u ^ (uint)salt * 0xCB1AB31Fu);
            h = (h ^ (h >> 16)) * 0x7FEB352Du;
            h = (h ^ (h >> 15)) * 0x846CA68Bu;
            return ((h ^ (h >> 16)) & 0xFFFFFF) / 16777216f;
        }

        private static ulong Mix(ulong z)
        {
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }
    }
}
