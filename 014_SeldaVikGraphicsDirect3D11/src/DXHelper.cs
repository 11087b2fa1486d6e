/*
 * Helpers for Direct3D 11 setup: extensions that pick, re-slot and compare input-element arrays, a
 * render-pass description that accumulates clear settings, and a table of native pointer arrays
 * for resource bindings. ResourceBindingTable owns one block of ResourceBindingEntry values for
 * shader views, constant buffers and samplers laid end to end, plus a separate block of write-view
 * entries. Each entry owns its own zero-filled pointer array. An entry must be set up by its Init
 * call before its slots are written.
 */
using System;
using System.Linq;

using SharpDX;
using SharpDX.Direct3D11;

using System.Runtime.CompilerServices;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class InputElementExtensions
    {
        /// <summary>
        /// Position i of the result holds elements[indices[i]], so the indices both select and
        /// reorder; Pick(0, 5, 2) on a seven-entry array yields entries 0, 5 and 2 in that order.
        /// </summary>
        public static InputElement[] Pick(this InputElement[] elements, params int[] indices)
        {
            var picked = new InputElement[indices.Length];
            for(int i=0;i<picked.Length;i++)
            {
                picked[i] = elements[indices[i]];
            }
            return picked;
        }

        /// <summary>
        /// Returns a copy with element i moved to input slot i, one vertex buffer per attribute;
        /// InputElement is a struct, so the source array keeps its slots.
        /// </summary>
        public static InputElement[] ArraySlot(this InputElement[] elements)
        {
            var arrayslotted = elements.ToArray();
            for(int i=0;i< arrayslotted.Length;i++)
            {
                arrayslotted[i].Slot = i;
            }
            return arrayslotted;
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise lengths must match and elements must
        /// match position by position, so a reordering is unequal.
        /// </summary>
        public static bool EqualWithOrder(this InputElement[] left, InputElement[] right)
        {
            if ((left == null) && (right == null)) return true;
            if ((left == null) || (right == null)) return false;
            if (left.Length != right.Length) return false;
            if (left.Length == 0) return true;
            for(int i=0;i< left.Length; i++)
            {
                if(left[i] != right[i]) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Clear settings only accumulate: the setters below add flags or mask bits and none removes
    /// them.
    /// </summary>
    public struct RenderPass // 심플한 RenderPass
    {
        public int RenderTargetCount;

        public RenderPassTargets RenderTargets;

        public RenderPassClearColor ClearColors;

        public IntPtr DepthStencil;

        public float ClearDepthValue;
        public byte ClearStencilValue;

        /// <summary>
        /// Bit mask of targets to clear; SetClearColor only ever sets bit 0, for rt0.
        /// </summary>
        private byte clearRtMask;
        
        public byte ClearMask {get { return clearRtMask; } }

        private ClearOptions clearOptions;

        public void SetDepthStencil(IntPtr viewPointer)
        {
            DepthStencil = viewPointer;
        }

        public void SetClearColor(Color4 clearColor)
        {
            ClearColors.rt0 = clearColor;
            clearRtMask |= 1;
        }

        public void SetClearPerTarget()
        {
            clearOptions |= ClearOptions.ColorPerChannel;
        }

        /// <summary>
        /// The depth and stencil values are stored on every call, but the flags are only added, so
        /// passing false later does not undo an earlier true.
        /// </summary>
        public void SetDepthClear(bool clearDepth, bool clearStencil, float clearDepthValue, byte clearStencilValue)
        {
            ClearDepthValue = clearDepthValue;
            ClearStencilValue = clearStencilValue;
            if (clearDepth) clearOptions |= ClearOptions.Depth;
            if (clearStencil) clearOptions |= ClearOptions.Stencil;
            
        }
    }

    // 각 바인딩 슬롯에 대한 Resource의 설정이 변경된 경우의 바인딩 테이블
    public unsafe struct ResourceBindingEntry : IDisposable
    {
        public int BeginSlot;
        public int Count;
        public IntPtr* Resources;
        public ResourceBindingStageFlags Flags;
        /// <summary>
        /// Covers Count slots from BeginSlot and allocates a zero-filled, 16-byte-aligned array of
        /// Count pointers, so unset slots read as IntPtr.Zero; copies of the struct share that
        /// array.
        /// </summary>
        public ResourceBindingEntry(int slot, int count, ResourceBindingStageFlags flags)
        {
            BeginSlot = slot;
            Count = count;
            Flags = flags;
            Resources = (IntPtr*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(IntPtr) * Count, 16);
        }

        public void Set(int index, IntPtr resourcePointer)
        {
            Resources[index] = resourcePointer;
        }

        public void Dispose()
        {
            Core.Utilities.FreeMemory(new IntPtr(Resources));
        }
    }

    /// <summary>
    /// Like ResourceBindingEntry but for write views, with a parallel array of initial counter
    /// values that Set keeps in step with Resources.
    /// </summary>
    public unsafe struct WriteViewBindingEntry : IDisposable
    {
        public int BeginSlot;
        public int Count;
        public IntPtr* Resources;
        public int* InitialCount;
        public WriteViewBindingEntry(int slot, int count)
        {
            BeginSlot = slot;
            Count = count;
            Resources = (IntPtr*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(IntPtr) * Count, 16);
            InitialCount = (int*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(int) * Count, 16);
        }

        public void Set(int index, IntPtr resourcePointer, int counter = 0)
        {
            Resources[index] = resourcePointer;
            InitialCount[index] = counter;
        }

        public void Dispose()
        {
            Core.Utilities.FreeMemory(new IntPtr(Resources));
            Core.Utilities.FreeMemory(new IntPtr(InitialCount));
        }
    }


    /// <summary>
    /// Bindings holds shader views first, then constant buffers, then samplers; each method adds
    /// its kind's base offset to entryIndex, so entryIndex must stay below that kind's count or it
    /// reaches the next kind's entries.
    /// </summary>
    public unsafe struct ResourceBindingTable : IDisposable
    {
        public ResourceBindingEntry* Bindings;
        int ShaderViewLocation;
        int ShaderViewEntryCount;
        int CBufferLocation;
        int CBufferEntryCount;
        int SamplerLocation;
        int SamplerEntryCount;
        int totalElementCount;


        public WriteViewBindingEntry* WriteViewBindings;
        int uav_count;

        public void InitShaderView(int entryIndex, int slot, int count, ResourceBindingStageFlags flags)
        {
            Bindings[ShaderViewLocation+ entryIndex] = new ResourceBindingEntry(slot, count, flags);
        }

        public void InitConstantBuffer(int entryIndex, int slot, int count, ResourceBindingStageFlags flags)
        {
            Bindings[CBufferLocation + entryIndex] = new ResourceBindingEntry(slot, count, flags);
        }

        public void InitSampler(int entryIndex, int slot, int count, ResourceBindingStageFlags flags)
        {
            Bindings[SamplerLocation+ entryIndex] = new ResourceBindingEntry(slot, count, flags);
        }

        public void InitWriteView(int entryIndex, int slot, int count)
        {
           WriteViewBindings[entryIndex] = new WriteViewBindingEntry(slot, count);
        }

        public void SetShaderResource(int entryIndex, int resourceIndex, IntPtr resourcePointer)
        {
            Bindings[ShaderViewLocation + entryIndex].Set(resourceIndex, resourcePointer);
        }

        /// <summary>
        /// Uses the Count fixed by InitShaderView; an entry never initialised has Count 0 from the
        /// zero fill, so nothing is cleared.
        /// </summary>
        public void ClearShaderResources(int entryIndex)
        {
            for(int i=0;i< Bindings[ShaderViewLocation + entryIndex].Count;i++)
            {
                SetShaderResource(entryIndex, i, IntPtr.Zero);
            }
        }

        public void ClearWriteViews(int entryIndex)
        {
            for(int i=0;i<WriteViewBindings[entryIndex].Count;i++)
            {
                SetWriteView(entryIndex, i, IntPtr.Zero, 0);
            }
        }

        public void SetConstantBuffer(int entryIndex, int resourceIndex, IntPtr resourcePointer)
        {
            Bindings[CBufferLocation + entryIndex].Set(resourceIndex, resourcePointer);
        }

        public void SetSampler(int entryIndex, int resourceIndex, IntPtr resourcePointer)
        {
            Bindings[SamplerLocation + entryIndex].Set(resourceIndex, resourcePointer);
        }

        public void SetWriteView(int entryIndex, int resourceIndex, IntPtr resourcePointer, int counterValue = 0)
        {
            WriteViewBindings[entryIndex].Set(resourceIndex, resourcePointer, counterValue);
        }

        /// <summary>
        /// Offsets are running sums: with 2 shader views, 3 constant buffers and 1 sampler,
        /// CBufferLocation is 2, SamplerLocation is 5 and totalElementCount is 6.
        /// </summary>
        public ResourceBindingTable(int shaderViewCount, int cbufferCount, int samplerCount, int uav_count)
        {
            ShaderViewEntryCount = shaderViewCount;
            CBufferEntryCount = cbufferCount;
            SamplerEntryCount = samplerCount;

            ShaderViewLocation = 0;
            CBufferLocation = ShaderViewLocation + shaderViewCount;
            SamplerLocation = CBufferLocation + CBufferEntryCount;
            totalElementCount = SamplerLocation + samplerCount;


            Bindings = (ResourceBindingEntry*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(ResourceBindingEntry) * totalElementCount, 16);

            this.uav_count = uav_count;
            WriteViewBindings = (WriteViewBindingEntry*)SeldaVik.Core.Utilities.AllocateMemoryZero(sizeof(WriteViewBindingEntry) * uav_count, 16);
        }


        /// <summary>
        /// Disposes every entry in both blocks, then frees the blocks themselves; no copy of the
        /// table may be used afterwards.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < totalElementCount; i++)
            {
                Bindings[i].Dispose();
            }

            for (int i = 0; i < uav_count; i++)
            {
                WriteViewBindings[i].Dispose();
            }

            Core.Utilities.FreeMemory(new IntPtr(Bindings));
            Core.Utilities.FreeMemory(new IntPtr(WriteViewBindings));
        }
    }
}
