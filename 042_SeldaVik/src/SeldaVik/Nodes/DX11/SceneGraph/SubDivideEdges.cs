/*
 * Declares two subdivision nodes, DivideEdges and DivideRandom, that can narrow their work with a
 * connected triangle predicate. Each node keeps the shader instance made by its base class as a
 * default. When the predicate handler requests invalidation, a flag defers the rebuild to the next
 * PrepareShader. The rebuild compiles host source with the predicate's code spliced in and
 * PREDICATED defined. Each pass then uses the predicated instance when one exists, binds the
 * predicate's values to it, and hands over to the base PrepareShader.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(
        Name = "DivideEdges",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName="flt.dx11.sg.csmod.sdedges")]
    public class SubdivideEdgesNode:SubdivideSimpleNodeBase
    {
        /// <summary>
        /// Supplies the predicate code; its InvalidateRequest only sets a flag, so the compile
        /// happens later inside PrepareShader rather than in the event handler.
        /// </summary>
        GenericHandler<TrianglePredicateBuilder> predicateHandler;
        private bool invalidate = false;
        EffectInstance defaultinstance;
        EffectInstance predicatedinstance;
        protected override void Initialized()
        {
            base.Initialized();
            // Captured right after base.Initialized, so it holds the instance the base created;
            // PrepareShader falls back to it whenever no predicated instance exists.
            this.defaultinstance = this.ShaderInstance;
            predicateHandler = new GenericHandler<TrianglePredicateBuilder>(this.Container, null);
            predicateHandler.InvalidateRequest += (s, e) => { this.invalidate = true; };
        }

        protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {
            if (this.invalidate)
            {
                if (this.predicateHandler.Interface != null)
                {
                    var predicate = this.predicateHandler.Interface;
                 
                    string hostcode = GetHostCode();
                    // String.Replace matches text exactly, so the three markers must appear in the
                    // host source as written here, including the space in the last one; a marker
                    // that is not found is left unchanged.
                    hostcode = hostcode.Replace("#include<predicates_functionlist.fxh>", predicate.IncludeCode);
                    hostcode = hostcode.Replace("#include<predicate_params.fxh>", predicate.HiddenCbufferCode);
                    hostcode = hostcode.Replace("#include <predicate_apply.fxh>","predicate="+ predicate.FunctionCall("t"));
                    var macro = new ShaderMacro[] {
                    new ShaderMacro("PREDICATED",1),
                    };
                    // Keyed by this node's NodeId; only a compile that succeeds produces a new
                    // predicated instance.
                    var effect = ShaderManager.Instance.GetHostShader(this.Container.NodeId, this.ShaderPath, hostcode, macro);

                    if (effect.IsCompiled)
                    {
                        predicatedinstance = new EffectInstance(this.RenderDevice, effect);

                    
                    }
                }
                else
                {
                    // With the predicate gone, dropping the predicated instance sends later passes
                    // back to the default shader.
                    if (this.predicatedinstance != null)
                    {
                        this.predicatedinstance.Dispose();
                        this.predicatedinstance = null;
                    }
                }

                this.invalidate = false;
            }

            // Reassigned on every pass, so the base PrepareShader below runs on whichever instance
            // is current.
            this.ShaderInstance  = this.predicatedinstance!=null ? this.predicatedinstance : this.defaultinstance;

            // Bind
            if (this.predicatedinstance!=null)
            {
                // Predicate values are applied on every pass, not only after a rebuild, so value
                // changes reach the shader without recompiling.
                this.predicateHandler.Interface.Apply(this.predicatedinstance);
            }


            base.PrepareShader(geometry);
        }


        protected override string ShaderName
        {
            get { return "SubDivideEdges"; }
        }
    }

    /// <summary>
    /// Same predicate handling as DivideEdges, with only the shader name changed, so an edit to one
    /// usually belongs in both.
    /// </summary>
    [SceneGraphNode(
        Name = "DivideRandom",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName="flt.dx11.sg.csmod.sdrand")]
    public class SubdivideRandomNode:SubdivideSimpleNodeBase
    {

        GenericHandler<TrianglePredicateBuilder> predicateHandler;
        private bool invalidate = false;
        EffectInstance defaultinstance;
        EffectInstance predicatedinstance;
        protected override void Initialized()
        {
            base.Initialized();
            this.defaultinstance = this.ShaderInstance;
            predicateHandler = new GenericHandler<TrianglePredicateBuilder>(this.Container, null);
            predicateHandler.InvalidateRequest += (s, e) => { this.invalidate = true; };
        }

        protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {
            if (this.invalidate)
            {
                if (this.predicateHandler.Interface != null)
                {
                    var predicate = this.predicateHandler.Interface;
                 
                    string hostcode = GetHostCode();
                    hostcode = hostcode.Replace("#include<predicates_functionlist.fxh>", predicate.IncludeCode);
                    hostcode = hostcode.Replace("#include<predicate_params.fxh>", predicate.HiddenCbufferCode);
                    hostcode = hostcode.Replace("#include <predicate_apply.fxh>","predicate="+ predicate.FunctionCall("t"));
                    var macro = new ShaderMacro[] {
                    new ShaderMacro("PREDICATED",1),
                    };
                    var effect = ShaderManager.Instance.GetHostShader(this.Container.NodeId, this.ShaderPath, hostcode, macro);

                    if (effect.IsCompiled)
                    {
                        predicatedinstance = new EffectInstance(this.RenderDevice, effect);

                    
                    }
                }
                else
                {
                    if (this.predicatedinstance != null)
                    {
                        this.predicatedinstance.Dispose();
                        this.predicatedinstance = null;
                    }
                }

                this.invalidate = false;
            }

            this.ShaderInstance  = this.predicatedinstance!=null ? this.predicatedinstance : this.defaultinstance;

            // Bind
            if (this.predicatedinstance!=null)
            {
                this.predicateHandler.Interface.Apply(this.predicatedinstance);
            }

            base.PrepareShader(geometry);
        }


        protected override string ShaderName
        {
            get { return "SubDivideRandom"; }
        }
    }
}
