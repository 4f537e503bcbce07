namespace CitySim.Simulation.Region
{
    /// <summary>
    /// A generated region, one cell a metre. Every array is row-major with row 0 at the far (+Z)
    /// edge of the map.
    /// </summary>
    public sealed class RegionTerrain
    {
        public const byte Land = 0, Sea = 1, Lake = 2;

        public int Width, Height;
        /// <summary>Corner heights in whole levels, (Width + 1) x (Height + 1).</summary>
        public float[] Heights;
        public int SeaLevel;
        /// <summary>Per cell: Land, Sea (water joined to the map's edge) or Lake (water closed in
        /// by land).</summary>
        public byte[] Water;
        /// <summary>Per cell: a forest patch.</summary>
        public bool[] Trees;
        /// <summary>The zero-based attempt that made this terrain.</summary>
        public int Attempt;
    }
}
