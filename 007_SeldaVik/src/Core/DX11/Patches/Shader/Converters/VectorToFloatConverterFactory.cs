/*
 * Turns a Vector2, Vector3 or Vector4 shader link into a float link by reading one component,
 * named by an editable "Swizzle" string parameter, into x. The factory accepts any of the three
 * vector sizes and hands back the same kind of converter for each. Because the conversion drops
 * components, the converter always reports the "Vector truncation" warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Serialization;
using SharpDX;
using SeldaVik.Runtime;

namespace SeldaVik.Core.DX11.Patches.Shader.Converters
{
    public class VectorToFloatConverter : IConfigurableTypeConverter
    {
        StringParameter swizzle;

        public VectorToFloatConverter()
        {
            this.swizzle = new StringParameter(new StringParameterConverter());
            // Defaults to the second component, so a Vector3 (a, b, c) yields b.
            this.swizzle.Value = "y";
            this.swizzle.Name = "Swizzle";
        }

        public object Convert(object from)
        {
            var link = new ShaderLink<float>();
            var floatLink = (ShaderLink)from;

            link.Node = floatLink.Node;
            link.ParameterIndex = floatLink.ParameterIndex;
            // Reads the parameter at conversion time, so an edit applies only to links converted
            // afterwards.
            link.SwizzleSrc = this.swizzle.Value;

            link.SwizzleDst = "x";
            link.SwizzleRef = floatLink;

            return link;
        }

        public bool Warning { get { return true; } }
        public string WarnMessage { get { return "Vector truncation"; } }

        public IEnumerable<IParameter> Parameters
        {
            get
            {
                // Exposes the swizzle as the converter's only parameter so it can be set from
                // outside.
                yield return swizzle;
            }
        }
    }

    public class VectorToFloatConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            return (from == typeof (ShaderLink<Vector2>) || from == typeof (ShaderLink<Vector3>) ||
                    from == typeof (ShaderLink<Vector4>)) &&
                   to == typeof (ShaderLink<float>);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // Ignores from and to, because the swizzle alone decides which component is read,
            // whatever the vector size.
            return new VectorToFloatConverter();
        }
    }
}
