/*
 * Graph node that wraps one library code builder of type T. In the editor, AssignFunction creates
 * and constructs the builder from a reflected function, and AssignContainer then binds it and
 * creates its inputs. In embedded mode the builder is created empty in AssignContainer, and
 * LoadObject rebuilds its inputs from JSON of the FunctionMetadata that PersistObject exposes.
 */
using System;

using Newtonsoft.Json;

using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.API.DX11;

using SharpDX.D3DCompiler;
using SeldaVik.Runtime;


namespace SeldaVik.Core.DX11.Library
{
    public class LibraryFunctionNode<T> : ISceneGraphNodeInstance, IShaderFunctionNode, IPersistableNodeInstance 
        where T : LibraryCodeBuilder
    {
        protected ISceneGraphNodeContainer container;
        protected RenderDevice device;
        protected T codebuilder;
        /// <summary>
        /// Builder factory, called on each AssignFunction, and in embedded mode by AssignContainer
        /// when no builder exists yet.
        /// </summary>
        private readonly Func<T> createFunc;

        public bool PostAssign => false;

        public LibraryFunctionNode(Func<T> createFunc)
        {
            this.createFunc = createFunc;
        }

        /// <summary>
        /// Outside runtime, codebuilder must already exist from AssignFunction; at runtime it is
        /// created here when no function was assigned, and LoadObject fills its inputs.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.device = container.RenderDevice;

            if(container.Context.AppMode == AppMode.Embedded && codebuilder == null)
            {
                codebuilder = createFunc();
            }

            container.BindInterface(codebuilder); 
            codebuilder.AssignContainer(container);
        }

        public void Dispose()
        {
      
        }

        public void AssignFunction(string libraryname, FunctionReflection function, string includecode)
        {
            codebuilder = createFunc();
            codebuilder.Construct(libraryname, includecode, function);
        }

        public object PersistObject => codebuilder.FunctionMetadata;

        /// <summary>
        /// Deserializes in every mode, but only embedded mode uses the result; AssignContainer must
        /// run first, because container is read here.
        /// </summary>
        public void LoadObject(string data)
        {
            FunctionMetadata fm = JsonConvert.DeserializeObject<FunctionMetadata>(data);
            if (container.Context.AppMode == AppMode.Embedded)
            {
                codebuilder.SetMetadata(fm);
            }
        }
    }
}
