/*
 * Builds a 3D histo-pyramid grid over a position buffer and hands its buffers to compute shaders.
 * Apply and ApplyParticle both resize the generator and then run it with the node's transform.
 * They differ only in the draw callback that feeds positions in. ApplyGrid binds the resulting
 * textures and buffers to an effect, so it must follow one of the Apply calls.
 */
using System;
using SharpDX;
using SeldaVik.API;
using NorroLin.Lib;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using EvveTo.Particles;
using SharpDX.Direct3D11;
namespace SeldaVik.Nodes.DX11.SceneGraph.Misc
{
    [API.DX11.SceneGraphNode(Name = "HistoPyramid", Category = "Grid", SubCategory = "Structures", SystemName = "flt.dx11.sg.histogrid")]
    public class HistoPyramidNode : API.DX11.ISceneGraphNodeInstance, IGridHashObject
    {
        INodeParameter<Vector3> scale;
        INodeParameter<int> grid;
        INodeParameter<bool> computeavg;

        HistoPyramidGenerator3D histo;
        /// <summary>
        /// The container is kept so CreateParameter and RenderDevice are available after
        /// assignment.
        /// </summary>
        protected API.DX11.ISceneGraphNodeContainer Container { get; private set; }

        public int GridCount
        {
            get
            {
                return grid.Value;
            }
        }

        /// <summary>
        /// Reads the generator's own flag, not the "Do Average" parameter, so ApplyGrid and this
        /// property agree.
        /// </summary>
        public bool Average
        {
            get
            {
                return histo.AveragePerCell;
            }
        }

        /// <summary>
        /// Maps positions into grid space by dividing each axis by Scale. With the default 16, a
        /// point at (8, 8, 8) becomes (0.5, 0.5, 0.5). A zero component gives an infinite scale
        /// factor instead of an exception.
        /// </summary>
        public Matrix Transform
        {
            get
            {
                Vector3 
                    scc = scale.Value;
                return Matrix.Scaling(1.0f / scc.X, 1.0f / scc.Y, 1.0f / scc.Z);
            }
        }

        public void AssignContainer(API.DX11.ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IGridHashObject>(this);

            // Defaults: scale 16 on each axis, grid 64, averaging off.
            scale = Container.CreateParameter<Vector3>("Scale", new Vector3(16,16,16));
            grid = Container.CreateParameter<int>("Grid", 64);
            computeavg = Container.CreateParameter<bool>("Do Average", false);

            histo = new HistoPyramidGenerator3D(Container.RenderDevice, SeldaVik.DX11.EffectManager.Instance);
        }

        public void Apply(
            RenderContext context,
            IDxUnorderedResource positionbuffer, 
            int ElementCount,
            int ProcessCount)
        {
            // The generator is sized on every call from the current grid value, element count and
            // averaging flag, so parameter changes apply on the next Apply.
            histo.SetSize(context, grid.Value, ElementCount,computeavg.Value); 

            Action<RenderContext> a = ctx =>
            {
                // Draws ProcessCount vertices from vertex 0; ProcessCount can differ from the
                // ElementCount used for sizing.
                ctx.Context.Draw(ProcessCount, 0);
            };
            histo.Apply(context, positionbuffer, Transform, a);
        }

        public void ApplyParticle(RenderContext context, IDxUnorderedResource positionbuffer, int ElementCount, ParticleReaderContext particles)
        {
            histo.SetSize(context, grid.Value, ElementCount, computeavg.Value);

            Action<RenderContext> a = ctx =>
            {
                // The particle path draws through the particle context's NullDrawer instead of a
                // fixed vertex count.
                particles.NullDrawer.Draw(ctx);
            };
            histo.Apply(context, positionbuffer, Transform, a);
        }

        public void ApplyGrid(EffectInstance shader)
        {
            shader.SetBySemantic("GRIDCELLSIZE", GridCount);
            shader.SetBySemantic("POINTTRANSFORM", Transform);
            shader.SetBySemantic("HISTOOFFSETBUFFER", histo.OffsetTexture.ShaderView);
            shader.SetBySemantic("HISTOCOUNTBUFFER", histo.CountTexture.ShaderView);
            shader.SetBySemantic("OFFSETBUFFER", histo.ElementOffsetBuffer.ShaderView);

            if (histo.AveragePerCell)
            {
                // The position texture is bound only when the generator averages per cell.
                shader.SetBySemantic("HISTOPOSITIONBUFFER",histo.InitialRenderTexture.ShaderView);
            }
        }

        public void Dispose()
        {
            // The generator is set to null after disposal, so a second Dispose call does nothing.
            if (histo != null)
            {
                histo.Dispose();
                histo = null;
            }
        }
    }
}
