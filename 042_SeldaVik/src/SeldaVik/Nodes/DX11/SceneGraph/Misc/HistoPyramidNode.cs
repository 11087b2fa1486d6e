/*
 * Provides two interchangeable GPU spatial grids for positions, both exposed through
 * IGridHashObject. Each node owns a Scale parameter and a Grid parameter. Apply sizes the
 * structure for the element count and fills it from a position buffer mapped by Transform.
 * ApplyGrid then binds that structure's resources, with the same cell count and transform, to a
 * consuming shader by semantic. The HistoPyramid node fills its grid by drawing and can also
 * average per cell, while the LinkedList node fills its grid by a dispatch.
 */
using System.Collections.Generic;

using SharpDX;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using EvveTo.Particles;


namespace SeldaVik.Nodes.DX11.SceneGraph.Misc
{
    [SceneGraphNodeAttribute(Name = "HistoPyramid",
        Category = "Grid",
        SubCategory = "Structures",
        SystemName = "flt.dx11.sg.histogrid")]
    public class HistoPyramidNode : ISceneGraphNodeInstance, IGridHashObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        INodeParameter<Vector3> scale;
        public int GridCount
        {
            get
            {
                return grid.Value;
            }
        }

        INodeParameter<int> grid;
        INodeParameter<bool> computeavg;
        public bool Average
        {
            get
            {
              // Reads the flag held by the generator, not the Do Average parameter directly.
              return histo.AveragePerCell;
            }
        }

        public SharpDX.Matrix Transform
        {
            get
            {
                Vector3 ret = scale.Value;
                // Divides positions by the scale: with the default of 16 on each axis, a point at
                // (8, 8, 8) maps to (0.5, 0.5, 0.5). A zero component gives an infinite factor.
                return SharpDX.Matrix.Scaling(1f / ret.X, 1f / ret.Y, 1f / ret.Z);
            }
        }

        NorroLin.Lib.HistoPyramidGenerator3D histo ;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            Container.BindInterface<IGridHashObject>(this);
            scale = container.CreateParameter("Scale", new Vector3(16));
            grid = container.CreateParameter("Grid", 64);
            computeavg = container.CreateParameter("Do Average", false);
            histo = new NorroLin.Lib.HistoPyramidGenerator3D(Container.RenderDevice, SeldaVik.DX11.EffectManager.Instance);
        }


        public void Apply(FeralTic.DX11.RenderContext context, FeralTic.DX11.IDxUnorderedResource positionbuffer, int ElementCount, int ProcessCount)
        {
            // Grid size, element count and the averaging flag are passed again before every pass,
            // so parameter changes take effect at the next Apply.
            histo.SetSize(context,grid.Value,ElementCount,computeavg.Value);
            // The callback draws ProcessCount vertices starting at vertex 0, while ElementCount
            // goes only to SetSize.
            histo.Apply(context, positionbuffer, Transform, ctx => ctx.Context.Draw(ProcessCount, 0));
        }

        public void ApplyGrid(EffectInstance shader)
        {
            shader.SetBySemantic("GRIDCELLSIZE", GridCount);
            shader.SetBySemantic("POINTTRANSFORM", Transform);


            shader.SetBySemantic("HISTOOFFSETBUFFER", histo.OffsetTexture.ShaderView);
            shader.SetBySemantic("HISTOCOUNTBUFFER", histo.CountTexture.ShaderView);

            shader.SetBySemantic("OFFSETBUFFER", histo.ElementOffsetBuffer.ShaderView);
            // The per-cell position texture is bound only when averaging is on, so shaders must
            // not rely on it otherwise.
            if (histo.AveragePerCell)
            {
                shader.SetBySemantic("HISTOPOSITIONBUFFER", histo.InitialRenderTexture.ShaderView);
            }
        }

        public void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing.
            if (histo != null)
            {
                histo.Dispose();
                histo = null;
            }
        }
    }

    [SceneGraphNodeAttribute(Name = "LinkedList",
        Category = "Grid",
        SubCategory = "Structures",
        SystemName = "flt.dx11.sg.llgrid")]
    public class LinkedListNode : ISceneGraphNodeInstance, IGridHashObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }

        INodeParameter<Vector3> scale;
        public int GridCount
        {
            get
            {
                return grid.Value;
            }
        }

        INodeParameter<int> grid;
        public SharpDX.Matrix Transform
        {
            get
            {
                Vector3 ret = scale.Value;
                return SharpDX.Matrix.Scaling(1f / ret.X, 1f / ret.Y, 1f / ret.Z);
            }
        }

        /// <summary>
        /// Created along with the node and never reassigned, so it already exists when
        /// AssignContainer initialises it and when Dispose runs.
        /// </summary>
        NorroLin.Lib.LinkedList.LinkedList3D ll = new NorroLin.Lib.LinkedList.LinkedList3D();

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            Container.BindInterface<IGridHashObject>(this);
            scale = container.CreateParameter("Scale", new Vector3(16));
            grid = container.CreateParameter("Grid", 64);
            ll.Initialize(container.RenderDevice, SeldaVik.DX11.EffectManager.Instance);
        }


        public void Apply(FeralTic.DX11.RenderContext context, FeralTic.DX11.IDxUnorderedResource positionbuffer, int ElementCount, int ProcessCount)
        {
            ll.SetSize(grid.Value, ElementCount);
            // Unlike the HistoPyramid node, this fills the grid with a dispatch, passing
            // ProcessCount and 64 to DispatchX.
            ll.Apply(context, positionbuffer, Transform, ctx => ctx.DispatchX(ProcessCount, 64));
        }

        public void ApplyGrid(EffectInstance shader)
        {
            shader.SetBySemantic("GRIDCELLSIZE", GridCount);
            shader.SetBySemantic("POINTTRANSFORM", Transform);

            // Binds a link buffer and an offset buffer in place of the pyramid textures. The
            // GRIDCELLSIZE, POINTTRANSFORM and OFFSETBUFFER semantics are shared with the
            // HistoPyramid node.
            shader.SetBySemantic("LINKBUFFER", ll.LinkBuffer.ShaderView);
            shader.SetBySemantic("OFFSETBUFFER", ll.OffsetBuffer.ShaderView);
        }

        public void Dispose()
        {
            ll.Dispose();
        }
    }
}
