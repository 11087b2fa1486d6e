/*
 * Builds and runs a pixel shader from the nodes of a patch. Changes to nodes, links or converter
 * parameters, or a script recompile, set a flag that makes the next DoEvaluate rebuild. A rebuild
 * creates a fresh graph, runs a collect pass and an evaluate pass that walk upstream from the
 * output nodes, and compiles, keeping the shader only on success. Afterwards each evaluation fills
 * the hidden buffer from every node and either draws into RenderTarget or, with AttachAndDraw off,
 * leaves binding to Attach.
 */
using System;
using System.Collections.Generic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Patches.Shader;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;
using System.Linq;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
    public class ShaderPatch : AbstractPatch
    {
        /// <summary>
        /// Containers of output nodes; both passes start from these and pull in their upstream
        /// nodes.
        /// </summary>
        private List<ShaderNodeContainer> toeval = new List<ShaderNodeContainer>();
        private List<ShaderNodeContainer> containers = new List<ShaderNodeContainer>();
        /// <summary>
        /// Maps each graph node to its container so ProcessNode can move from a link's source pin
        /// to the container it must run.
        /// </summary>
        private Dictionary<Node, ShaderNodeContainer> nodedic = new Dictionary<Node, ShaderNodeContainer>();
        /// <summary>
        /// Starts false and is set by every structural change, so no rebuild happens until
        /// something marks the patch; DoEvaluate clears it.
        /// </summary>
        private bool invalidate = false;
        private PixelShader pixelshader = null;
        private FlgGraph graph;

        public ConstantBuffer<Vector4> cbuffer;
        private HiddenBuffer hiddenBuffer;
        public IShaderInput inputProvider;
        public IShaderOutput outputProvider;
        public HiddenBuffer HiddenBuffer { get { return hiddenBuffer; } }
        public RenderContext RenderContext { get; set; }
        public DX11RenderTarget2D RenderTarget { get; set; }
        public bool AttachAndDraw = true;

        private bool valid = false;
        
        public override bool ShowPinNames
        {
            get
            {
                return true;
            }
        }

        public int TextureCount { get; set; }

        protected override void DoEvaluate()
        {
            if (hiddenBuffer == null)
            {
                // Created on first evaluation, since RenderContext is assigned through a property
                // after the patch exists.
                hiddenBuffer = new HiddenBuffer(RenderContext.Device);
            }

            if (invalidate)
            {
                hiddenBuffer.Library.Dispose();
                hiddenBuffer.Bind();
                hiddenBuffer.ResetHiddenSlot();
                TextureCount = 0;
                graph = new FlgGraph(inputProvider, outputProvider);
                graph.Init();

                invalidate = false;

                // Every container gets the new graph and has Evaluated cleared through Reset, with
                // CollectData false, before the collect pass.
                foreach (var n in containers)
                {
                    n.Graph = graph;
                    n.CollectData = false;
                    n.ShaderPatch = this;
                    n.Reset();
                }

                // Collect pass: each output node first collects its upstream nodes, depth first,
                // so sources run before the nodes that read them.
                foreach (var n in toeval)
                {
                    ProcessNode(n, (sn) => sn.Collect());
                }

                // Output is initialised only after every reachable node has collected; Evaluated
                // is then cleared again so the evaluate pass can revisit each node.
                graph.InitOutput();

                foreach (var n in containers)
                {
                    n.Graph = graph;
                    n.ResetEval();
                }

                foreach (var n in toeval)
                {
                    ProcessNode(n, (sn) => sn.Evaluate());
                }

                invalidate = false;
                // If the build fails, pixelshader keeps the previous shader, so IsValid and
                // drawing keep using the last successful build.
                valid = graph.Build(RenderContext.Device);

                if (valid)
                {
                    pixelshader = graph.PS;
                }

                cbuffer = new ConstantBuffer<Vector4>(RenderContext.Device);
            }

            if (pixelshader != null)
            {
                if (AttachAndDraw)
                {
                    // Every container, not only those reached from outputs, writes its per-frame
                    // data while the hidden buffer is mapped; CollectData stays true from here
                    // until the next rebuild.
                    hiddenBuffer.Map(RenderContext);

                    foreach (var n in containers)
                    {
                        n.CollectData = true;
                        IShaderNodeInstance sn = (IShaderNodeInstance)n.Instance;
                        sn.SetData(RenderContext);
                    }
                    hiddenBuffer.Unmap(RenderContext);

                    // The target is pushed before drawing and popped afterwards, leaving the
                    // render target stack as it was; the full-screen triangle covers the whole
                    // target.
                    this.RenderTarget.Clear(RenderContext, new Color4(1, 1, 0, 0));
                    this.RenderContext.RenderTargetStack.Push(RenderTarget);
                    RenderDevice device = RenderContext.Device as RenderDevice;
                    device.Primitives.ApplyFullTriVS(RenderContext);
                    
                    RenderContext.Context.PixelShader.Set(pixelshader);
                    RenderContext.Context.PixelShader.SetConstantBuffer(0, cbuffer.Buffer);
                    hiddenBuffer.BindMe(RenderContext);

                    device.Primitives.FullScreenTriangle.Bind(RenderContext, null);
                    device.Primitives.FullScreenTriangle.Draw(RenderContext);

                    this.RenderContext.CleanUpPS();
                    this.RenderContext.RenderTargetStack.Pop();
                }
            }
        }

        /// <summary>
        /// Uploads and binds the same way as the draw path, but on the caller's context and without
        /// drawing; cbuffer exists only after a rebuild has run in DoEvaluate.
        /// </summary>
        public void Attach(RenderContext context)
        {
            hiddenBuffer.Map(context);
            foreach (var n in containers)
            {
                n.CollectData = true;
                IShaderNodeInstance sn = (IShaderNodeInstance)n.Instance;
                sn.SetData(context);
            }
            hiddenBuffer.Unmap(context);
            context.Context.PixelShader.Set(pixelshader);
            context.Context.PixelShader.SetConstantBuffer(0, cbuffer.Buffer);
            hiddenBuffer.BindMe(context);
        }
        

        /// <summary>
        /// Depth-first walk over sink pins: each linked source node is processed before n, and
        /// Evaluated, set by Collect or Evaluate, stops repeats. For example, if A feeds both B and
        /// C and both feed output O, the order is A, B, C, O, with A run once.
        /// </summary>
        private void ProcessNode(ShaderNodeContainer n, Action<ShaderNodeContainer> action)
        {
            if (n.Evaluated)
            {
                return;
            }

          
            // Linear reverse lookup from container to node; First throws if the container is not
            // in nodedic.
            foreach (var pin in nodedic.First(e => e.Value == n).Key.Pins)
            {
                Pin p = (Pin)pin;
                if (p.Direction == PinDirection.Sink)
                {
                    // FindLink returns the first link that touches this pin as sink or source, so
                    // each sink pin yields at most one upstream node.
                    var link = FindLink(p);
                    if (link != null)
                    {
                        var source = link.Source;
                        var srcNode = nodedic[(Node)source.ParentNode];
                        ProcessNode(srcNode, action);
                    }
                }
            }

            action(n);
        }

        private Link FindLink(Pin pin)
        {
            foreach (var link in Links)
            {
                Link l = (Link)link;
                if (l.Sink == pin || l.Source == pin)
                {
                    return l;
                }
            }

            return null;
        }

        protected override void CreateNode(Node node, NodeInstanceCreationArguments args)
        {
            ShaderNodeContainer cont = new ShaderNodeContainer();
            cont.ShaderPatch = this;

            cont.SetTitle(args.Metadata.Name);
            var pinfactory = new ShaderPatchPinFactory();
            pinfactory.SetNode(node);
            cont.Construct(node.Id, pinfactory, this.Context, args);
            node.Initialize(new NodeRuntimeArgs(cont, cont.Instance, this, args));

            if (node.IsPatch)
            {
                node.AsPatch.Initialize();
            }

            if (node.NodeInstance is IInletNode<IRootPatchPinFactory>)
            {
                var inlet = (IInletNode<IRootPatchPinFactory>)node.NodeInstance;
                IRootNodeContainer ic = (IRootNodeContainer)ParentContainer;
                inlet.SetSubPinFactory(ic.PinFactory);
            }

            // Only output nodes seed the passes; other nodes run only when an output depends on
            // them through links.
            if (cont.Instance is SeldaVik.Core.Graph.Interface.ShaderOutputNode)
            {
                toeval.Add(cont);
            }

            if (cont.Instance is ShaderFunctionScriptInstance)
            {
                ShaderFunctionScriptInstance sfun = (ShaderFunctionScriptInstance)cont.Instance;
                sfun.ScriptCompiled += new ScriptCompiledDelegate(i_ScriptCompiled);
            }

            containers.Add(cont);
            nodedic.Add(node, cont);
        }

        void i_ScriptCompiled(IScriptNodeInstance sender, System.CodeDom.Compiler.CompilerResults results)
        {
            invalidate = true;
        }

        protected override void OnLinkAdded(ILink link)
        {
            invalidate = true;
            if (((Link)link).Converter != null)
            {
                if (((Link)link).Converter is IConfigurableTypeConverter)
                {
                    IConfigurableTypeConverter ic = (IConfigurableTypeConverter)((Link)link).Converter;
                    foreach (IParameter p in ic.Parameters)
                    {
                        // Any change to a converter parameter also forces a rebuild; these
                        // handlers are attached once per added link.
                        p.ValueChanged += (sender, args) => { this.invalidate = true; };
                    }
                }
            }
        }

        protected override void OnLinkRemoved(ILink link)
        {
            invalidate = true;
        }

        protected override void OnNodeAdded(Node node)
        {
            invalidate = true;
        }

        public void Invalidate()
        {
            invalidate = true;
        }

        protected override void OnNodeRemoved(Node node)
        {
            invalidate = true;
            containers.Remove((ShaderNodeContainer)node.NodeContainer);
            nodedic.Remove(node);
            toeval.Remove((ShaderNodeContainer)node.NodeContainer);
        }


        public bool IsValid
        {
            get
            {
                return pixelshader != null;
            }
        }
    }
}
