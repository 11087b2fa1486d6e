/*
 * Exposes two pixel-shader inputs, a screen position and a three-component position with semantic
 * SDFPOS, as source pins and describes their input signature. Init creates the pins and links with
 * parameter indices 0 and 1. AttachNode sets every link's node to the graph's input node. Layout
 * lists the two entries in that index order.
 */
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11
{
    public class DistancePixelInput : IShaderInput
    {

        GenericDataSourcePin<ShaderLink<SharpDX.Vector4>> pos;
        GenericDataSourcePin<ShaderLink<SharpDX.Vector3>> uvs;


        /// <summary>
        /// Pin display names differ from the signature names; only ParameterIndex ties a pin to its
        /// Layout entry. Index 0 is the float4 SV_POSITION and index 1 is the float3 SDFPOS.
        /// </summary>
        public void Init(IShaderNodeContainer container)
        {
            pos= container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector4>>("PosScreen");
            uvs = container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector3>>("PosUnit");
            pos.Value = new ShaderLink<SharpDX.Vector4>();
            uvs.Value = new ShaderLink<SharpDX.Vector3>();
            pos.Value.ParameterIndex = 0;
            uvs.Value.ParameterIndex = 1;
        }

        /// <summary>
        /// Needs Init first. Both links share the input node and are told apart only by
        /// ParameterIndex.
        /// </summary>
        public void AttachNode(IShaderNodeContainer container)
        {
            var node = container.Graph.InputNode;
            pos.Value.Node = node;
            uvs.Value.Node = node;

      
        }
        /// <summary>
        /// Builds a new array on each get. The second entry has three columns to match the Vector3
        /// type of the PosUnit pin.
        /// </summary>
        public ParameterDescription[] Layout
        {
            get
            {

                var p1 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 4,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode = InterpolationMode.Undefined,
                    Name = "inputPos",
                    Rows = 1,
                    SemanticName = "SV_POSITION",
                    Type = ShaderVariableType.Float,

                };

                var p2 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 3,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode =  InterpolationMode.Undefined,
                    Name = "inputTex",
                    Rows = 1,
                    SemanticName = "SDFPOS",
                    Type = ShaderVariableType.Float,

                };

                return new ParameterDescription[] { p1, p2 };
            }
        }
    }
}
