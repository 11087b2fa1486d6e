/*
 * Feeds a Vector4 parameter into a generated shader through a constant buffer. Initialized creates
 * the parameter, the output pin and a small HLSL library exporting one function that returns the
 * buffer value. Collect adds a call to that function to the container graph and hands the
 * resulting node to the output link. SetData uploads the current value and Evaluate calls BindCB.
 * Initialized must run first, since the other methods use what it creates.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using SeldaVik.Core.Graph;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.API;
using FeralTic.DX11;
using SeldaVik.Nodes.DX11.Shader;

namespace SeldaVik.Graph.Interface
{
    public class CBufferInstance : BaseShaderPatchNodeInstance
    {
        FunctionReflection func;

        INodeParameter<Vector4> vector;
        GenericDataSourcePin<ShaderLink<Vector4>> output;
        ShaderLink outl = null;

        LinkingNode node;

        
        
        
        public FlgLibrary dk;
        public FlgLibrary Library { get => dk; set => dk = value; }

        public override void Reset()
        {
            
        }

        protected override void Initialized()
        {
            vector = Container.CreateParameter("Data", Vector4.Zero);
            output = Container.PinFactory.CreateGenericSourcePin<ShaderLink<Vector4>>("Output");
            output.Value = new ShaderLink<Vector4>();
            // outl holds the same link object as the pin, so later changes through outl are seen
            // downstream without reassigning the pin.
            outl = output.Value;

            string hlsl = @"cbuffer b : register(b0) { float4 data; }; export float4 getcb() { return data; } ";
            Library = new FlgLibrary();
            Library.Initialize(hlsl, "Cbuffer");
            // func is the library's first reflected function; its name is used in Collect.
            func = Library.Functions[0];
            outl.ParameterIndex = -1;
        }

        public override void SetData(RenderContext context)
        {
            // The value is copied to a local because Update takes it by ref.
            Vector4 data = vector.Value;
            Container.ShaderPatch.cbuffer.Update(context, ref data);
        }

        bool first = true;
        public override void Collect()
        {
            
            // A new call node is made on each Collect and replaces the previous one on the link.
            node = Container.Graph.CallFunction(this.Library, func.Description.Name);
            outl.Node = node;
        }

        public override void Evaluate()
        {
            Library.BindCB(0, 0);
        }

     


    }
}
