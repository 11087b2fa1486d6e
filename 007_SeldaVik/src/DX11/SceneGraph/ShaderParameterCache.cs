using System.Collections.Generic;
using FeralTic.DX11;
using SeldaVik.API;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Makes a node parameter for each global variable of an effect that carries no semantic
    /// (float, int, bool, float2 to float4, a float4 annotated "color", an interface annotated
    /// "linkclass") and writes the parameters' values into the effect. Variables with a semantic,
    /// and those of other types, go to the ProcessSemantic and ProcessVariable hooks.
    /// </summary>
    public class ShaderParameterCache
    {
        protected INodeContainer container;
        private readonly List<IShaderParameter> parameters = new List<IShaderParameter>();

        public void SetContainer(INodeContainer container)
        {
            this.container = container;
        }

        public void UpdateParameters(EffectInstance instance)
        {
            UpdateParameters(instance, false, null);
        }

        /// <summary>
        /// Rebuilds the parameters for a new instance. In a bulk update the container keeps the
        /// parameters made again under the same name and type (with their values) and the kept
        /// parameter, and drops its other ones; otherwise only this cache's previous parameters go.
        /// </summary>
        public void UpdateParameters(EffectInstance instance, bool bulkUpdate, INodeParameter keep)
        {
            if (bulkUpdate)
            {
                container.BeginBulkUpdate();
                if (keep != null)
                {
                    container.MarkAsDefault(keep);
                }
            }
            else
            {
                foreach (var parameter in parameters)
                {
                    container.RemoveParameter(parameter.RawParameter.Name);
                }
            }
            parameters.Clear();

            BeforeUpdate(instance);

            for (int i = 0; i < instance.Effect.Description.GlobalVariableCount; i++)
            {
                var variable = instance.Effect.GetVariableByIndex(i);
                if (!string.IsNullOrEmpty(variable.Description.Semantic))
                {
                    ProcessSemantic(variable);
                    continue;
                }

                var parameter = CreateParameter(instance, variable);
                if (parameter == null)
                {
                    ProcessVariable(variable, variable.TypeInfo.Description.TypeName);
                    continue;
                }
                parameter.SetVariable(variable);
                parameters.Add(parameter);
            }

            if (bulkUpdate)
            {
                container.EndBulkUpdate();
            }
        }

        /// <summary>Writes every parameter into the instance the parameters were made for.</summary>
        public void Apply()
        {
            foreach (var parameter in parameters)
            {
                parameter.Apply();
            }
            OnApply();
        }

        /// <summary>Writes every parameter into another instance of the same effect, by name.</summary>
        public void Apply(EffectInstance instance)
        {
            foreach (var parameter in parameters)
            {
                parameter.Apply(instance);
            }
            OnApply(instance);
        }

        protected virtual void BeforeUpdate(EffectInstance instance)
        {
        }

        protected virtual void ProcessSemantic(EffectVariable variable)
        {
        }

        protected virtual void ProcessVariable(EffectVariable variable, string type)
        {
        }

        protected virtual void OnApply()
        {
        }

        protected virtual void OnApply(EffectInstance instance)
        {
        }

        private IShaderParameter CreateParameter(EffectInstance instance, EffectVariable variable)
        {
            string name = variable.Description.Name;
            switch (variable.TypeInfo.Description.TypeName)
            {
                case "float":
                    return new FloatShaderParameter() { Parameter = container.CreateParameter(name, variable.AsScalar().GetFloat()) };
                case "int":
                    return new IntShaderParameter() { Parameter = container.CreateParameter(name, variable.AsScalar().GetInt()) };
                case "bool":
                    return new BoolShaderParameter() { Parameter = container.CreateParameter(name, variable.AsScalar().GetBool()) };
                case "float2":
                    return new Vector2ShaderParameter() { Parameter = container.CreateParameter(name, (Vector2)variable.AsVector().GetFloatVector()) };
                case "float3":
                    return new Vector3ShaderParameter() { Parameter = container.CreateParameter(name, (Vector3)variable.AsVector().GetFloatVector()) };
                case "float4":
                    var color = variable.GetAnnotationByName("color");
                    if (color.IsValid && color.AsScalar().GetBool())
                    {
                        return new Color4ShaderParameter() { Parameter = container.CreateParameter(name, new Color4(variable.AsVector().GetFloatVector())) };
                    }
                    return new Vector4ShaderParameter() { Parameter = container.CreateParameter(name, variable.AsVector().GetFloatVector()) };
            }
            if (variable.AsInterface().IsValid && variable.GetAnnotationByName("linkclass").IsValid)
            {
                return new LinkClassShaderParameter() { Parameter = container.CreateEnumParameter(name), Instance = instance };
            }
            return null;
        }
    }
}
