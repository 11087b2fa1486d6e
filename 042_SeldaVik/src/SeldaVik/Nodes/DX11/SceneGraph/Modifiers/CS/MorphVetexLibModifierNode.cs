/*
 * Sets up a compute modifier, listed as MorphTarget, whose MorphVertex shader receives a Morph
 * Target vector and the writable position buffer, with vertex input supplied through a swappable
 * IComputeVertexFetcher. Initialized starts with a DefaultVertexFetcher and listens on the
 * container's sink. Connecting a fetcher replaces the current one and disconnecting restores the
 * default, and each change recompiles the shader because the fetcher's macro is part of its macro
 * set. Before a run, PrepareModify lets the fetcher preprocess the geometry, and PrepareShader
 * binds the target, the positions and the fetcher's own resources.
 */
using System.ComponentModel;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;
using FeralTic.DX11;

using SeldaVik.Patches.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "MorphTarget", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.morphtargetlib")]
    public class MorphVetexLibModifierNode : AbstractComputeLibraryModifierNode
    {
        #region Overrides

        INodeParameter<Vector3> morphtarget;

        /// <summary>
        /// Set in Initialized and after that only swapped, so AdditionalMacros, PrepareModify and
        /// PrepareShader all rely on it being present.
        /// </summary>
        IComputeVertexFetcher fetcher;

        protected override void Initialized()
        {
            fetcher = new SeldaVik.Core.DX11.Rendering.DefaultVertexFetcher();
            morphtarget = Container.CreateParameter<Vector3>("Morph Target", Vector3.Zero);

            // This registers a handler for IComputeVertexFetcher, so connections of that type
            // reach the sink events below.
            Container.AddHandler<IComputeVertexFetcher>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Only fetcher disconnections matter, and the recompile is needed because the macro
            // set changes with the fetcher.
            if (instance is IComputeVertexFetcher)
            {
                fetcher = new SeldaVik.Core.DX11.Rendering.DefaultVertexFetcher();
                CompileShader();
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            // The connected object becomes the fetcher, and the shader is recompiled with its
            // macro.
            if (instance is IComputeVertexFetcher)
            {
                fetcher = (IComputeVertexFetcher)instance;
                CompileShader();
            }
        }

        protected override ShaderMacro[] AdditionalMacros
        {
            get
            {
                // This is the only extra macro, and it is taken from whichever fetcher is current.
                return new ShaderMacro[] { fetcher.Macro };
            }
        }

        protected override string ShaderHostName
        {
            get { return "MorphVertex"; }
        }

        protected override bool AllowDirection
        {
            get { return true; }
        }

        protected override bool AllowOperator
        {
            get { return true; }
        }

        protected override bool DefaultDisplace
        {
            get { return false; }
        }

        protected override void PrepareModify(RenderContext context, SeldaVik.Core.DX11.Rendering.StructuredGeometry geom)
        {
            // The fetcher gets a chance to prepare the geometry before the shader is set up.
            fetcher.PreProcess(context, geom);
        }

        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            ShaderInstance.SetBySemantic("MORPHTARGET", morphtarget.Value);
            ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", geometry.Geometry.Vertices.PositionBuffer.UnorderedView);
            // The fetcher binds its own inputs on the same shader instance, after the morph target
            // and positions are set.
            fetcher.Dispatch(RenderContext, ShaderInstance, geometry.Geometry);
        }

        protected override bool PerVertex
        {
            get { return true; }
        }

        protected override bool AutoDispatch
        {
            get { return true; }
        }

        #endregion
    }
}
