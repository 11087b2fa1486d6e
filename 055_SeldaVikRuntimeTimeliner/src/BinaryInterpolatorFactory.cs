/*
 * Builds the track evaluator for a node parameter by matching the parameter's type against eight
 * supported types and pairing a typed track with the matching interpolator. CanAdd lists the same
 * eight types, but GetBinaryEvaluator does not call it.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Timeliner;
    using SeldaVik.Runtime.Timeliner.Evaluators;
    using SeldaVik.Runtime.Timeliner.Interpolation;
    using SharpDX;

    public class BinaryInterpolatorFactory
    {
        public static bool CanAdd(Type t)
        {
            // True only for float, bool, Vector2, Vector3, string, int, Quaternion and Color4.
            return ((((((((t == typeof(float)) || (t == typeof(bool))) || (t == typeof(Vector2))) || (t == typeof(Vector3))) || (t == typeof(string))) || (t == typeof(int))) || (t == typeof(Quaternion))) || (t == typeof(Color4)));
        }

        public static SeldaVik.Runtime.Timeliner.ITrackEvaluator GetBinaryEvaluator(ITrack track, SeldaVik.Runtime.Graph.INode node, SeldaVik.API.INodeParameter parameter)
        {
            // Stays null when the parameter type is none of the eight handled types.
            SeldaVik.Runtime.Timeliner.ITrackEvaluator result = null;
            if (parameter.ParameterType == typeof(float))
            {
                // The casts require a Track<T> and an INodeParameter<T> of the same T; a track or
                // parameter of another type throws InvalidCastException.
                result = new BinaryValueTrackEvaluator<float>((Track<float>)track, node, (SeldaVik.API.INodeParameter<float>)parameter, new FloatInterpolator());
            }

            // The checks are separate ifs rather than else-ifs, but only one can match because
            // each compares against a different type.
            if (parameter.ParameterType == typeof(bool))
            {
                result = new BinaryValueTrackEvaluator<bool>((Track<bool>)track, node, (SeldaVik.API.INodeParameter<bool>)parameter, new BoolInterpolator());
            }

            if (parameter.ParameterType == typeof(int))
            {
                result = new BinaryValueTrackEvaluator<int>((Track<int>)track, node, (SeldaVik.API.INodeParameter<int>)parameter, new IntInterpolator());
            }

            if (parameter.ParameterType == typeof(string))
            {
                result = new BinaryValueTrackEvaluator<string>((Track<string>)track, node, (SeldaVik.API.INodeParameter<string>)parameter, new StringInterpolator());
            }

            if (parameter.ParameterType == typeof(Vector2))
            {
                result = new BinaryValueTrackEvaluator<Vector2>((Track<Vector2>)track, node, (SeldaVik.API.INodeParameter<Vector2>)parameter, new Vector2Interpolator());
            }

            if (parameter.ParameterType == typeof(Vector3))
            {
                result = new BinaryValueTrackEvaluator<Vector3>((Track<Vector3>)track, node, (SeldaVik.API.INodeParameter<Vector3>)parameter, new Vector3Interpolator());
            }

            if (parameter.ParameterType == typeof(Quaternion))
            {
                result = new BinaryValueTrackEvaluator<Quaternion>((Track<Quaternion>)track, node, (SeldaVik.API.INodeParameter<Quaternion>)parameter, new QuaternionInterpolator());
            }

            if (parameter.ParameterType == typeof(Color4))
            {
                result = new BinaryValueTrackEvaluator<Color4>((Track<Color4>)track, node, (SeldaVik.API.INodeParameter<Color4>)parameter, new Color4Interpolator());
            }

            return result;
        }
    }
}
