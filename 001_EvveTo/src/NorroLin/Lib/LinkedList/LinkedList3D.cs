/*
 * Builds a GPU spatial hash of elements as linked lists per grid cell. The offset buffer holds one
 * 4-byte head per cell, and the link buffer holds one 8-byte entry per element. Initialize loads
 * the effect and caches its variables, SetSize allocates the buffers, and Apply resets the heads,
 * binds everything and leaves the dispatch to the caller's action. Apply depends on both earlier
 * steps having run.
 */
using System;
using System.Collections.Generic;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11.Resources;

namespace NorroLin.Lib.LinkedList
{
    public class LinkedList3D : IDisposable
    {

        RenderDevice device;
        EffectInstance shader;
        VariableCache variableCache;

        /// <summary>
        /// These start at -1 so that the first SetSize with real sizes allocates.
        /// </summary>
        private int gridcount = -1;
        private int elemcnt = -1;

        public DX11StructuredBuffer LinkBuffer { get; protected set; }
        public DX11StructuredBuffer OffsetBuffer { get; protected set; }

        public void Initialize(RenderDevice device, EvveTo.IEffectManager shaderManager)
        {
            this.device = device;
            EvveTo.ShaderElement shaderelement = new EvveTo.ShaderElement("misc.linkedlist", "LinkedListHash3d");
            shader = shaderManager.GetInstance(device, shaderelement);
            variableCache = new VariableCache(this.shader);
        }

        /// <summary>
        /// Looks up the BuildHash effect's variables by semantic once. The pass is the first pass
        /// of the BuildHash technique.
        /// </summary>
        class VariableCache
        {
            public EffectShaderResourceVariable positionBuffer;
            public EffectMatrixVariable pointTransform;
            public EffectUnorderedAccessViewVariable linkBuffer;
            public EffectUnorderedAccessViewVariable offsetBuffer;
            public EffectScalarVariable gridCellSize;
            public EffectPass pass;

            public VariableCache(EffectInstance effect)
            {
                positionBuffer = effect.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                pointTransform  = effect.GetVariableBySemantic("POINTTRANSFORM").AsMatrix();
                linkBuffer =  effect.GetVariableBySemantic("RWLINKBUFFER").AsUnorderedAccessView();
                offsetBuffer = effect.GetVariableBySemantic("RWOFFSETBUFFER").AsUnorderedAccessView();
                gridCellSize = effect.GetVariableBySemantic("GRIDCELLSIZE").AsScalar();
                pass = effect.Effect.GetTechniqueByName("BuildHash").GetPassByIndex(0);
            }
        }


        /// <summary>
        /// Reallocates only when a size changes. For a grid size of 32, the offset buffer holds
        /// 32768 entries of 4 bytes, or 131072 bytes, and the link buffer holds one 8-byte entry
        /// per element.
        /// </summary>
        public void SetSize(int gridcellcount, int elementcount)
        {
            if (this.gridcount != gridcellcount || this.elemcnt != elementcount)
            {
                DisposeTextures();
                LinkBuffer = DX11StructuredBuffer.CreateWriteable(device, elementcount, 8, eDxBufferMode.Counter);
                OffsetBuffer = DX11StructuredBuffer.CreateWriteable(device, gridcellcount * gridcellcount * gridcellcount, 4, eDxBufferMode.Counter);
                this.gridcount = gridcellcount;
                this.elemcnt = elementcount;
            }
        }

        public void Apply(RenderContext context, IDxUnorderedResource inputbuffer, Matrix transform, Action<RenderContext> dispatchAction)
        {

            UnorderedAccessView[] uavs = new UnorderedAccessView[] { LinkBuffer.UnorderedView, OffsetBuffer.UnorderedView };


            // Every head is filled with -1 before the pass, so a cell that no element writes still
            // holds -1 afterward.
            context.Context.ClearUnorderedAccessView(this.OffsetBuffer.UnorderedView, new Int4(-1));

            variableCache.positionBuffer.SetResource(inputbuffer.ShaderView);
            variableCache.pointTransform.SetMatrix(transform);
            variableCache.linkBuffer.Set(this.LinkBuffer.UnorderedView);
            variableCache.offsetBuffer.Set(this.OffsetBuffer.UnorderedView);
            // Uses the grid size stored by SetSize, not a value passed to Apply.
            variableCache.gridCellSize.Set(this.gridcount);
            variableCache.pass.Apply(context.Context);
    

            // The caller's action decides how many threads run. The compute stage is unbound
            // afterward.
            dispatchAction.Invoke(context);
            context.CleanUpCS();
        }

        /// <summary>
        /// Each buffer is disposed and nulled only if it exists, so SetSize can call this before
        /// the first allocation.
        /// </summary>
        private void DisposeTextures()
        {

            if (LinkBuffer!=null)
            {
                LinkBuffer.Dispose();
                LinkBuffer = null;
            }

            if(OffsetBuffer!=null)
            {
                OffsetBuffer.Dispose();
                OffsetBuffer = null;
            }
        }

        public void Dispose()
        {
            DisposeTextures();

            if (shader != null)
            {
                shader.Dispose();
            }

        }

    }
}
