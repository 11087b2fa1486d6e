/*
 * Converts one Assimp animation into per-node keyframe curves, with one method for positions and
 * one for rotations, each keyed by the channel's node name. Both walk the same channel list, so
 * for a given animation the two dictionaries have the same keys.
 */
using Assimp;
using SeldaVik.Core.Maths.Animation;
using SeldaVik.Core.Maths.Animation.Curves;
using SharpDX;
using System.Collections.Generic;
using System.Linq;
using Quaternion = SharpDX.Quaternion;

namespace SeldaVik.Nodes.Rigging
{
    public static class AnimationLoader
    {
        /// <returns>Name -> Steps</returns>
        public static Dictionary<string, GenericAnimationCurve<Vector3>> LoadTranslation(Animation animation)
        {
            Dictionary<string, GenericAnimationCurve<Vector3>> anim = new Dictionary<string, GenericAnimationCurve<Vector3>>();
            foreach (var node in animation.NodeAnimationChannels)
            {
                // Key times stay in the units the file stores them in, narrowed from double to
                // float.
                float[] time = node.PositionKeys.Select(vk => (float)vk.Time).ToArray();
                // Values are copied component by component into the SharpDX vector type the curves
                // use.
                Vector3[] values = node.PositionKeys.Select(vk => new Vector3(vk.Value.X, vk.Value.Y, vk.Value.Z)).ToArray();
                var ac = new GenericAnimationCurve<Vector3>(
                    new AnimationSteps<Vector3>(time, values),
                    (float t, Vector3 left, Vector3 right) => Vector3.Lerp(left, right, t),
                    10);
                // Dictionary.Add throws if two channels name the same node.
                anim.Add(node.NodeName, ac);
            }
            return anim;
        }

        public static Dictionary<string, GenericAnimationCurve<Quaternion>> LoadRotation(Animation animation)
        {
            Dictionary<string, GenericAnimationCurve<Quaternion>> anim = new Dictionary<string, GenericAnimationCurve<Quaternion>>();
            foreach (var node in animation.NodeAnimationChannels)
            {
                float[] time = node.RotationKeys.Select(vk => (float)vk.Time).ToArray();
                Quaternion[] values = node.RotationKeys.Select(vk => new Quaternion(vk.Value.X, vk.Value.Y, vk.Value.Z, vk.Value.W)).ToArray();
                var ac = new GenericAnimationCurve<Quaternion>(
                    new AnimationSteps<Quaternion>(time, values),
                    (float t, Quaternion left, Quaternion right) => Quaternion.Slerp(left, right, t),
                    10);
                // As with translation, a repeated node name throws here.
                anim.Add(node.NodeName, ac);
            }
            return anim;
        }
    }
}
