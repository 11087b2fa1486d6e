/*
 * Exposes a shader library as one graph node whose Function enum picks which of its functions is
 * called. Whenever the selection changes, the pins are rebuilt and the shader patch is
 * invalidated. Collect gives each unlinked numeric input a hidden-buffer slot and creates the call
 * node for the selected function by name. Evaluate passes linked values and hidden-buffer values
 * into that node, and SetData writes inspector values into the slots. Library must be set before
 * Initialized runs, because Initialized reads Library.Functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.Nodes.DX11.Shader;
using SeldaVik.Common;

using SharpDX.D3DCompiler;
using SeldaVik.API;
using FeralTic.DX11;
using System.Windows.Forms;
using SeldaVik.API.Graph;

namespace SeldaVik.Graph.Interface
{
    public class ShaderGroupFunctionInstance : BaseShaderPatchNodeInstance
    {
        /// <summary>
        /// Value is used as an index into Library.Functions, while ValueAsString is the function
        /// name given to CallFunction. Both work because the enum is built from Library.Functions
        /// in the same order.
        /// </summary>
        IEnumParameter function;

        //pin controllers
        List<IShaderPinController> inputs = new List<IShaderPinController>();

        /// <summary>
        /// Output-parameter links of the selected function; Collect points each of them at the call
        /// node.
        /// </summary>
        List<SeldaVik.Core.Graph.Interface.ShaderLink> outputs = new List<SeldaVik.Core.Graph.Interface.ShaderLink>();


        /// <summary>
        /// Return-value link, filled by the ConstructPins callback; when it is null, Collect skips
        /// it.
        /// </summary>
        private SeldaVik.Core.Graph.Interface.ShaderLink output;
       
        private LinkingNode node;
        private FlgLibrary library;

        /// <summary>
        /// Filled only in Collect and emptied only in Reset. SetData and Evaluate read it, so Reset
        /// has to run before each Collect to keep stale slots out.
        /// </summary>
        List<Binder> binders = new List<Binder>();

        public FlgLibrary Library
        {
            get { return library; }
            set { library = value; }
        }

        protected override void Initialized()
        {
            function = Container.CreateEnumParameter("Function");
            // The enum lists every function name in the library; pins are built from the first
            // function and rebuilt from the chosen one whenever the choice changes.
            function.SetEnum(new SeldaVik.Core.DynamicEnum("function",
                Library.Functions.Select(f => f.Description.Name).ToArray()));

            function.ValueChanged += (object sender, EventArgs args) =>
                {
                    // Pins of the same name and type are kept, so their links stay.
                    inputs.Clear();
                    // outputs and output are cleared along with inputs, so the callbacks refill
                    // all three with the new function's pins only.
                    outputs.Clear();
                    output = null;
                    ((ShaderNodeContainer)Container).CleanController();
                    // Pin removal and creation both happen inside the bulk update.
                    Container.PinFactory.BeginBulkUpdate();
                    // The enum's integer value is the index of the function whose pins are built.
                    Utils.ConstructPins(Container,
                        this.Library.Functions[function.Value],
                        ipc => inputs.Add(ipc),
                        (idx, osd) => outputs.Add(osd),
                        (rsd) => output = rsd);
                    Container.PinFactory.EndBulkUpdate();

                    // The patch is invalidated only after the pins are rebuilt and the bulk update
                    // has ended.
                    Container.ShaderPatch.Invalidate();
                };


            // Uses the same three callbacks as the rebuild, so both paths fill the same
            // collections.
            Utils.ConstructPins(Container,
                this.Library.Functions[0],
                ipc => inputs.Add(ipc),
                (idx, osd) => outputs.Add(osd),
                (rsd) => output = rsd);


        }

        public override void Reset()
        {
            binders.Clear();
        }

        /// <summary>
        /// Input position i is counted over every input, linked or not, so PinSlot always matches
        /// the call parameter position.
        /// </summary>
        public override void Collect()
        {
            int i = 0;
            foreach (var c in inputs)
            {
                SeldaVik.Core.Graph.Interface.ShaderLink l = (SeldaVik.Core.Graph.Interface.ShaderLink)c.Pin.RawValue;

                // Example: with inputs [unlinked float2, linked float], only the first gets a
                // binder, with PinSlot 0, from GetFloat2Node.
                if (l == null)
                {
                    if (c.Pin.DataType == typeof(Core.Graph.Interface.ShaderLink<float>))
                    {
                        int slot;
                        // Returns a node that reads the reserved slot, plus that slot number for
                        // SetData to write.
                        LinkingNode n = Container.ShaderPatch.HiddenBuffer.GetFloatNode(
                            Container.Graph,
                            out slot);

                        Binder b = new Binder();
                        b.Node = n;
                        b.Pin = c;
                        b.Slot = slot;
                        b.PinSlot = i;
                        binders.Add(b);
                    }

                    if (c.Pin.DataType == typeof(Core.Graph.Interface.ShaderLink<SharpDX.Vector2>))
                    {
                        int slot;
                        LinkingNode n = Container.ShaderPatch.HiddenBuffer.GetFloat2Node(
                            Container.Graph,
                            out slot);

                        Binder b = new Binder();
                        b.Node = n;
                        b.Pin = c;
                        b.Slot = slot;
                        b.PinSlot = i;
                        binders.Add(b);
                    }

                    if (c.Pin.DataType == typeof(Core.Graph.Interface.ShaderLink<SharpDX.Vector3>))
                    {
                        int slot;
                        LinkingNode n = Container.ShaderPatch.HiddenBuffer.GetFloat3Node(
                            Container.Graph,
                            out slot);

                        Binder b = new Binder();
                        b.Node = n;
                        b.Pin = c;
                        b.Slot = slot;
                        b.PinSlot = i;
                        binders.Add(b);
                    }

                    if (c.Pin.DataType == typeof(Core.Graph.Interface.ShaderLink<SharpDX.Vector4>))
                    {
                        int slot;
                        LinkingNode n = Container.ShaderPatch.HiddenBuffer.GetFloat4Node(
                            Container.Graph,
                            out slot);

                        Binder b = new Binder();
                        b.Node = n;
                        b.Pin = c;
                        b.Slot = slot;
                        b.PinSlot = i;
                        binders.Add(b);
                    }
                }

                i++;
            }

            // The call is selected by name through ValueAsString, while the pins were built by
            // index through Value.
            node = Container.Graph.CallFunction(
                Library,
                function.ValueAsString);

            if (output != null)
            {
                output.Node = node;
            }

            // Every output link now points at this Collect's call node.
            for (int j = 0; j < outputs.Count;j++)
            {
                outputs[j].Node = node;
            }
        }

        /// <summary>
        /// Writes each binder's current inspector value into its slot; a pin that is not a
        /// ShaderPinInspectorController of one of the four types is skipped.
        /// </summary>
        public override void SetData(RenderContext context)
        {
            foreach (var b in binders)
            {
                if (b.Pin is ShaderPinInspectorController<float>)
                {
                    ShaderPinInspectorController<float> pic = (ShaderPinInspectorController<float>)b.Pin;
                    Container.ShaderPatch.HiddenBuffer.WriteFloat(pic.Value, b.Slot);
                }

                if (b.Pin is ShaderPinInspectorController<SharpDX.Vector2>)
                {
                    ShaderPinInspectorController<SharpDX.Vector2> pic = (ShaderPinInspectorController<SharpDX.Vector2>)b.Pin;
                    Container.ShaderPatch.HiddenBuffer.WriteVector2(pic.Value, b.Slot);
                }

                if (b.Pin is ShaderPinInspectorController<SharpDX.Vector3>)
                {
                    ShaderPinInspectorController<SharpDX.Vector3> pic = (ShaderPinInspectorController<SharpDX.Vector3>)b.Pin;
                    Container.ShaderPatch.HiddenBuffer.WriteVector3(pic.Value, b.Slot);
                }

                if (b.Pin is ShaderPinInspectorController<SharpDX.Vector4>)
                {
                    ShaderPinInspectorController<SharpDX.Vector4> pic = (ShaderPinInspectorController<SharpDX.Vector4>)b.Pin;
                    Container.ShaderPatch.HiddenBuffer.WriteVector4(pic.Value, b.Slot);
                }
                
            }
        }

        /// <summary>
        /// Links an unlinked input to its hidden-buffer slot: Slot is the write position, Node
        /// reads that slot, and PinSlot is the parameter position on the call node.
        /// </summary>
        class Binder
        {
            public IShaderPinController Pin;
            public int Slot;
            public LinkingNode Node;
            public int PinSlot;
        }

        /// <summary>
        /// Linked inputs pass first, in pin order, and then each hidden-buffer node, all into
        /// this.node as set by Collect.
        /// </summary>
        public override void Evaluate()
        {
            int i = 0;
            foreach (var c in inputs)
            {
                SeldaVik.Core.Graph.Interface.ShaderLink l = (SeldaVik.Core.Graph.Interface.ShaderLink)c.Pin.RawValue;
                if (l != null)
                {
                    // When SwizzleRef is set, its node is the source, and the value is remapped
                    // from SwizzleSrc to SwizzleDst.
                    LinkingNode n = l.SwizzleRef != null ? l.SwizzleRef.Node : l.Node;

                    if (l.SwizzleRef != null)
                    {
                        Container.Graph.PassValueSwizzle(l.ParameterIndex,
                            n, i,
                            this.node,
                            l.SwizzleSrc, l.SwizzleDst);
                    }
                    else
                    {
                        Container.Graph.PassValue(l.ParameterIndex,
                            n, i,
                            this.node);
                    }
                }

                i++;
            }

            foreach (var b in binders)
            {
                // Uses -1 as the source index instead of a link's ParameterIndex.
                Container.Graph.PassValue(-1,
                    b.Node, b.PinSlot,
                    this.node);
            }
        }
    }
}
