/*
 * Turns a scalar float shader link into a Vector2, Vector3 or Vector4 link, so that the one float
 * component fills the first N components of the vector. Each factory accepts exactly one type
 * pair, ShaderLink<float> to one vector link type, and creates a converter with the matching
 * component count. The converter copies the source node and parameter index and sets the swizzles,
 * and it never raises a warning.
 */
using System;
using System.Linq;
using SeldaVik.API;
using SeldaVik.Core.Graph.Interface;
using SharpDX;

namespace SeldaVik.Core.DX11.Patches.Shader.Converters
{
    public class FloatToVectorConverter<T> : ITypeConverter
    {
        string destSwizzle;

        public FloatToVectorConverter(int componentCount)
        {
            // Takes the first componentCount letters, so 3 gives "xyz" and the value is written
            // into x, y and z; a count above 4 throws ArgumentOutOfRangeException.
            this.destSwizzle = "xyzw".Substring(0, componentCount);
        }

        public object Convert(object from)
        {
            // Checks need to be performed in the caller

            var link = new ShaderLink<T>();

            // The cast throws InvalidCastException for anything that is not a ShaderLink, which is
            // why CanConvert must be checked first.
            var floatLink = (ShaderLink)from;

            link.Node = floatLink.Node;
            link.ParameterIndex = floatLink.ParameterIndex;
            link.SwizzleSrc = "x";
            link.SwizzleDst = this.destSwizzle;
            // Keeps the original float link so the new link can still reach the value it was
            // derived from.
            link.SwizzleRef = floatLink;

            return link;
        }

        public bool Warning { get { return false; } }
        public string WarnMessage { get { return ""; } }
    }

    public class FloatToVector2ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            // Compares exact types, so subclasses of these link types are not accepted.
            return to == typeof(ShaderLink<Vector2>) && from == typeof(ShaderLink<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FloatToVectorConverter<Vector2>(2);
        }
    }

    public class FloatToVector3ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(ShaderLink<Vector3>) && from == typeof(ShaderLink<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FloatToVectorConverter<Vector3>(3);
        }
    }

    public class FloatToVector4ConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return to == typeof(ShaderLink<Vector4>) && from == typeof(ShaderLink<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FloatToVectorConverter<Vector4>(4);
        }
    }
}
