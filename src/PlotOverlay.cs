/*
 * Draws the plot grid as terrain-hugging line renderers and tracks which plot lies under the
 * mouse. Build must run once, after Field and LineMaterial are set, before Update, because
 * ShowHover uses the line that Build creates. Each frame, Update marches the mouse ray over
 * Field's heights and turns the hit into a plot index, where row 0 is the high-z row. It then
 * redraws the hover outline and raises PlotClicked when the left button is released without left
 * Control held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// Plot borders (thin, faintly white), a hover highlight, and click detection that
    /// raycasts the mouse against the heightmap. The lines drape the terrain.
    /// </summary>
    public sealed class PlotOverlay : MonoBehaviour
    {
        public RegionHeightField Field;
        public Material LineMaterial;
        /// <summary>
        /// The defaults give 3 by 2 plots of 256 units, a 768 by 512 footprint.
        /// </summary>
        public int Cols = 3, Rows = 2, PlotSize = 256;
        /// <summary>
        /// Hovered is -1 when the mouse is not over any plot.
        /// </summary>
        public int Hovered = -1;
        public Action<int> PlotClicked;

        private LineRenderer _hover;

        public void Build()
        {
            // Cols + 1 lines cover both outer edges: 3 columns give lines at x = 0, 256, 512 and
            // 768.
            for (int c = 0; c <= Cols; c++)
                MakeLine("Border V" + c, c * PlotSize, 0f, c * PlotSize, Rows * PlotSize, 1.1f, new Color(1f, 1f, 1f, 0.35f));
            for (int r = 0; r <= Rows; r++)
                MakeLine("Border H" + r, 0f, r * PlotSize, Cols * PlotSize, r * PlotSize, 1.1f, new Color(1f, 1f, 1f, 0.35f));

            _hover = MakeLoop("Hover", new Color(1f, 0.92f, 0.45f, 0.95f), 2f);
            _hover.gameObject.SetActive(false);
        }

        private LineRenderer MakeLine(string name, float x0, float z0, float x1, float z1,
                                      float width, Color c)
        {
            var lr = NewLine(name, width, c);
            // Each segment is at most 2 units long, so the line follows the terrain. A 768-unit
            // border gets 384 segments and 385 points.
            int n = Mathf.CeilToInt(Mathf.Max(Mathf.Abs(x1 - x0), Mathf.Abs(z1 - z0)) / 2f);
            lr.positionCount = n + 1;
            for (int i = 0; i <= n; i++)
            {
                float t = (float)i / n;
                lr.SetPosition(i, Drape(Mathf.Lerp(x0, x1, t), Mathf.Lerp(z0, z1, t)));
            }
            return lr;
        }

        private LineRenderer MakeLoop(string name, Color c, float width)
        {
            var lr = NewLine(name, width, c);
            // The outline closes without looping because ShowHover's last point repeats its first
            // corner.
            lr.loop = false;
            return lr;
        }

        private LineRenderer NewLine(string name, float width, Color c)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = LineMaterial;
            lr.startWidth = lr.endWidth = width;
            lr.startColor = lr.endColor = c;
            // Positions from Drape are world coordinates, so the parent's transform does not move
            // the lines.
            lr.useWorldSpace = true;
            // View alignment turns each line's width toward the camera, so thin lines stay visible
            // from any angle.
            lr.alignment = LineAlignment.View;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            return lr;
        }

        private Vector3 Drape(float x, float z)
        {
            float y = Field.HeightAt(x, z);
            // Points never dip below height 0.05, and a 0.35 lift keeps the line clear of the
            // surface it drapes.
            return new Vector3(x, Mathf.Max(y, 0.05f) + 0.35f, z);
        }

        public Vector3 PlotCentre(int index)
        {
            // Rows count down from the high-z edge. Index 4 with 3 columns gives col 1 and row 1,
            // with centre (384, 0, 128).
            int col = index % Cols, row = index / Cols;
            return new Vector3((col + 0.5f) * PlotSize, 0f, (Rows - row - 0.5f) * PlotSize);
        }

        public string PlotName(int index) => "Plot " + (index + 1);

        private void Update()
        {
            // Without a main camera there is no ray to cast, and Hovered keeps its last value.
            if (Camera.main == null) return;
            Hovered = -1;
            if (Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit))
            {
                int col = Mathf.FloorToInt(hit.x / PlotSize);
                // The row is flipped to match PlotCentre: a hit at z = 300 gives floor 1, so row
                // 0.
                int row = Rows - 1 - Mathf.FloorToInt(hit.z / PlotSize);
                if (col >= 0 && col < Cols && row >= 0 && row < Rows) Hovered = row * Cols + col;
            }
            ShowHover(Hovered);
            // Left Control is excluded because Control with a left drag pans the camera, so ending
            // a pan does not select a plot.
            if (Hovered >= 0 && Input.GetMouseButtonUp(0) && !Input.GetKey(KeyCode.LeftControl) && PlotClicked != null)
                PlotClicked(Hovered);
        }

        private void ShowHover(int index)
        {
            if (index < 0) { _hover.gameObject.SetActive(false); return; }
            _hover.gameObject.SetActive(true);
            int col = index % Cols, row = index / Cols;
            float x0 = col * PlotSize, x1 = x0 + PlotSize;
            // z1 is the plot's high-z edge; row 0 of 2 spans z from 256 to 512.
            float z1 = (Rows - row) * PlotSize, z0 = z1 - PlotSize;
            var pts = new List<Vector3>();
            // The four sides run x0 to x1, then up, then back, then down, ending where they began.
            // At 8-unit steps, a 256-unit plot gets 33 points per side, 132 in all.
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x0 + s, z0));
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x1, z0 + s));
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x1 - s, z1));
            for (int s = 0; s <= PlotSize; s += 8) pts.Add(Drape(x0, z1 - s));
            _hover.positionCount = pts.Count;
            _hover.SetPositions(pts.ToArray());
        }

        /// <summary>March the ray against the terrain surface (robust near grazing angles).</summary>
        public bool Raycast(Ray ray, out Vector3 hit)
        {
            // hit stays at the origin point (0, 0, 0) when the method returns false.
            hit = Vector3.zero;
            // Samples are 2 units apart for at most 1400 units, up to 700 samples, so a hit lies
            // up to 2 units past the true crossing.
            const float maxDist = 1400f, step = 2f;
            Vector3 p = ray.origin;
            // prev holds the height above ground at the last sample; starting positive lets a
            // first sample below ground count as a hit.
            float prev = 1f;
            for (float t = 0; t < maxDist; t += step)
            {
                p = ray.origin + ray.direction * t;
                // Samples more than 20 units outside the region are skipped.
                if (p.x < -20f || p.z < -20f || p.x > Field.RegionWidth + 20f || p.z > Field.RegionDepth + 20f)
                {
                    // Once the ray is past 50 units, a stretch outside the margin resets prev. The
                    // first in-range sample at or below ground then counts as a hit.
                    if (t > 50f) prev = 1f;
                    continue;
                }
                // Clamping gives margin samples the edge height, and heights below 0 count as 0.
                float gy = Mathf.Max(0f, Field.HeightAt(Mathf.Clamp(p.x, 0, Field.RegionWidth),
                                                        Mathf.Clamp(p.z, 0, Field.RegionDepth)));
                float d = p.y - gy;
                // A hit is a sample at or below ground whose previous in-range sample was above
                // it.
                if (d <= 0f && prev > 0f)
                {
                    hit = p;
                    return true;
                }
                prev = d;
            }
            return false;
        }
    }
}
