using System.Collections.Generic;
using Newtonsoft.Json;
using SharpDX;

namespace SeldaVik.Patches.DX11.RootPatch
{
    /// <summary>
    /// One scene's layout over the clients of a display cluster: a transform for each client, read
    /// from JSON text {"Transforms": [[16 numbers, row by row], ...]} in client order.
    /// </summary>
    public class DX11SceneLayout
    {
        private List<Matrix> transforms = new List<Matrix>();

        public List<Matrix> Transforms
        {
            get { return this.transforms; }
        }

        /// <summary>
        /// Throws on text that is not such JSON or on a transform without 16 numbers.
        /// </summary>
        public void Initialize(string text)
        {
            var data = JsonConvert.DeserializeObject<Dictionary<string, float[][]>>(text);
            this.transforms.Clear();
            foreach (var values in data["Transforms"])
            {
                this.transforms.Add(new Matrix(values));
            }
        }
    }
}
