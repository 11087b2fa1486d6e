using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Runtime.Graph.Model;

namespace SeldaVik.Runtime.Graph
{
    public static class NodeExtensionMethods
    {
        /// <summary>
        /// Given a node, find the pin with matching name
        /// </summary>
        /// <param name="node">A Type implementing <see cref="SeldaVik.Runtime.Graph.INode"/>.</param>
        /// <param name="name">The name of the pin</param>
        /// <returns></returns>
        public static IPin FindPin(this INode node, string name)
        {
            // Returns the first pin whose name matches exactly (ordinal, case-sensitive), or null.
            for (int i = 0; i < node.Pins.Count; i++)
            {
                if (node.Pins[i].Name == name)
                {
                    return node.Pins[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Given a Node, return the IPin that is associated with the specified pin instance.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="rawInstance"></param>
        /// <returns></returns>
        public static IPin FindPinByRawInstance(this INode node, object rawInstance)
        {
            for (int i = 0; i < node.Pins.Count; i++)
            {
                // Compares by reference. Two distinct but equal instances never match.
                if ((object)node.Pins[i].RawInstance == rawInstance)
                {
                    return node.Pins[i];
                }
            }

            return null;
        }

        #region Pin enumeration based on their dependencies

        /// <summary>
        /// Is the given node dependent on another Node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="otherNode"></param>
        /// <returns></returns>
        public static bool IsDependent(this INode node, INode otherNode)
        {
            // True when otherNode is the node itself, lies upstream of it through data inputs, or
            // is not in the node's patch.
            return !GetNonDependentNodes(node).Contains(otherNode);
        }

        /// <summary>
        /// Calculate a list of nodes that *are not depedendent*
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<INode> GetNonDependentNodes(this INode node)
        {
            // Starts from every node in the patch, then strips the node and everything feeding it.
            // What remains cannot affect the node.
            var patch = node.ParentPatch;

            var result = new List<INode>(patch.Nodes.Count());

            foreach (var element in patch.Nodes) { result.Add(element); }

            RemoveParent(result, node);

            return result;
        }

        /// <summary>
        /// True when otherNode can be reached downstream from node. The node itself counts, so
        /// IsUpward(n, n) is true.
        /// </summary>
        public static bool IsUpward(this INode node, INode otherNode)
        {
            return GetDownwardsNodes(node).Contains(otherNode);
        }

        /// <summary>
        /// True when otherNode can be reached upstream from node, including the node itself.
        /// </summary>
        public static bool IsDownward(this INode node, INode otherNode)
        {
            return GetUpwardsNodes(node).Contains(otherNode);
        }

        /// <summary>
        /// Get all nodes that directly and indirectly affect this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<INode> GetUpwardsNodes(this INode node)
        {
            var patch = node.ParentPatch;

            var result = new List<INode>(patch.Nodes.Count());

            // The node itself is always the first entry of the result.
            ProcessUp(result, node);

            return result;
        }

        /// <summary>
        /// Get all nodes that are directly and indirectly affected by this node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<INode> GetDownwardsNodes(this INode node)
        {
            var patch = node.ParentPatch;

            var result = new List<INode>(patch.Nodes.Count());

            // The node itself is always the first entry of the result.
            ProcessDown(result, node);

            return result;
        }

        /// <summary>
        /// Return an unordered list of all nodes that are unrelated to the specified node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<INode> GetUnrelatedNodes(this INode node)
        {
            // The node itself appears in both walks, so it is never part of the result.
            var upwardsnodes = GetUpwardsNodes(node);
            var downwardsnodes = GetDownwardsNodes(node);

            var result = new List<INode>();

            foreach (var n in node.ParentPatch.Nodes)
            {
                if (!upwardsnodes.Contains(n) && !downwardsnodes.Contains(n))
                {
                    result.Add(n);
                }
            }

            return result;
        }

        /// <summary>
        /// Recursively process all upstream nodes
        /// </summary>
        /// <param name="result"></param>
        /// <param name="node"></param>
        private static void ProcessUp(List<INode> result, INode node)
        {
            // The visited check stops cycles and shared ancestors from being walked twice. Each
            // node appears once.
            if (!result.Contains(node))
            {
                result.Add(node);

                foreach (var p in node.Pins)
                {
                    // Only data input pins are followed; event pins do not count as dependencies.
                    if (p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                    {
                        foreach (var node2 in p.ConnectedPins)
                        {
                            ProcessUp(result, node2.ParentNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively process all downstream nodes
        /// </summary>
        /// <param name="result"></param>
        /// <param name="node"></param>
        private static void ProcessDown(List<INode> result, INode node)
        {
            if (!result.Contains(node))
            {
                result.Add(node);

                foreach (var p in node.Pins)
                {
                    // Only data output pins are followed; event pins do not count as dependencies.
                    if (p.Direction == PinDirection.Source && p.PinType == PinType.Data)
                    {
                        foreach (var node2 in p.ConnectedPins)
                        {
                            ProcessDown(result, node2.ParentNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the node and, recursively, every node connected to its data input pins.
        /// </summary>
        private static void RemoveParent(List<INode> result, INode node)
        {
            RemoveParent(result, node, new HashSet<INode>());
        }

        private static void RemoveParent(List<INode> result, INode node, HashSet<INode> visited)
        {
            // The visited set stops cycles and shared ancestors from being walked twice.
            if (!visited.Add(node))
            {
                return;
            }

            result.Remove(node);

            foreach (var p in node.Pins)
            {
                if (p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                {
                    foreach (var node2 in p.ConnectedPins)
                    {
                        RemoveParent(result, node2.ParentNode, visited);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Process all the pins on a Node, invoking `processPredicate` on the pin.
        /// If `processPredicate` returns `true` then `pinAction` is invoked.
        /// </summary>
        /// <typeparam name="TPinDataType"></typeparam>
        /// <param name="node"></param>
        /// <param name="processPredicate">Method that returns `true`</param>
        /// <param name="pinAction"></param>
        public static void TraverseDataPins<TPinDataType>(this INode node, Func<IPin, bool> processPredicate, Action<IPin> pinAction)
        {
            // Only data pins are considered, and the predicate is called only for them.
            foreach (var pin in node.Pins)
            {
                if (pin.PinType == PinType.Data && processPredicate(pin))
                {
                    Type pintype = null;

                    // determine the pin Type
                    if (pin.RawInstance is IDataSinkPinInstance)
                    {
                        var sink = ((IDataSinkPinInstance)pin.RawInstance);
                        pintype = sink.DataType;
                    }

                    // This check runs after the sink check, so a raw instance that is both uses
                    // the source's type.
                    if (pin.RawInstance is IDataSourcePinInstance)
                    {
                        var source = ((IDataSourcePinInstance)pin.RawInstance);
                        pintype = source.DataType;
                    }

                    // The type must match exactly. A subtype or an interface of TPinDataType is
                    // skipped.
                    if (pintype != null && pintype == typeof(TPinDataType))
                    {
                        pinAction(pin);
                    }

                }
            }
        }

        /// <summary>
        /// Returns a Func<TPinType> that returns the value for the given Pin.
        /// If the pin is not a source or sink pin, returns null;
        /// </summary>
        /// <typeparam name="TPinType"></typeparam>
        /// <param name="pin"></param>
        /// <returns></returns>
        public static Func<TPinType> GetDataPinGetter<TPinType>(this IPin pin)
        {
            // The source is tried before the sink. Returns null when the raw instance is neither
            // for TPinType.
            Func<TPinType> result = null;

            // determine the pin Type
            var source = pin.RawInstance as IDataSource<TPinType>;

            if (source != null)
            {
                // The delegate reads Value on every call, not once when it is created.
                result = () => source.Value;
            }
            else
            {
                var sink = pin.RawInstance as IDataSink<TPinType>;

                if (sink != null)
                {
                    result = () => sink.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// For a IPin, get the IDataSink instance and return an Action<TPinType> that can be used to write to it.
        /// </summary>
        /// <typeparam name="TPinType"></typeparam>
        /// <param name="pin"></param>
        /// <returns></returns>
        public static Action<TPinType> GetSinkDataPinUserSetter<TPinType>(this IPin pin)
        {
            // Throws InvalidCastException if the pin's raw instance is not a sink of TPinType.
            var sink = (IDataSink<TPinType>)pin.RawInstance;

            return GetSinkDataPinUserSetter<TPinType>(sink);
        }

        /// <summary>
        /// For a IDataSink instance, return an Action<TPinType> that can be used to modify it. It uses the DataSink's UserEditableSource property.
        /// </summary>
        /// <typeparam name="TPinType"></typeparam>
        /// <param name="dataSink"></param>
        /// <returns></returns>
        public static Action<TPinType> GetSinkDataPinUserSetter<TPinType>(this IDataSink<TPinType> dataSink)
        {
            // The sink's runtime type must have a public instance property named
            // UserEditableSource that holds an IDataSource of TPinType.
            var p = dataSink.GetType().GetProperty("UserEditableSource", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            var prop = (IDataSource<TPinType>)p.GetValue(dataSink);
            // The source is read once here. A later replacement of UserEditableSource is not seen
            // by the setter.
            var setter = new Action<TPinType>((v) => prop.Value = v);
            return setter;
        }

        /// <summary>
        /// Is the NodeInstance a ScriptNodeInstance
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool IsScript(this INode node)
        {
            return node.NodeInstance is IScriptNodeInstance;
        }

        /// <summary>
        /// Return the node casted to a IScriptNodeInstance.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IScriptNodeInstance AsScript(this INode node)
        {
            // Throws InvalidCastException unless IsScript is true.
            return (IScriptNodeInstance)node.NodeInstance;
        }

        /// <summary>
        /// Is the NodeInstance a PatchNodeInstance
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool IsPatch(this INode node)
        {
            return node.NodeInstance is IPatchInstance;
        }

        /// <summary>
        /// Return the node casted to a IPatchNodeInstance.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IPatchInstance AsPatch(this INode node)
        {
            // Throws InvalidCastException unless IsPatch is true.
            return (IPatchInstance)node.NodeInstance;
        }

        /// <summary>
        /// Is the NodeInstance a PreviewNodeInstance
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static bool IsPreview(this INode node)
        {
            return node.NodeInstance is IPreviewNodeInstance;
        }

        /// <summary>
        /// Return the node casted to a IPreviewNodeInstance.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static IPreviewNodeInstance AsPreview(this INode node)
        {
            // Throws InvalidCastException unless IsPreview is true.
            return (IPreviewNodeInstance)node.NodeInstance;
        }
    }
}
