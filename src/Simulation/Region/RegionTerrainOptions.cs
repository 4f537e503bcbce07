using CitySim.Simulation.Core;

namespace CitySim.Simulation.Region
{
    /// <summary>
    /// Settings of the region generator, read from the terrain table. Heights are in whole levels.
    /// </summary>
    public sealed class RegionTerrainOptions
    {
        /// <summary>The plot grid; the region is Cols x PlotSize by Rows x PlotSize cells.</summary>
        public int Cols, Rows, PlotSize;
        public int SeaLevel, DeepestLevel, HighestLevel;
        /// <summary>How many islands are tried before the generator gives up.</summary>
        public int Attempts;
        /// <summary>Bounds on the share of the cells that is land.</summary>
        public float MinLand, MaxLand;
        /// <summary>The size of the island's largest features, in cells, and how many finer
        /// octaves lie on them.</summary>
        public float FeatureSize;
        public int Octaves;
        /// <summary>Forest grows where its noise, with features of ForestSize cells, passes
        /// TreeCover and the land lies below TreeLine.</summary>
        public float ForestSize, TreeCover;
        public int TreeLine;

        public static RegionTerrainOptions FromTable(DataTable table) => new RegionTerrainOptions
        {
            Cols = table.GetInt("cols"),
            Rows = table.GetInt("rows"),
            PlotSize = table.GetInt("plotSize"),
            SeaLevel = table.GetInt("seaLevel"),
            DeepestLevel = table.GetInt("deepestLevel"),
            HighestLevel = table.GetInt("highestLevel"),
            Attempts = table.GetInt("attempts"),
            MinLand = table.GetFloat("minLand"),
            MaxLand = table.GetFloat("maxLand"),
            FeatureSize = table.GetFloat("featureSize"),
            Octaves = table.GetInt("octaves"),
            ForestSize = table.GetFloat("forestSize"),
            TreeCover = table.GetFloat("treeCover"),
            TreeLine = table.GetInt("treeLine"),
        };
    }
}
