/*
 * Exposes four pixel-shader inputs of a deferred pass as source pins on a shader node container
 * and describes the matching input signature. Init creates the pins and gives each a ShaderLink
 * with a fixed parameter index. AttachNode later points every link at the graph's input node.
 * Layout returns the four parameter descriptions in the same index order. Init has to run before
 * AttachNode, because AttachNode writes through the link objects that Init creates.
 */
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

namespace SeldaVik.Core.DX11
{
    public class DefferedPixelInput : IShaderInput
    {

        /// <summary>
        /// Screen position pin; its link reads parameter 0 of the input node, which is the
        /// SV_POSITION entry.
        /// </summary>
        GenericDataSourcePin<ShaderLink<SharpDX.Vector4>> pos;
        /// <summary>
        /// The view-space normal, view-space position and world-space position pins read parameters
        /// 1, 2 and 3, in the order Layout lists them.
        /// </summary>
        GenericDataSourcePin<ShaderLink<SharpDX.Vector3>> normview;
        GenericDataSourcePin<ShaderLink<SharpDX.Vector3>> posview;
        GenericDataSourcePin<ShaderLink<SharpDX.Vector3>> posworld;


        /// <summary>
        /// Creates the four pins under their display names and gives each a fresh ShaderLink whose
        /// Node stays unset until AttachNode runs.
        /// </summary>
        public void Init(IShaderNodeContainer container)
        {
            pos= container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector4>>("Pos Screen");
            normview= container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector3>>("Normals View");
            posview= container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector3>>("Pos View");
            posworld = container.PinFactory.CreateGenericSourcePin<ShaderLink<SharpDX.Vector3>>("Pos World");
            pos.Value = new ShaderLink<SharpDX.Vector4>();
            normview.Value = new ShaderLink<SharpDX.Vector3>();
            posview.Value = new ShaderLink<SharpDX.Vector3>();
            posworld.Value = new ShaderLink<SharpDX.Vector3>();
  

            // These indices follow the order of the array Layout returns (p1 to p4). Moving an
            // entry in one place without the other would make a pin read a different semantic.
            pos.Value.ParameterIndex = 0;
            normview.Value.ParameterIndex = 1;
            posview.Value.ParameterIndex = 2;
            posworld.Value.ParameterIndex = 3;
        }

        /// <summary>
        /// Points every link at the graph's current input node; all four share that node and differ
        /// only by ParameterIndex. Calling this before Init throws, since the pin values are still
        /// null.
        /// </summary>
        public void AttachNode(IShaderNodeContainer container)
        {
            var node = container.Graph.InputNode;
            pos.Value.Node = node;
            normview.Value.Node = node;
            posview.Value.Node = node;
            posworld.Value.Node = node;
      
        }
        /// <summary>
        /// Builds a new array on every get: one float4 SV_POSITION entry followed by three float3
        /// entries with custom semantics, all flagged as inputs with their register fields left at
        /// zero.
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
                    Name = "inputNorm",
                    Rows = 1,
                    SemanticName = "NORMALSVIEW",
                    Type = ShaderVariableType.Float,

                };

                var p3 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 3,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode =  InterpolationMode.Undefined,
                    Name = "inputPosView",
                    Rows = 1,
                    SemanticName = "POSITIONVIEW",
                    Type = ShaderVariableType.Float,

                };

                var p4 = new ParameterDescription()
                {
                    Class = ShaderVariableClass.Vector,
                    Columns = 3,
                    FirstInComponent = 0,
                    FirstInRegister = 0,
                    FirstOutComponent = 0,
                    FirstOutRegister = 0,
                    Flags = ParameterFlags.In,
                    InterpolationMode =  InterpolationMode.Undefined,
                    Name = "inputPosWorld",
                    Rows = 1,
                    SemanticName = "POSITIONWORLD",
                    Type = ShaderVariableType.Float,

                };

                return new ParameterDescription[] { p1, p2, p3, p4 };
            }
        }
    }
}
