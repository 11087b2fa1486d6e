/*
 * Exposes a float4 screen position and a float2 texture coordinate as source pins for a pixel
 * shader graph and describes their input signature. Init creates the pins and links with parameter
 * indices 0 and 1. AttachNode sets both links to the graph's input node. Layout returns
 * SV_POSITION and then TEXCOORD0 in that index order.
 */
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11
{
    public class SimplePixelInput : IShaderInput
    {

        GenericDataSourcePin<ShaderLink<SharpDX.Vector4>> pos;
        GenericDataSourcePin<ShaderLink<SharpDX.Vector2>> uvs;


        /// <summary>
        /// Init must run before AttachNode, which writes through the link objects created here.
        /// </summary>
        public void Init(IShaderNodeContainer container)
        {
            pos= container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector4>>("Position");
            uvs = container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector2>>("UVS");
            pos.Value = new ShaderLink<SharpDX.Vector4>();
            uvs.Value = new ShaderLink<SharpDX.Vector2>();
            // Index 0 matches the SV_POSITION entry and index 1 the TEXCOORD0 entry of Layout, so
            // the two orders have to change together.
            pos.Value.ParameterIndex = 0;
            uvs.Value.ParameterIndex = 1;
        }

        /// <summary>
        /// Both links point at the same input node and are distinguished only by their
        /// ParameterIndex.
        /// </summary>
        public void AttachNode(IShaderNodeContainer container)
        {
            var node = container.Graph.InputNode;
            pos.Value.Node = node;
            uvs.Value.Node = node;

      
        }
        /// <summary>
        /// A new array is built on each get.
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

                // Two columns, matching the Vector2 UVS pin.
                var p2 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 2,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode =  InterpolationMode.Undefined,
                    Name = "inputTex",
                    Rows = 1,
                    SemanticName = "TEXCOORD0",
                    Type = ShaderVariableType.Float,

                };

                return new ParameterDescription[] { p1, p2 };
            }
        }
    }
}
