/*
 * Collects a single float from the shader graph through a sink pin and routes it to the graph's
 * output node as the pixel shader's SV_TARGET value. Init creates the pin, and Link wires it on
 * each evaluation.
 */
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11
{
    public class DistancePixelOutput: IShaderOutput
    {

        GenericDataSinkPin<ShaderLink<float>> col;

        public void Init(IShaderNodeContainer container)
        {
            col = container.PinFactory.CreateGenericSinkPin<ShaderLink<float>>("Distance");
          

        }

        /// <summary>
        /// When the pin is connected and carries a link, passes the linked node's output at
        /// link.ParameterIndex into parameter 0 of the output node. An unconnected pin or a null
        /// link leaves the output unwired.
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

                // One column, matching the float sink pin; this is the only entry, so it is
                // parameter 0.
                var p1 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 1,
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
