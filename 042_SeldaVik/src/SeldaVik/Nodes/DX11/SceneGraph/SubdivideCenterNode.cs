/*
 * Declares the DivideCenter subdivision node, which runs the SubDivideCenter shader and can narrow
 * it with a connected triangle predicate. An invalidate request from the predicate handler only
 * sets a flag. On the next PrepareShader, the host source gets the predicate's code spliced in and
 * is compiled with PREDICATED defined; a successful compile becomes the predicated instance. Each
 * pass uses that instance when present, or else the default captured after base initialization,
 * and applies the predicate's values before calling the base PrepareShader.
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
        Name = "DivideCenter",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName="flt.dx11.sg.csmod.sdc")]
    public class SubdivideCenterNode:SubdivideSimpleNodeBase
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
                    // Exact-text replacement: the markers must match the host source character for
                    // character, including the space in the third one.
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
                    // The predicate is no longer connected, so the predicated instance is released
                    // and later passes fall back to the default.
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
                // Runs on every pass, so changes to predicate values need no recompile.
                this.predicateHandler.Interface.Apply(this.predicatedinstance);
            }

            base.PrepareShader(geometry);
        }


        protected override string ShaderName
        {
            get { return "SubDivideCenter"; }
        }
    }

    
}
