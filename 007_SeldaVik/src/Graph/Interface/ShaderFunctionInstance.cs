/*
 * Turns one function reflected from a shader library into a graph node. ParamExtension maps a
 * reflected parameter to an HLSL-style type name. ShaderFunctionInstance builds its pins from the
 * function in Initialized. Collect gives each unlinked numeric input a hidden-buffer slot and
 * creates the call node. Evaluate passes linked values and hidden-buffer values into that node,
 * and SetData writes inspector values into the slots. Collect must come before Evaluate and
 * SetData, which use the node and binders it produces.
 */
using System;
using System.Collections.Generic;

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
    public static class ParamExtension
    {
        /// <summary>
        /// Example: a Vector-class float parameter with 3 columns gives "float3", and a matrix with
        /// 4 columns and 3 rows gives "float4x3". Scalars get no suffix. A type other than the four
        /// listed leaves the base empty, so such a vector yields only its column count, such as
        /// "4".
        /// </summary>
        public static string DataType(this FunctionParameterReflection p)
        {
            string t = "";
            switch (p.Description.Type)
            {
                case ShaderVariableType.Bool:
                    t = "bool";
                    break;
                case ShaderVariableType.Float:
                    t = "float";
                    break;
                case ShaderVariableType.Int:
                    t = "int";
                    break;
                case ShaderVariableType.UInt:
                    t = "uint";
                    break;
            }


            if (p.Description.Class == ShaderVariableClass.Vector)
            {
                int cc = p.Description.Columns;
                t += cc.ToString();
            }

            if (p.Description.Class == ShaderVariableClass.MatrixColumns ||
                p.Description.Class == ShaderVariableClass.MatrixRows)
            {
                int cc = p.Description.Columns;
                t += cc.ToString();
                t += "x";
                int cr = p.Description.Rows;
                t += cr.ToString();
            }

            return t;
        }

    }

    public class ShaderFunctionInstance : BaseShaderPatchNodeInstance
    {
        /// <summary>
        /// Set through the third ConstructPins callback and may stay null, in which case Collect
        /// skips it.
        /// </summary>
        SeldaVik.Core.Graph.Interface.ShaderLink output;

        //pin controllers
        List<IShaderPinController> inputs = new List<IShaderPinController>();

        /// <summary>
        /// Links for the function's output parameters; Collect points each of them at the new call
        /// node.
        /// </summary>
        List<SeldaVik.Core.Graph.Interface.ShaderLink> outputs = new List<SeldaVik.Core.Graph.Interface.ShaderLink>();
       
        private LinkingNode node;
        private FlgLibrary library;
        private FunctionReflection function;

        /// <summary>
        /// Filled only by Collect and emptied only by Reset, so without Reset the entries would
        /// accumulate across passes. SetData and Evaluate both read it.
        /// </summary>
        List<Binder> binders = new List<Binder>();

        public FlgLibrary Library
        {
            get { return library; }
            set { library = value; }
        }

        public FunctionReflection Function
        {
            get { return function; }
            set { function = value; }
        }

        protected override void Initialized()
        {
            inputs.Clear();
            // The order in which input controllers are added becomes the parameter position i used
            // by Collect and Evaluate.
            Utils.ConstructPins(Container, this.Function,
                ipc => inputs.Add(ipc),
                (idx, osd) => outputs.Add(osd),
                (rsd) => output = rsd);
        }

        public override void Reset()
        {
            binders.Clear();
        }

        public override void Collect()
        {
            int i = 0;
            foreach (var c in inputs)
            {
                // A null RawValue means the input has no upstream link; only such pins get a
                // hidden-buffer slot. An unlinked pin of a type other than the four listed gets no
                // binder.
                SeldaVik.Core.Graph.Interface.ShaderLink l = (SeldaVik.Core.Graph.Interface.ShaderLink)c.Pin.RawValue;

                // Example: with inputs [linked float3, unlinked float], only the second gets a
                // binder, with PinSlot 1, and Evaluate passes the linked one at position 0.
                if (l == null)
                {
                    if (c.Pin.DataType == typeof(Core.Graph.Interface.ShaderLink<float>))
                    {
                        int slot;
                        // Returns a node that reads the reserved slot, and through slot gives the
                        // position SetData later writes to.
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

            // A new call node is created on every Collect. The return link and every output link
            // are then pointed at it.
            node = Container.Graph.CallFunction(
                Library,
                Function.Description.Name);

            if (output != null)
            {
                output.Node = node;
            }

            for (int j = 0; j < outputs.Count;j++)
            {
                outputs[j].Node = node;
            }
        }

        /// <summary>
        /// Copies each binder's current inspector value into its slot. A binder whose pin is not a
        /// ShaderPinInspectorController of one of the four types writes nothing, and at most one
        /// branch can match.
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
        /// Ties an unlinked input to its hidden-buffer slot. Slot is where SetData writes, Node is
        /// the node that reads the slot, and PinSlot is the input's parameter position on the call
        /// node.
        /// </summary>
        class Binder
        {
            public IShaderPinController Pin;
            public int Slot;
            public LinkingNode Node;
            public int PinSlot;
        }

        public override void Evaluate()
        {
            int i = 0;
            foreach (var c in inputs)
            {
                SeldaVik.Core.Graph.Interface.ShaderLink l = (SeldaVik.Core.Graph.Interface.ShaderLink)c.Pin.RawValue;
                if (l != null)
                {
                    // When a swizzle reference exists, the value comes from the referenced link's
                    // node and is remapped from SwizzleSrc to SwizzleDst; l.ParameterIndex still
                    // picks the source output.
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
                // Passes -1 as the source parameter index, rather than a link's ParameterIndex,
                // and feeds each hidden-buffer node into call parameter PinSlot.
                Container.Graph.PassValue(-1,
                    b.Node, b.PinSlot,
                    this.node);
            }
        }
    }
}
