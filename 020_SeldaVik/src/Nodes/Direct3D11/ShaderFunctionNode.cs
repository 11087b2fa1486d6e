/*
 * Graph node that outputs a shader function object of type TOutput, which is created from a name
 * set as text content or is attached directly. The node needs both a root container and compiled
 * library bytes. Whichever of AssignContainer or LoadBinaryData runs second reflects the named
 * function, builds its ShaderFunctionContainer and attaches it to the function. The Output data
 * source is then set to the function.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Functional;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Nodes.Direct3D11
{
    [ClosedGeneric]
    public class ShaderFunctionNode<TOutput> : IShaderFunctionNode, IBinarySerializable, ITextSerializableContent, IRootNodeInstance
        where TOutput : IShaderFunction        
    {
        private byte[] binaryData;
        private ShaderFunctionContainer functionContainer;
        private IRootNodeContainer container;
        private IDataSource<TOutput> output;

        private TOutput function;

        public byte[] BinaryData
        {
            get
            {
                return binaryData;
            }
        }

        public string TextContent 
        { 
            get
            {
                return function.Name;
            }
            set
            {
                if (function == null)
                {
                    // The function is created only while none exists, by passing the name and a
                    // null second argument to a two-parameter TOutput constructor; later sets are
                    // ignored.
                    function = (TOutput)Activator.CreateInstance(typeof(TOutput),value,null);
                }
            }
        }

        public void AttachFunction(IShaderFunction function)
        {
            this.function = (TOutput)function;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Get prepared data
            if(binaryData != null)
            {
                Process();                             
            }
            output = container.CreateDataSource<TOutput>(new PropertyMetadata("Output", 0));
            output.Value = function;
        }

        private void Process()
        {
            // The function is looked up by function.Name, so a function must already be set
            // through TextContent or AttachFunction.
            var reflection = SeldaVik.Core.D3DCompiler.Reflection.ShaderReflectionBuilder.ReflectLibraryFunctionByName(binaryData,function.Name);
            // The function's reserved names are passed as the ignore list, so no sinks are created
            // for them.
            functionContainer = new ShaderFunctionContainer(container, reflection,function.ReservedVariableNames);
            function.AttachContainer(functionContainer, reflection);
        }

        /// <summary>
        /// No work is done per evaluation; the output value is assigned once, when the function is
        /// set up.
        /// </summary>
        public void Evaluate()
        {
        }

        public void LoadBinaryData(byte[] data)
        {
            binaryData = data;
            if(container != null)
            {
                container.BeginBulkUpdate();
                Process();
                output = container.CreateDataSource<TOutput>(new PropertyMetadata("Output", 0));
                output.Value = function;
                container.EndBulkUpdate();
            }
        }
    }
}
