/*
 * Holds a compiled shader library as a factory and builds the D3DCompiler Module only on first
 * read of Module, then caches it. The namespace is used when the library is called or instanced.
 * FromByteCode is the only public way to build one, and WithNamespace derives variants that share
 * the factory.
 */
using System;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public class LibraryModule : IDisposable
    {
        public Module Module
        {
            get
            {
                if (module == null)
                {
                    module = moduleFunc();
                }
                return module;
            }
        }

        public string Namespace
        {
            get { return moduleNamespace; }
        }

        readonly string moduleNamespace;
        readonly Func<Module> moduleFunc;
        private Module module;

        LibraryModule(Func<Module> moduleFunc, string @namespace = "")
        {
            if (moduleFunc == null)
            {
                throw new ArgumentNullException("moduleFunc");
            }
            if (@namespace == null)
            {
                throw new ArgumentNullException("namespace");
            }
            this.moduleFunc = moduleFunc;
            this.moduleNamespace = @namespace;
        }

        /// <summary>
        /// The copy reuses the factory and any module already cached, so both objects may hold the
        /// same Module, and disposing either one disposes it for both.
        /// </summary>
        public LibraryModule WithNamespace(string @namespace)
        {
            return new LibraryModule(moduleFunc, @namespace)
            {
                module = this.module
            };
        }

        public static LibraryModule FromByteCode(byte[] byteCode, string @namespace = "")
        {
            if (byteCode == null)
            {
                throw new ArgumentNullException("byteCode");
            }

            var sb = new ShaderBytecode(byteCode);
            return new LibraryModule((Func<Module>)(() => new Module(sb)), @namespace);
        }

        /// <summary>
        /// A module is disposed only if one was actually created. The IsDisposed check makes a
        /// repeat call do nothing, as it does a call made after a copy already disposed the shared
        /// module.
        /// </summary>
        public void Dispose()
        {
            if (module != null && !module.IsDisposed)
            {
                module.Dispose();
            }
        }
    }
}
