/*
 * Pairs a LibraryModule with the reflection data read from the same bytecode.
 * ShaderFunctionDefinition.FromReflection uses it to look up a function's signature and to produce
 * a function tied to the matching module. Dispose releases only the reflection data.
 */
using System;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public class LibraryModuleWithReflection : IDisposable
    {
        public LibraryModule Library
        {
            get { return libraryModule; }
        }

        public LibraryReflection ReflectionData
        {
            get { return reflectionData; }
        }

        readonly LibraryModule libraryModule;
        readonly LibraryReflection reflectionData;

        LibraryModuleWithReflection(LibraryModule libraryModule, LibraryReflection libraryReflection)
        {
            if (libraryModule == null)
            {
                throw new ArgumentNullException("libraryModule");
            }
            if (libraryReflection == null)
            {
                throw new ArgumentNullException("libraryReflection");
            }
            this.libraryModule = libraryModule;
            this.reflectionData = libraryReflection;
        }

        public LibraryModuleWithReflection WithNamespace(string @namespace)
        {
            // The reflection data is shared, not reloaded. The new wrapper's module is a different
            // object from this one's, so bindings keyed on the old module do not match it in
            // ShaderLinker.
            return new LibraryModuleWithReflection(this.libraryModule.WithNamespace(@namespace), this.reflectionData);
        }


        public static LibraryModuleWithReflection FromByteCode(byte[] byteCode)
        {
            if (byteCode == null)
            {
                throw new ArgumentNullException("byteCode");
            }

            var bytecode = new ShaderBytecode(byteCode);
            var reflectionData = new LibraryReflection(byteCode);
            // The library gets the default empty namespace, and WithNamespace can add one
            // afterwards.
            return new LibraryModuleWithReflection(LibraryModule.FromByteCode(byteCode), reflectionData);
        }


        public void Dispose()
        {
            if (!reflectionData.IsDisposed)
            {
                reflectionData.Dispose();
            }
        }
    }
}
