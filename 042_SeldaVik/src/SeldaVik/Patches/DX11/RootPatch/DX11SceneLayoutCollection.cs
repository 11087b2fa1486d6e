using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Patches.DX11.RootPatch
{
    /// <summary>
    /// The scene layouts of a folder, in file order; layout nodes pick a scene by index and a
    /// client's transform in it.
    /// </summary>
    public class DX11SceneLayoutCollection
    {
        private List<DX11SceneLayout> scenes = new List<DX11SceneLayout>();

        public List<DX11SceneLayout> Scenes
        {
            get { return this.scenes; }
        }

        /// <summary>
        /// Scene and client indices wrap around (a negative index counts from the end); identity
        /// while there is no scene or the scene has no transform.
        /// </summary>
        public Matrix GetTransform(IFlareContext context, int index, int clientID)
        {
            if (this.scenes.Count == 0)
            {
                return Matrix.Identity;
            }
            var scene = this.scenes[MathUtils.InfiniteModIndexer(index, this.scenes.Count)];
            if (scene.Transforms.Count == 0)
            {
                return Matrix.Identity;
            }
            return scene.Transforms[MathUtils.InfiniteModIndexer(clientID, scene.Transforms.Count)];
        }
    }
}
