/*
 * Wraps one node of a shader patch and records whether it has run in the current pass. ShaderPatch
 * calls Reset, then Collect from output nodes upstream, then ResetEval and Evaluate, and the
 * Evaluated flag keeps each node from running twice in one pass. Sink pins made through CreateSink
 * also appear as inspector parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Model;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Nodes.DX11.Shader;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface
{
    public class ShaderNodeContainer : AbstractNodeContainer<IShaderPatchPinFactory>, IShaderNodeContainer
    {
        private List<IShaderPinController> controllers = new List<IShaderPinController>();

        private List<INodeParameter> sinkhandlers = new List<INodeParameter>();

        private IShaderNodeInstance rootinstance;

        public bool Evaluated { get; private set; }
        public FlgGraph Graph { get; set; }

        public ShaderPatch ShaderPatch { get; set; }

        public bool CollectData { get; set; }


        public override IReadOnlyList<INodeParameter> Parameters
        {
            get
            {
                // Builds a new list on every read: base parameters first, then sink controllers in
                // the order they were created.
                return prms.Concat(sinkhandlers).ToList();
            }
        }

        public ShaderPinInspectorController<T> CreateSink<T>(String name)
        {
            var pin = PinFactory.CreateGenericSinkPin<ShaderLink<T>>(name);
            ShaderPinInspectorController<T> spi = new ShaderPinInspectorController<T>(this.StringConverter, pin);
            sinkhandlers.Add(spi);
            controllers.Add(spi);
            return spi;
        }

        /// <summary>
        /// Only the parameter list is cleared; the controllers list keeps its entries.
        /// </summary>
        public void CleanController()
        {
            sinkhandlers.Clear();
        }

        /// <summary>
        /// Reset, Collect and Evaluate all go through rootinstance, so CreateNodeInstance must have
        /// run first.
        /// </summary>
        public void Reset()
        {
            this.Evaluated = false;
            rootinstance.Reset();
        }

        public void ResetEval()
        {
            this.Evaluated = false;
        }

        protected IShaderPatchPinFactory CreatePinFactory(Node node)
        {
            ShaderPatchPinFactory spc = new ShaderPatchPinFactory();
            spc.SetNode(node);
            return spc;
        }

        protected override INodeInstance CreateNodeInstance(Guid id, NodeInstanceCreationArguments args)
        {
            // The built node must implement IShaderNodeInstance or the cast throws; it is kept for
            // the later Reset, Collect and Evaluate calls.
            rootinstance = (IShaderNodeInstance)args.Metadata.NodeBuilder.CreateNode(id, args);
            rootinstance.AssignContainer(this);
            return rootinstance;
        }

        

        public bool MustEvaluate()
        {
            if (Instance is SeldaVik.Core.Graph.Interface.ShaderOutputNode)
            {
                return true;
            }

            return false;
        }

        public void Collect()
        {
            rootinstance.Collect();
            this.Evaluated = true;
        }

        public void Evaluate()
        {
            rootinstance.Evaluate();
            this.Evaluated = true;

        }
    }
}
