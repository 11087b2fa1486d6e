/*
 * Describes how one resource slot of a library module is remapped when that module is instanced
 * for linking. ShaderLinker calls Apply on each binding whose LibraryModule is the same object as
 * the module being instanced. A binding never changes after construction; WithNewTargetSlot
 * returns a changed copy.
 */
using System;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public class LibraryModuleBinding
    {
        public LibraryModuleBindingType BindingType
        {
            get { return bindingType; }
        }

        public int TargetSlot
        {
            get { return targetSlot; }
        }

        public LibraryModule LibraryModule
        {
            get
            {
                return libraryModule;
            }
        }

        readonly LibraryModule libraryModule;
        readonly LibraryModuleBindingType bindingType;
        /// <summary>
        /// This is the slot as the library declares it; targetSlot is the slot it is moved to in
        /// the linked shader.
        /// </summary>
        readonly int sourceSlot;        
        readonly int targetSlot;
        /// <summary>
        /// Used only for constant buffers, as the destination offset passed to BindConstantBuffer.
        /// </summary>
        readonly int destinationOffset;

        public LibraryModuleBinding(LibraryModule libraryModule, LibraryModuleBindingType bindingType, int sourceSlot, int targetSlot, int destinationOffset = 0)
        {
            if (libraryModule == null)
            {
                throw new ArgumentNullException("libraryModule");
            }
            // Negative values are rejected for all three numeric arguments, but zero is accepted.
            if (sourceSlot < 0)
            {
                throw new ArgumentOutOfRangeException("sourceSlot", "Must be greater than zero");
            }
            if (targetSlot < 0)
            {
                throw new ArgumentOutOfRangeException("targetSlot", "Must be greater than zero");
            }
            if (destinationOffset < 0)
            {
                throw new ArgumentOutOfRangeException("destinationOffset", "Must be greater than zero");
            }

            this.libraryModule = libraryModule;
            this.bindingType = bindingType;
            this.sourceSlot = sourceSlot;
            this.targetSlot = targetSlot;
            this.destinationOffset = destinationOffset;
        }

        /// <summary>
        /// The copy keeps the same module, binding type, source slot and offset; only the target
        /// slot changes.
        /// </summary>
        public LibraryModuleBinding WithNewTargetSlot(int targetSlot)
        {
            if (targetSlot < 0)
            {
                throw new ArgumentOutOfRangeException("targetSlot", "Must be greater than zero");
            }
            return new LibraryModuleBinding(this.libraryModule, this.bindingType, this.sourceSlot, targetSlot, this.destinationOffset);
        }

        public void Apply(ModuleInstance instance)
        {
            // Samplers, resource views and unordered access views are each bound with a count of
            // 1, so each binding moves one slot. A binding type outside these four cases leaves
            // the instance unchanged.
            switch (bindingType)
            {
                case LibraryModuleBindingType.ConstantBuffer:
                    instance.BindConstantBuffer(sourceSlot, targetSlot, destinationOffset);
                    break;
                case LibraryModuleBindingType.Sampler:
                    instance.BindSampler(sourceSlot, targetSlot, 1);
                    break;
                case LibraryModuleBindingType.ShaderResourceView:
                    instance.BindResource(sourceSlot, targetSlot, 1);
                    break;
                case LibraryModuleBindingType.UnorderedView:
                    instance.BindUnorderedAccessView(sourceSlot, targetSlot, 1);
                    break;
            }
        }
    }
}
