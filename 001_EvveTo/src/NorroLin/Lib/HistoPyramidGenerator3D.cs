/*
 * Builds a 3D histopyramid over a cubic grid of cells from a buffer of particle positions. Apply
 * first draws the particles into a 3D volume with additive blending and reduces that volume into a
 * pyramid of counts, one level at a time, up to a single cell. It then walks back down, building
 * an offset pyramid, and draws the particles a second time so the writer shader can fill the
 * per-cell count buffer and the per-element offset buffer. SetSize must run before Apply, because
 * it allocates every texture and buffer. The caller's draw action is invoked twice per Apply, once
 * with the splat effect bound and once with the writer.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using NorroLin.Lib;
using DX11 = FeralTic.DX11;

namespace NorroLin.Lib
{

    public class HistoPyramidGenerator3D : IDisposable
    {
        DX11.RenderDevice device;
        DX11.EffectInstance shader;
        DX11.EffectInstance particleToVolume;
        DX11.EffectInstance particleWriter;

        DX11.Resources.DX11RenderTexture3D initialRenderTexture;
        /// <summary>
        /// Both pyramids have the same number of levels. The count pyramid is filled upward and the
        /// offset pyramid downward.
        /// </summary>
        EvveTo.Modules.Misc.HistoPyramids.DX11RenderMip3DMultiTexture counttexture;
        EvveTo.Modules.Misc.HistoPyramids.DX11RenderMip3DMultiTexture offsettexture;

        /// <summary>
        /// The count buffer has one int per grid cell, and the offset buffer has one int per
        /// element.
        /// </summary>
        DX11.Resources.DX11StructuredBuffer elementcountbuffer;
        DX11.Resources.DX11StructuredBuffer elementstartoffsetbuffer;



        /// <summary>
        /// A one-element point-list geometry, bound before the splat draw.
        /// </summary>
        DX11.Resources.DX11NullGeometry nullGeom;


        /// <summary>
        /// Additive blending with depth disabled and no culling, so points that land in the same
        /// voxel add up instead of replacing one another.
        /// </summary>
        DX11.RenderState additive;

        /// <summary>
        /// Caches the splat effect's variables and pass once. GrisCellSize is bound to the variable
        /// named GridCellSize.
        /// </summary>
        class ParticleToVolume
        {
            public EffectShaderResourceVariable PositionBuffer;
            public EffectMatrixVariable PointTransform;
            public EffectScalarVariable GrisCellSize;

            public EffectPass Pass;

            public ParticleToVolume(EffectInstance e)
            {
                PointTransform = e.GetVariableByName("pointTransform").AsMatrix();
                PositionBuffer = e.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                GrisCellSize = e.GetVariableByName("GridCellSize").AsScalar();
                Pass = e.GetPass(0);
            }
        }

        ParticleToVolume particleToVolumeVariables;

        public DX11.Resources.DX11RenderTexture3D InitialRenderTexture
        {
            get
            { return initialRenderTexture; }
        }

        public EvveTo.Modules.Misc.HistoPyramids.DX11RenderMip3DMultiTexture CountTexture
        {
            get
            { return counttexture; }
        }

        public EvveTo.Modules.Misc.HistoPyramids.DX11RenderMip3DMultiTexture OffsetTexture
        {
            get
            { return offsettexture; }
        }

        public DX11.Resources.DX11StructuredBuffer ElementOffsetBuffer
        {
            get
            { return elementstartoffsetbuffer; }
        }

        public DX11.Resources.DX11StructuredBuffer ElementCountBuffer
        {
            get
            { return elementcountbuffer; }
        }
  
        /// <summary>
        /// Holds the transform passed to the most recent Apply.
        /// </summary>
        public Matrix PointTransform { get; private set; }

        /// <summary>
        /// Loads the three effects and builds the additive state. No textures or buffers exist
        /// until SetSize is called.
        /// </summary>
        public HistoPyramidGenerator3D(DX11.RenderDevice device, EvveTo.IEffectManager shaderManager)
        {
            this.device = device;
            EvveTo.ShaderElement element = new EvveTo.ShaderElement("misc.histopyramids", "HistoPyramid3");
            shader = shaderManager.GetInstance(device, element);

            EvveTo.ShaderElement element_p2v = new EvveTo.ShaderElement("misc.histopyramids", "RenderPointsToVolume");
            particleToVolume = shaderManager.GetInstance(this.device, element_p2v);
            particleToVolumeVariables = new ParticleToVolume(particleToVolume);

            EvveTo.ShaderElement element_wp = new EvveTo.ShaderElement("misc.histopyramids", "WriteParticleIndices3");
            particleWriter = shaderManager.GetInstance(this.device, element_wp);

            nullGeom = new DX11.Resources.DX11NullGeometry(this.device, 1);
            nullGeom.Topology = SharpDX.Direct3D.PrimitiveTopology.PointList;

            additive = new RenderState();
            additive.Blend = device.BlendStates.Additive;
            additive.DepthStencil = device.DepthStencilStates.Disabled;
            additive.Rasterizer = device.RasterizerStates.NoCullSolid;

        }


        /// <summary>
        /// These start at -1 so that the first SetSize with real sizes counts as a change and
        /// allocates.
        /// </summary>
        int gridcount = -1;
        int elemcnt = -1;

        bool avgpercell = false;
        /// <summary>
        /// When true, the first volume is four-channel float and the first count pass uses the
        /// GenerateCountFirstW technique.
        /// </summary>
        public bool AveragePerCell
        {
            get
            {
                return avgpercell;
            }
        }



        /// <summary>
        /// Rebuilds everything whenever the grid size, the element count or the averaging mode
        /// changes. DisposeTextures leaves counttexture null, so the inner block always runs after
        /// a change. For a grid size of 64, the count buffer gets 64 × 64 × 64 = 262144 entries.
        /// </summary>
        public void SetSize(DX11.RenderContext context, int gridcellcount, int elementcount, bool avgpercell)
        {
            if (this.gridcount != gridcellcount || this.elemcnt != elementcount || this.avgpercell != avgpercell)
            {
                this.gridcount = gridcellcount;
                this.elemcnt = elementcount;
                this.avgpercell = avgpercell;

                DisposeTextures();

                if (counttexture == null)
                {
                    Format fm = avgpercell ? Format.R32G32B32A32_Float : Format.R32_Float;

                    initialRenderTexture = new DX11.Resources.DX11RenderTexture3D(device, gridcellcount, gridcellcount, gridcellcount, fm);
                    counttexture = new EvveTo.Modules.Misc.HistoPyramids.DX11RenderMip3DMultiTexture(device, gridcellcount, gridcellcount, gridcellcount, Format.R32_UInt);
                    offsettexture = new EvveTo.Modules.Misc.HistoPyramids.DX11RenderMip3DMultiTexture(device, gridcellcount, gridcellcount, gridcellcount, Format.R32_UInt);
                    elementstartoffsetbuffer = DX11.Resources.DX11StructuredBuffer.CreateWriteable<int>(context.Device, elementcount, eDxBufferMode.Default);
                    elementcountbuffer = DX11.Resources.DX11StructuredBuffer.CreateWriteable<int>(device, gridcount * gridcount * gridcount, eDxBufferMode.Default);

                    // The top, 1x1x1 offset level is zeroed here and never written by Apply's
                    // offset loop, which only writes levels below it. That makes it the zero
                    // starting point for the descent.
                    context.Context.ClearRenderTargetView(offsettexture.Slices[offsettexture.Slices.Length - 1].RenderView, new Color4(0, 0, 0, 0));


                }
            }
        }


        public void Apply(DX11.RenderContext context, DX11.IDxUnorderedResource inputbuffer, Matrix transform, Action<DX11.RenderContext> drawAction)
        {

            this.PointTransform = transform;

            context.ClearPipelineStages();

            // Cleared to black so that additive accumulation starts from zero on each call.
            initialRenderTexture.Clear(context, Color4.Black);
            nullGeom.Bind(context);


            // The volume target and the additive state are pushed before the draw and popped right
            // after it, which restores the caller's state.
            context.RenderTargetStack.Push(initialRenderTexture);
            context.RenderStateStack.Push(additive);


            // The effect variables are set and the pass applied before drawAction, so the caller's
            // draw runs with the splat shader bound.
            particleToVolumeVariables.GrisCellSize.Set(this.gridcount);
            particleToVolumeVariables.PointTransform.SetMatrix(transform);
            particleToVolumeVariables.PositionBuffer.SetResource(inputbuffer.ShaderView);
            particleToVolumeVariables.Pass.Apply(context.Context);

            drawAction.Invoke(context);

            context.RenderStateStack.Pop();
            context.RenderTargetStack.Pop();



            int w = gridcount;
            int h = gridcount;
            int d = gridcount;


            //Create initial mip level
            if (avgpercell)
            {
                shader.SelectTechnique("GenerateCountFirstW");
            }
            else
            {
                shader.SelectTechnique("GenerateCountFirst");
            }
            shader.SetBySemantic("FIRSTTEXTURE", initialRenderTexture.ShaderView);
            shader.SetBySemantic("RWCELLCOUNTTEXTURE", counttexture.Slices[0].UnorderedView);
            shader.ApplyPass(context, 0);
            // Dispatches the ceiling of each size divided by 4. For example, 64 gives 16 groups,
            // and 30 gives 8 groups covering 32 cells.
            context.Context.Dispatch((w + 3) / 4, (h + 3) / 4, (d + 3) / 4);
            context.CleanUpCS();


            //Histopyramid up the mip levels
            shader.SelectTechnique("GenerateCount");
            // Each level reads the previous, finer level and writes the next, halved one. For 64
            // the sizes run 32,16,8,4,2,1.
            for (int i = 1; i < counttexture.Slices.Length; i++)
            {
                d = d / 2;
                h = h / 2;
                w = w / 2;

                shader.SetBySemantic("TEXTURE", counttexture.Slices[i - 1].ShaderView);
                shader.SetBySemantic("RWCELLCOUNTTEXTURE", counttexture.Slices[i].UnorderedView);
                shader.ApplyPass(context, 0);
                context.Context.Dispatch((w + 3) / 4, (h + 3) / 4, (d + 3) / 4);
                context.CleanUpCS();
            }


            //Create offset pyramid
            shader.SelectTechnique("GenerateOffsets");
            // Walks back down from the top, recomputing w, h and d from gridcount for each level,
            // the same sizes the halving loop produced, so every dispatch matches the level it writes.
            for (int i = 1; i < counttexture.Slices.Length; i++)
            {
                d = gridcount >> (counttexture.Slices.Length - i - 1);
                h = d;
                w = d;


                // ix runs from the second-highest level down to 0. Each step reads the offsets of
                // the coarser level ix+1 and the counts of level ix. With 7 levels and a grid size
                // of 64, the first step writes level 5 at size 2 and the last writes level 0 at
                // size 64.
                int ix = counttexture.Slices.Length - i - 1;
                shader.SetBySemantic("RWCELLOFFSETTEXTURE", this.offsettexture.Slices[ix].UnorderedView);
                shader.SetBySemantic("LEVELDOWNEXTURE", this.offsettexture.Slices[ix + 1].ShaderView);
                shader.SetBySemantic("TEXTURE", this.counttexture.Slices[ix].ShaderView);
                shader.ApplyPass(context, 0);
                context.Context.Dispatch((w + 3) / 4, (h + 3) / 4, (d + 3) / 4);
                context.CleanUpCS();
            }


            // Write Particle Indices to buffers
            context.Context.ClearUnorderedAccessView(this.elementcountbuffer.UnorderedView, new Int4(0, 0, 0, 0));
            // OffsetTexture's shader view is the first, full-resolution offset level.
            particleWriter.SetBySemantic("HISTOPYRAMIDOFFSETTEXTURE", this.OffsetTexture.ShaderView);
            particleWriter.SetBySemantic("POSITIONBUFFER", inputbuffer.ShaderView);
            particleWriter.SetByName("pointTransform", transform);
            particleWriter.SetByName("GridCellSize", gridcount);
            particleWriter.ApplyPass(context, 0);

            // The two buffers are bound to the output merger at slots 0 and 1 with initial counts
            // of 0, so the pixel stage of the second drawAction can write them.
            UnorderedAccessView[] uav = new UnorderedAccessView[] { this.elementcountbuffer.UnorderedView, this.elementstartoffsetbuffer.UnorderedView };
            context.Context.OutputMerger.SetUnorderedAccessViews(0, uav, new int[] { 0, 0 });
            drawAction.Invoke(context);


            // Restores the render targets from the stack, because binding UAVs on the output
            // merger replaced the previous output merger setup.
            context.CleanUpPS();
            context.ClearPipelineStages();
            context.RenderTargetStack.Apply();

        }

        /// <summary>
        /// Only counttexture is checked, because SetSize creates all six resources together. They
        /// are disposed and nulled as one group.
        /// </summary>
        private void DisposeTextures()
        {
            if (counttexture != null)
            {
                counttexture.Dispose();
                counttexture = null;
                offsettexture.Dispose();
                offsettexture = null;

                initialRenderTexture.Dispose();
                initialRenderTexture = null;

                elementcountbuffer.Dispose();
                elementcountbuffer = null;
                elementstartoffsetbuffer.Dispose();
                elementstartoffsetbuffer = null;
            }
        }

        /// <summary>
        /// Releases the size-dependent resources first, then the three effects.
        /// </summary>
        public void Dispose()
        {
            DisposeTextures();
            shader.Dispose();
            shader = null;
            particleToVolume.Dispose();
            particleToVolume = null;
            particleWriter.Dispose();
            particleWriter = null;
        }

    }
}
