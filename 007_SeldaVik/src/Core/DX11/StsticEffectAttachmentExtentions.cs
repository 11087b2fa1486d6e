/*
 * Connects node parameters to effect variables so that each variable gets the parameter's value at
 * once and again whenever the parameter changes. CreateAttachedProperties drives this by
 * reflection. It registers a settings object's properties with a node container, then finds the
 * matching parameter for every readable property marked with NamedAttachmentAttribute and attaches
 * it by variable name. The typed CreateNamedAttachement and CreateSemanticAttachement overloads
 * differ only in finding the variable by declared name or by semantic. Each overload hands off to
 * a private helper that writes the value and subscribes to changes.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System.Linq;
using System.Reflection;

namespace SeldaVik.Core.DX11
{
    public static class StsticEffectAttachmentExtentions
    {
        public static void CreateAttachedProperties<TType>(this INodeContainer container, TType type, EffectInstance effectInstance)
        {
            // Registration runs before the loop, which then fetches the parameters back from the
            // container by name.
            container.RegisterProperties(type);
            // Properties come from the static type TType, not from the runtime type of the object
            // passed in, and only those with a public getter are kept. So for a derived object
            // passed as its base type, members added by the derived type are not scanned.
            var settingsProperties = typeof(TType).GetProperties().Where(p => p.GetGetMethod() != null);

            foreach (var prop in settingsProperties)
            {
                if (prop.GetCustomAttribute<NamedAttachmentAttribute>() != null)
                {
                    var name = prop.GetCustomAttribute<NameAttribute>();
                    // The parameter name is the NameAttribute's Name when one is present,
                    // otherwise the property name. The effect variable name comes separately, from
                    // NamedAttachmentAttribute.Name.
                    var param = container.GetParameter(name != null ? name.Name : prop.Name);

                    // The type checks are separate ifs, not else-ifs, so a parameter implementing
                    // several of these interfaces would be attached once for each match. A null
                    // parameter, or one of any other value type, is skipped without error.
                    if (param is INodeParameter<Color4>)
                    {
                        var par = (INodeParameter<Color4>)param;
                        par.CreateNamedAttachement(effectInstance, prop.GetCustomAttribute<NamedAttachmentAttribute>().Name);
                    }
                    if (param is INodeParameter<Vector4>)
                    {
                        var par = (INodeParameter<Vector4>)param;
                        par.CreateNamedAttachement(effectInstance, prop.GetCustomAttribute<NamedAttachmentAttribute>().Name);
                    }
                    if (param is INodeParameter<Vector3>)
                    {
                        var par = (INodeParameter<Vector3>)param;
                        par.CreateNamedAttachement(effectInstance, prop.GetCustomAttribute<NamedAttachmentAttribute>().Name);
                    }
                    if (param is INodeParameter<Vector2>)
                    {
                        var par = (INodeParameter<Vector2>)param;
                        par.CreateNamedAttachement(effectInstance, prop.GetCustomAttribute<NamedAttachmentAttribute>().Name);
                    }
                    if (param is INodeParameter<float>)
                    {
                        var par = (INodeParameter<float>)param;
                        par.CreateNamedAttachement(effectInstance, prop.GetCustomAttribute<NamedAttachmentAttribute>().Name);
                    }
                    if (param is INodeParameter<int>)
                    {
                        var par = (INodeParameter<int>)param;
                        par.CreateNamedAttachement(effectInstance, prop.GetCustomAttribute<NamedAttachmentAttribute>().Name);
                    }
                }
            }
        }

        /// <summary>
        /// Color4 uses a vector variable, the same as Vector4; only the helper that writes the
        /// value differs.
        /// </summary>
        public static INodeParameter<Color4> CreateNamedAttachement(this INodeParameter<Color4> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableByName(variableName).AsVector();
            parameter.CreateColorAttachment(variable);
            return parameter;
        }

        /// <summary>
        /// The semantic versions find the variable by its HLSL semantic instead of its declared
        /// name.
        /// </summary>
        public static INodeParameter<Color4> CreateSemanticAttachement(this INodeParameter<Color4> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableBySemantic(variableName).AsVector();
            parameter.CreateColorAttachment(variable);
            return parameter;
        }

        public static INodeParameter<Vector4> CreateNamedAttachement(this INodeParameter<Vector4> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableByName(variableName).AsVector();
            parameter.CreateVector4Attachment(variable);
            return parameter;
        }

        public static INodeParameter<Vector4> CreateSemanticAttachement(this INodeParameter<Vector4> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableBySemantic(variableName).AsVector();
            parameter.CreateVector4Attachment(variable);
            return parameter;
        }

        public static INodeParameter<Vector3> CreateNamedAttachement(this INodeParameter<Vector3> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableByName(variableName).AsVector();
            parameter.CreateVector3Attachment(variable);
            return parameter;
        }

        public static INodeParameter<Vector3> CreateSemanticAttachement(this INodeParameter<Vector3> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableBySemantic(variableName).AsVector();
            parameter.CreateVector3Attachment(variable);
            return parameter;
        }

        public static INodeParameter<Vector2> CreateNamedAttachement(this INodeParameter<Vector2> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableByName(variableName).AsVector();
            parameter.CreateVector2Attachment(variable);
            return parameter;
        }

        public static INodeParameter<Vector2> CreateSemanticAttachement(this INodeParameter<Vector2> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableBySemantic(variableName).AsVector();
            parameter.CreateVector2Attachment(variable);
            return parameter;
        }

        /// <summary>
        /// float and int parameters map to scalar variables rather than vector ones.
        /// </summary>
        public static INodeParameter<float> CreateNamedAttachement(this INodeParameter<float> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableByName(variableName).AsScalar();
            parameter.CreateFloatAttachment(variable);
            return parameter;
        }

        public static INodeParameter<float> CreateSemanticAttachement(this INodeParameter<float> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableBySemantic(variableName).AsScalar();
            parameter.CreateFloatAttachment(variable);
            return parameter;
        }

        public static INodeParameter<int> CreateNamedAttachement(this INodeParameter<int> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableByName(variableName).AsScalar();
            parameter.CreateIntAttachment(variable);
            return parameter;
        }

        public static INodeParameter<int> CreateSemanticAttachement(this INodeParameter<int> parameter, EffectInstance effectInstance, string variableName)
        {
            var variable = effectInstance.GetVariableBySemantic(variableName).AsScalar();
            parameter.CreateIntAttachment(variable);
            return parameter;
        }

        static void CreateVector2Attachment(this INodeParameter<Vector2> parameter, EffectVectorVariable effectVariable)
        {
            // The current value is written at once, so the variable is right before any change
            // happens. The handler then repeats the write on every ValueChanged, reading
            // parameter.Value rather than the event arguments so it writes the latest value.
            effectVariable.Set(parameter.Value);
            // Each attach adds one more handler, and none is removed here. Attaching the same
            // parameter to two variables therefore updates both on every change.
            parameter.ValueChanged += (s, e) => effectVariable.Set(parameter.Value);
        }
        static void CreateVector3Attachment(this INodeParameter<Vector3> parameter, EffectVectorVariable effectVariable)
        {
            effectVariable.Set(parameter.Value);
            parameter.ValueChanged += (s, e) => effectVariable.Set(parameter.Value);
        }
        static void CreateVector4Attachment(this INodeParameter<Vector4> parameter, EffectVectorVariable effectVariable)
        {
            effectVariable.Set(parameter.Value);
            parameter.ValueChanged += (s, e) => effectVariable.Set(parameter.Value);
        }

        static void CreateColorAttachment(this INodeParameter<Color4> parameter, EffectVectorVariable effectVariable)
        {
            effectVariable.Set(parameter.Value);
            parameter.ValueChanged += (s, e) => effectVariable.Set(parameter.Value);
        }

        /// <summary>
        /// Same pattern for scalar variables: Set gets a float here and an int in the int helper.
        /// </summary>
        static void CreateFloatAttachment(this INodeParameter<float> parameter, EffectScalarVariable effectVariable)
        {
            effectVariable.Set(parameter.Value);
            parameter.ValueChanged += (s, e) => effectVariable.Set(parameter.Value);
        }

        static void CreateIntAttachment(this INodeParameter<int> parameter, EffectScalarVariable effectVariable)
        {
            effectVariable.Set(parameter.Value);
            parameter.ValueChanged += (s, e) => effectVariable.Set(parameter.Value);
        }
    }
}
