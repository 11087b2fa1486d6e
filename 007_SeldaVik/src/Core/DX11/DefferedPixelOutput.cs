/*
 * Defines a pixel shader output with two float4 render targets. Init creates one sink pin per
 * target. Link takes the shader node feeding each connected pin and forwards it into the graph's
 * output node. Layout describes the matching output parameters in the same order. Init must run
 * before Link, because Link reads both pin fields.
 */
using System;

using SeldaVik.Graph.Interface;

using SharpDX.D3DCompiler;
using SeldaVik.Graph.Model;

using SeldaVik.Nodes.DX11.Shader;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.API;
using Vector4 = SharpDX.Vector4;

namespace SeldaVik.Core.DX11
{
    public class DefferedPixelOutput : IShaderOutput
    {
        /// <summary>
        /// Supplies output parameter 0, which Layout describes as "albedo" on SV_TARGET0.
        /// </summary>
        GenericDataSinkPin<ShaderLink<Vector4>> albedorough;
        /// <summary>
        /// Supplies output parameter 1, which Layout describes as "norm" on SV_TARGET1.
        /// </summary>
        GenericDataSinkPin<ShaderLink<Vector4>> normrefl;

        public void Init(IShaderNodeContainer container)
        {
            albedorough = container.PinFactory.CreateGenericSinkPin<ShaderLink<Vector4>>(
                "Albedo Rough");

            normrefl = container.PinFactory.CreateGenericSinkPin<ShaderLink<Vector4>>(
                "Norm Refl");
        }

        public void Link(IShaderNodeContainer container)  
        {
            // Both passes target this one node; the third PassValue argument picks which of its
            // parameters receives the value.
            LinkingNode refnode = container.Graph.OutputNode;

            // If a pin is unconnected, or is connected but holds a null link, no PassValue call is
            // made for that target.
            if (albedorough.IsConnected)
            {
                ShaderLink<Vector4> pl = albedorough.Value;
                if (pl != null)
                {
                    // pl.ParameterIndex selects which output of pl.Node is used, and 0 routes it
                    // to this output's first target.
                    container.Graph.PassValue(
                        pl.ParameterIndex,
                        pl.Node,
                        0,
                        refnode);
                }
            }

            if (normrefl.IsConnected)
            {
                ShaderLink<Vector4> pl = normrefl.Value;
                if (pl != null)
                {
                    container.Graph.PassValue(
                        pl.ParameterIndex,
                        pl.Node,
                        1,
                        refnode);
                }
            }
        }


        /// <summary>
        /// Builds a new array on every read. The element order must match the indices 0 and 1 used
        /// in Link. Both entries are float with one row and four columns, flagged In, with every
        /// register and component offset zero. They differ only in name and semantic.
        /// </summary>
        public ParameterDescription[] Layout
        {
            get
            {
                ParameterDescription slot0 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 4,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode = SharpDX.Direct3D.InterpolationMode.Undefined,
                    Name = "albedo",
                    Rows = 1,
                    SemanticName = "SV_TARGET0",
                    Type = ShaderVariableType.Float,
                };

                ParameterDescription slot1 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 4,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode = SharpDX.Direct3D.InterpolationMode.Undefined,
                    Name = "norm",
                    Rows = 1,
                    SemanticName = "SV_TARGET1",
                    Type = ShaderVariableType.Float,
                };

                return new ParameterDescription[] { slot0, slot1 };
            }
        }
    }
}
