/*
 * Checks the region generator on the shipped terrain table. The same seed gives the same island
 * and another seed a different one. Water is classed as sea or lake from the corner heights, and
 * trees keep off the water. A seed whose attempts all fail gives no terrain.
 */
using System;
using System.IO;
using System.Linq;
using CitySim.Simulation.Core;
using CitySim.Simulation.Region;
using Xunit;

namespace CitySim.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Reads the same file that a RegionViewTests case edits and then restores.
        /// </summary>
        private static RegionTerrainOptions Shipped() => RegionTerrainOptions.FromTable(DataTable.Parse(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "data", "region", "terrain.json.txt"))));

        [Fact]
        public void TheShippedTableMakesTheSameUsableIslandFromTheSameSeed()
        {
            var options = Shipped();
            var a = RegionGenerator.Generate(options, 20261011UL);
            var again = RegionGenerator.Generate(options, 20261011UL);
            var other = RegionGenerator.Generate(options, 42UL);

            Assert.True(a.Success);
            var t = a.Terrain;
            // The map spans Cols × Rows plots of PlotSize cells each.
            Assert.Equal(options.Cols * options.PlotSize, t.Width);
            Assert.Equal(options.Rows * options.PlotSize, t.Height);
            Assert.Equal(t.Heights, again.Terrain.Heights);
            Assert.Equal(t.Water, again.Terrain.Water);
            Assert.Equal(t.Trees, again.Terrain.Trees);
            Assert.NotEqual(t.Heights, other.Terrain.Heights);
            // Every height is a whole number of levels.
            Assert.All(t.Heights, h => Assert.Equal(Math.Round(h), h));
            // Conifers grow above about 8.5 levels over the water line.
            Assert.Contains(t.Heights, h => h > t.SeaLevel + 9);
            Assert.Contains(t.Trees, tree => tree);
        }

        [Fact]
        public void WaterIsSeaAtTheEdgeAndLakeWhereLandClosesItIn()
        {
            var t = RegionGenerator.Generate(Shipped(), 20261011UL).Terrain;
            // Heights hold one value per cell corner, so a row of them is w + 1 long.
            int w = t.Width, h = t.Height, cw = w + 1;

            for (int x = 0; x < w; x++)
                Assert.True(t.Water[x] == RegionTerrain.Sea && t.Water[(h - 1) * w + x] == RegionTerrain.Sea);
            for (int y = 0; y < h; y++)
                Assert.True(t.Water[y * w] == RegionTerrain.Sea && t.Water[y * w + w - 1] == RegionTerrain.Sea);
            Assert.Contains(t.Water, c => c == RegionTerrain.Lake);
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                {
                    // Cell i's corners start at c: c and c + 1 on its own row, c + cw and c + cw +
                    // 1 on the next. For w = 4, cell (1, 1) is i = 5 and c = 6.
                    int i = y * w + x, c = y * cw + x;
                    bool under = new[] { t.Heights[c], t.Heights[c + 1], t.Heights[c + cw], t.Heights[c + cw + 1] }.All(v => v < t.SeaLevel);
                    // A cell is water exactly when all four of its corners lie below the sea
                    // level.
                    Assert.Equal(under, t.Water[i] != RegionTerrain.Land);
                    Assert.False(t.Trees[i] && under);
                    // Sea and lake never touch: what touches the sea is sea.
                    if (t.Water[i] == RegionTerrain.Lake)
                        Assert.DoesNotContain(new[] { t.Water[i - 1], t.Water[i + 1], t.Water[i - w], t.Water[i + w] }, n => n == RegionTerrain.Sea);
                }
        }

        [Fact]
        public void GenerationTriesAgainAndGivesUpAfterItsAttempts()
        {
            var options = Shipped();
            // Seed 7's first island is not usable; its second is.
            Assert.Equal(1, RegionGenerator.Generate(options, 7UL).Terrain.Attempt);

            // With one attempt, seed 7's failing first island is the only try, so the result
            // carries no terrain.
            options.Attempts = 1;
            var result = RegionGenerator.Generate(options, 7UL);

            Assert.False(result.Success);
            Assert.Null(result.Terrain);
        }
    }
}
