using Newtonsoft.Json.Linq;

namespace CitySim.Simulation.Core
{
    /// <summary>
    /// A data table read from JSON: named numbers that the simulation's options take their
    /// settings from.
    /// </summary>
    public sealed class DataTable
    {
        private readonly JObject _root;

        private DataTable(JObject root)
        {
            _root = root;
        }

        public static DataTable Parse(string json) => new DataTable(JObject.Parse(json));

        public int GetInt(string key) => (int)_root[key];

        public float GetFloat(string key) => (float)_root[key];
    }
}
