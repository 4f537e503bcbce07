/*
 * Builds tree meshes from geometry and vertex colours only. A MeshBuilder gathers vertices,
 * colours and triangle indices; each primitive records the vertex count at its start and offsets
 * its indices by it, so several primitives stack into one mesh. Broadleaf and Conifer treat lod 0
 * as the detailed version and any other value as the simple one. Blob shapes come from Noise3
 * seeded per blob, so equal arguments give equal meshes. Colour alpha runs low at the base of each
 * part and high toward its top.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// Low-poly vertex-coloured trees in a cartoon style: a tapering trunk, topped for
    /// broadleaf trees with overlapping icospheres noise-displaced along their normals so
    /// they read as lumpy crowns, and for conifers with stacked cones. Normals are
    /// recalculated so the crown stays soft. Each type has a near LOD (rich) and a far
    /// LOD (simple).
    /// </summary>
    public static class TreeMeshes
    {
        private static readonly Color Bark  = new Color(0.25f, 0.17f, 0.11f);
        private static readonly Color Leaf  = new Color(0.10f, 0.22f, 0.06f);
        private static readonly Color Needle = new Color(0.035f, 0.115f, 0.05f);

        /// <summary>
        /// _v and _c must stay the same length, since SetColors needs one colour per vertex; every
        /// primitive adds exactly one colour for each vertex.
        /// </summary>
        private sealed class MeshBuilder
        {
            private readonly List<Vector3> _v = new List<Vector3>();
            private readonly List<Color> _c = new List<Color>();
            private readonly List<int> _t = new List<int>();

            public void Trunk(float height, float r0, float r1, int sides, Color color)
            {
                // start is the index of this trunk's first vertex, so the triangles point at its
                // own rings.
                int start = _v.Count;
                // Two rings, with the bottom at y 0 and radius r0 and the top at height with
                // radius r1. There are no end caps.
                for (int ring = 0; ring < 2; ring++)
                    for (int i = 0; i < sides; i++)
                    {
                        float a = i / (float)sides * Mathf.PI * 2f;
                        float r = ring == 0 ? r0 : r1;
                        _v.Add(new Vector3(Mathf.Cos(a) * r, ring * height, Mathf.Sin(a) * r));
                        // trunk verts are darker at the base: reads as shading and fakes
                        // ambient occlusion where the bark meets the ground
                        _c.Add(new Color(color.r, color.g, color.b, ring == 0 ? 0.55f : 0.85f));
                    }
                for (int i = 0; i < sides; i++)
                {
                    // The modulo wraps the last side back to the first vertex: with 6 sides, i = 5
                    // gives a1 = start.
                    int a0 = start + i, a1 = start + (i + 1) % sides;
                    int b0 = a0 + sides, b1 = a1 + sides;
                    // Each side is a quad between the rings, split into the triangles a0-b0-a1 and
                    // a1-b0-b1.
                    _t.Add(a0); _t.Add(b0); _t.Add(a1);
                    _t.Add(a1); _t.Add(b0); _t.Add(b1);
                }
            }

            public void Cone(Vector3 baseCentre, float radius, float height, int sides, Color color)
            {
                int start = _v.Count;
                for (int i = 0; i < sides; i++)
                {
                    float a = i / (float)sides * Mathf.PI * 2f;
                    _v.Add(baseCentre + new Vector3(Mathf.Cos(a) * radius, 0f,
                                                    Mathf.Sin(a) * radius));
                    _c.Add(new Color(color.r, color.g, color.b, 0.55f));  // darker at the base
                }
                // One apex is shared by every side, so RecalculateNormals averages it and the tip
                // shades smoothly.
                int apex = _v.Count;
                _v.Add(baseCentre + new Vector3(0f, height, 0f));
                // The tip is 15% brighter than the tier colour, with alpha 1.
                _c.Add(new Color(color.r * 1.15f, color.g * 1.15f, color.b * 1.15f, 1.0f));
                // The centre vertex closes the base as a fan; its alpha of 0.3 is the lowest in
                // the cone.
                int centre = _v.Count;
                _v.Add(baseCentre);
                _c.Add(new Color(color.r, color.g, color.b, 0.3f));
                for (int i = 0; i < sides; i++)
                {
                    int a0 = start + i, a1 = start + (i + 1) % sides;
                    // Each segment adds one side triangle to the apex and one base triangle to the
                    // centre.
                    _t.Add(a0); _t.Add(apex);  _t.Add(a1);
                    _t.Add(a0); _t.Add(a1);    _t.Add(centre);
                }
            }

            /// <summary>Icosphere blob, noise-displaced and shaded by height.</summary>
            public void Blob(Vector3 centre, float radius, int subdiv, int seed,
                             Color leaf, float brightness)
            {
                var verts = new List<Vector3>();
                var tris = new List<int>();
                // t is the golden ratio. The twelve points (±1, ±t, 0), (0, ±1, ±t) and (±t, 0,
                // ±1) are the corners of an icosahedron, normalised onto the unit sphere.
                float t = (1f + Mathf.Sqrt(5f)) / 2f;
                // 12 icosphere seed vertices (normalised) and 20 triangles
                foreach (var p in new[] {
                    new Vector3(-1,  t, 0), new Vector3( 1,  t, 0), new Vector3(-1, -t, 0), new Vector3( 1, -t, 0),
                    new Vector3(0, -1,  t), new Vector3(0,  1,  t), new Vector3(0, -1, -t), new Vector3(0,  1, -t),
                    new Vector3( t, 0, -1), new Vector3( t, 0,  1), new Vector3(-t, 0, -1), new Vector3(-t, 0,  1) })
                    verts.Add(p.normalized);
                // Twenty faces, three vertex indices each.
                int[] f = {
                    0,11,5, 0,5,1, 0,1,7, 0,7,10, 0,10,11, 1,5,9, 5,11,4, 11,10,2, 10,7,6, 7,1,8,
                    3,9,4, 3,4,2, 3,2,6, 3,6,8, 3,8,9, 4,9,5, 2,4,11, 6,2,10, 8,6,7, 9,8,1 };
                tris.AddRange(f);
                // Each pass splits every triangle into four: subdiv 0 keeps 20 faces and 12
                // vertices, and subdiv 1 gives 80 faces and 42 vertices.
                for (int pass = 0; pass < subdiv; pass++)
                {
                    // The cache is per pass and keyed by edge, so the two triangles that share an
                    // edge also share its midpoint vertex.
                    var cache = new Dictionary<long, int>();
                    var nt = new List<int>();
                    System.Func<int, int, int> mid = (a, b) =>
                    {
                        // Putting the smaller index in the high 32 bits makes (a, b) and (b, a)
                        // the same key.
                        long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                        if (cache.TryGetValue(key, out int m)) return m;
                        // The midpoint is pushed back onto the unit sphere, so the mesh rounds out
                        // instead of staying faceted.
                        verts.Add(((verts[a] + verts[b]) * 0.5f).normalized);
                        m = verts.Count - 1;
                        cache[key] = m;
                        return m;
                    };
                    for (int i = 0; i < tris.Count; i += 3)
                    {
                        int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                        int ab = mid(a, b), bc = mid(b, c), ca = mid(c, a);
                        // The four new triangles are the three corner triangles and the central
                        // one made of the midpoints.
                        nt.AddRange(new[] { a, ab, ca, b, bc, ab, c, ca, bc, ab, bc, ca });
                    }
                    tris = nt;
                }
                // Local indices in tris are offset by start when appended, since the blob's
                // vertices follow those already in the builder.
                int start = _v.Count;
                foreach (var n in verts)
                {
                    // The noise is sampled at the unit direction scaled by 2.4. Offsets derived
                    // from seed give each blob a different lumpy shape.
                    float noise = Noise3(n * 2.4f + new Vector3(seed, seed * 0.7f, seed * 1.3f));
                    float detail = Noise3(n * 5.1f + new Vector3(seed * 1.9f, 3f, 7f));
                    // The noise adds ±30% and the detail ±10%, so r lies between 0.6 and 1.4 times
                    // radius. For example, noise 0.75 with detail 0.5 gives 1.15 × radius.
                    float r = radius * (1f + 0.30f * (noise - 0.5f) * 2f
                                           + 0.10f * (detail - 0.5f) * 2f);
                    // The blob is widened 8% across and squashed to 86% in height.
                    _v.Add(centre + new Vector3(n.x * r * 1.08f, n.y * r * 0.86f, n.z * r * 1.08f));
                    // h goes from 0 at the bottom of the sphere to 1 at the top. It scales
                    // brightness from 0.55 to 1.15 and alpha from 0.35 to 1.
                    float h = Mathf.Clamp01(n.y * 0.5f + 0.5f);
                    float b = Mathf.Lerp(0.55f, 1.15f, h) * brightness * (0.85f + 0.3f * detail);
                    _c.Add(new Color(leaf.r * b, leaf.g * b, leaf.b * b, Mathf.Lerp(0.35f, 1f, h)));
                }
                foreach (var i in tris) _t.Add(start + i);
            }

            public Mesh ToMesh(string name)
            {
                var m = new Mesh { name = name };
                m.SetVertices(_v);
                m.SetColors(_c);
                m.SetTriangles(_t, 0);
                m.RecalculateNormals();
                m.RecalculateBounds();
                return m;
            }
        }

        // hash noise
        private static float H(int x, int y, int z)
        {
            // The multipliers scatter nearby lattice points; the arithmetic relies on integer
            // wraparound in the default unchecked context.
            int h = x * 374761393 + y * 668265263 + z * 1274126177;
            h = (h ^ (h >> 13)) * 1103515245;
            // The low 16 bits map to a value from 0 to 1 inclusive.
            return ((h ^ (h >> 16)) & 0xffff) / 65535f;
        }
        private static float Noise3(Vector3 p)
        {
            // Value noise: the hashes at the eight corners of the containing unit cell are blended
            // trilinearly.
            int x0 = Mathf.FloorToInt(p.x), y0 = Mathf.FloorToInt(p.y), z0 = Mathf.FloorToInt(p.z);
            float fx = p.x - x0, fy = p.y - y0, fz = p.z - z0;
            // Smoothstep weights make the blend flatten at cell faces, so the noise shows no
            // creases along lattice lines.
            fx = fx * fx * (3 - 2 * fx); fy = fy * fy * (3 - 2 * fy); fz = fz * fz * (3 - 2 * fz);
            float a = Mathf.Lerp(Mathf.Lerp(H(x0, y0, z0), H(x0 + 1, y0, z0), fx),
                                 Mathf.Lerp(H(x0, y0 + 1, z0), H(x0 + 1, y0 + 1, z0), fx), fy);
            float b = Mathf.Lerp(Mathf.Lerp(H(x0, y0, z0 + 1), H(x0 + 1, y0, z0 + 1), fx),
                                 Mathf.Lerp(H(x0, y0 + 1, z0 + 1), H(x0 + 1, y0 + 1, z0 + 1), fx), fy);
            return Mathf.Lerp(a, b, fz);
        }

        public static Mesh Broadleaf(int lod)
        {
            var b = new MeshBuilder();
            // The trunk has 6 sides up close and 4 far away.
            b.Trunk(0.9f, 0.07f, 0.045f, lod == 0 ? 6 : 4, Bark);
            if (lod == 0)
            {
                // crown cluster of blobs: a soft overlapping canopy, not one lump
                b.Blob(new Vector3(0f, 1.65f, 0f), 0.78f, 1, 11, Leaf, 1.0f);
                // The smaller offset blobs use their own seeds, so each one has a different shape.
                b.Blob(new Vector3(0.45f, 1.35f, 0.15f), 0.50f, 1, 23, Leaf, 0.95f);
                b.Blob(new Vector3(-0.40f, 1.40f, -0.20f), 0.52f, 1, 37, Leaf, 0.95f);
                b.Blob(new Vector3(0.05f, 1.20f, -0.45f), 0.45f, 1, 51, Leaf, 0.90f);
            }
            else
            {
                // The far crown is one larger blob with no subdivision: 20 faces and 12 vertices.
                b.Blob(new Vector3(0f, 1.55f, 0f), 0.95f, 0, 11, Leaf, 1.0f);
            }
            return b.ToMesh("Broadleaf LOD" + lod);
        }
        public static Mesh Conifer(int lod)
        {
            var b = new MeshBuilder();
            // The conifer trunk is shorter than the broadleaf one, since the lowest tier starts at
            // 0.45 and hides most of it.
            b.Trunk(0.5f, 0.06f, 0.04f, lod == 0 ? 6 : 4, Bark);
            if (lod == 0)
            {
                // stacked tiers, each narrower than the one below
                float[] baseH = { 0.45f, 0.95f, 1.45f, 1.9f, 2.3f };
                // Each tier is 0.75 tall while the bases are 0.4 to 0.5 apart, so the tiers
                // overlap; the top tip reaches 3.05.
                float[] radii = { 0.75f, 0.62f, 0.50f, 0.36f, 0.22f };
                for (int i = 0; i < baseH.Length; i++)
                    b.Cone(new Vector3(0, baseH[i], 0), radii[i], 0.75f, 8, Needle);
            }
            else
            {
                // two tiers for the far distance
                b.Cone(new Vector3(0, 0.5f, 0), 0.72f, 1.3f, 6, Needle);
                // The far tiers are taller, with bases at 0.5 and 1.5, and the upper tip reaches
                // 2.7.
                b.Cone(new Vector3(0, 1.5f, 0), 0.45f, 1.2f, 6, Needle);
            }
            return b.ToMesh("Conifer LOD" + lod);
        }
    }
}
