/*
 * Holds an HLSL shader library used by the function linking graph. Initialize loads either
 * precompiled bytes or source compiled as lib_5_0 at optimization level 3, then reflects every
 * function into Functions. The Module (Library) and its ModuleInstance (Instance) are created on
 * first access, and Instance is built from Library. The bind methods set constant buffer, resource
 * and sampler slots on that instance. Dispose releases both and clears the fields, so a later
 * access would create them again.
 */
using System;
using System.Collections.Generic;
using SharpDX.D3DCompiler;

namespace SeldaVik.Nodes.DX11.Shader
{
    public class FlgLibrary : IDisposable
    {
        private ShaderBytecode bytecode;
        private Module library;
        private LibraryReflection refldata;
        private ModuleInstance shaderLibraryInstance;
        private string debugName;
        private List<FunctionReflection> functions;

        public string DebugName
        {
            get { return this.debugName; }
            private set { this.debugName = value; }
        }

        public Module Library
        {
            get
            {
                // Requires Initialize first; bytecode is null until then.
                if (this.library == null)
                    this.library = new Module(this.bytecode);

                return this.library;
            }
        }

        public void Initialize(byte[] data, string debugname)
        {
            this.bytecode = new ShaderBytecode(data);
            // Functions is replaced on each Initialize, but a cached Library and Instance are not
            // reset, so they keep the module built from the earlier bytecode.
            this.Functions = new List<FunctionReflection>();

            this.refldata = new LibraryReflection(this.bytecode);
            // A library that declares three functions yields indices 0, 1 and 2, listed in that
            // order.
            for (int i = 0; i < this.refldata.Description.FunctionCount; i++)
            {
                this.Functions.Add(this.refldata.GetFunctionByIndex(i));
            }
            this.DebugName = debugname;
        }

        public void Initialize(string code, string debugname)
        {
            this.bytecode = ShaderBytecode.Compile(code, "lib_5_0", ShaderFlags.OptimizationLevel3);
            this.Functions = new List<FunctionReflection>();

            this.refldata = new LibraryReflection(this.bytecode);
            for (int i = 0; i < this.refldata.Description.FunctionCount; i++)
            {
                this.Functions.Add(this.refldata.GetFunctionByIndex(i));
            }
            this.DebugName = debugname;
        }

        /// <summary>
        /// Uses the field, not Instance, so Instance must have been read before; BindResource has
        /// the same requirement, while BindResourceOnly creates the instance if needed.
        /// </summary>
        public void BindCB(int src, int dst)
        {
            this.shaderLibraryInstance.BindConstantBuffer(src, dst, 0);
        }
        public void BindResourceOnly(int src, int dst)
        {
            this.Instance.BindResource( src, dst, 1 );
        }

        public void BindResource(int src, int dst)
        {
            this.shaderLibraryInstance.BindResource(src, dst, 1);
            // Binds the texture and the sampler from the same source slot to the same destination
            // slot.
            this.shaderLibraryInstance.BindSampler(src, dst, 1);
        }

        public ModuleInstance Instance
        {
            get
            {
                if (this.shaderLibraryInstance == null)
                    this.shaderLibraryInstance = new ModuleInstance(this.Library);

                return this.shaderLibraryInstance;
            }
        }

        /// <summary>
        /// Only the module and the instance are released; calling Dispose again does nothing
        /// because the fields are cleared.
        /// </summary>
        public void Dispose()
        {
            if (this.library != null)
            {
                this.library.Dispose();
                this.library = null;
            }

            if (this.shaderLibraryInstance != null)
            {
                this.shaderLibraryInstance.Dispose();
                this.shaderLibraryInstance = null;
            }
        }

        public List<FunctionReflection> Functions
        {
            get { return this.functions; }
            private set { this.functions = value; }
        }
    }
}
