/*
 * Takes a float4 colour from the shader graph through a sink pin and wires it to the graph's
 * output node as the SV_TARGET value of the pixel shader.
 */
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11
{
    public class SimplePixelOutput: IShaderOutput
    {

        GenericDataSinkPin<ShaderLink<SharpDX.Vector4>> col;

        public void Init(IShaderNodeContainer container)
        {
            col = container.PinFactory.CreateGenericSinkPin<ShaderLink<SharpDX.Vector4>>("Color");
          

        }

        /// <summary>
        /// Only a connected pin with a non-null link is wired. The linked node's result at
        /// link.ParameterIndex feeds parameter 0 of the output node, which is the single entry
        /// Layout describes.
        /// </summary>
        public void Link(IShaderNodeContainer container)
        {
            var node = container.Graph.OutputNode;
            if(col.IsConnected)
            {
               
                var link = col.Value;
                if (link != null)
                {
                    container.Graph.PassValue(link.ParameterIndex, link.Node, 0,node);
                }
            }
        }
        public ParameterDescription[] Layout
        {
            get
            {

                // Four float columns, matching the Vector4 type of the Color pin.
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
                    Name = "outputColor",
                    Rows = 1,
                    SemanticName = "SV_TARGET",
                    Type = ShaderVariableType.Float,

                };


                return new ParameterDescription[] { p1 };
            }
        }
    }
}
