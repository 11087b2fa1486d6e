/*
 * Produces one transform per mesh of an Assimp scene at a given animation time.
 * GetGeometryTransforms keeps a SceneAnimationController for the current scene reference and
 * animation index, and asks it for the combined transform of every node name at that time.
 * TraverseNode then walks the node tree depth first and writes each node's transform into the slot
 * of every mesh that node references. The same result spread is rewritten in place and returned on
 * every call.
 */
using Assimp;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Nodes.Rigging;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Collections.Generic;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class AssimpApplyAnimation
    {
        /// <summary>
        /// One slot per scene mesh, indexed by mesh index; a mesh that no node references keeps
        /// whatever value its slot already held.
        /// </summary>
        private Spread<Matrix> result = new Spread<Matrix>();
        private Assimp.Scene currentScene;
        SceneAnimationController animationController;
        private int currentAnimationIndex;

        [Metadata("flt.library.graphics.direct3d11.assimp.applyanimations", "ApplyAnimation", "Assimp", 
            SubCategory = "", Author = "daldetro")]
        [Operator(false)]
        public Spread<SharpDX.Matrix> GetGeometryTransforms(Assimp.Scene scene, int animationIndex, float time)
        {
            // The controller and the slice count are built once per scene reference and animation index.
            if (this.currentScene != scene || this.currentAnimationIndex != animationIndex)
            {
                this.currentScene = scene;
                this.currentAnimationIndex = animationIndex;
                animationController = new SceneAnimationController(currentScene, animationIndex);
                result.SliceCount = scene.MeshCount;
            }
            Dictionary<string, Matrix> combinedTransforms = animationController.Traverse(time);
            TraverseNode(scene.RootNode, combinedTransforms);
            return result;
        }

        private void TraverseNode(Node node, Dictionary<string, SharpDX.Matrix> combinedTransforms)
        {
            for (int i = 0; i < node.MeshCount; i++)
            {
                // Every node name must be a key of combinedTransforms or the dictionary indexer
                // throws; a mesh referenced by two nodes keeps the transform of the node visited
                // last.
                result[node.MeshIndices[i]] = combinedTransforms[node.Name];
            }

            if (node.ChildCount > 0)
            {
                foreach (var child in node.Children)
                {
                    TraverseNode(child, combinedTransforms);
                }
            }
        }
    }
}
