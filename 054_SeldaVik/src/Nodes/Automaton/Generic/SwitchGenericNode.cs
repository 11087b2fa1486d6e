/*
 * Passes on the value of one input from a group of inputs. The integer Index pin, mapped by
 * Utilities.InfiniteModIndexer onto the group's element count, chooses which one. PreEvaluate
 * records the chosen sink, so the lazy-evaluation queries can mark only that input as needing an
 * update, while Index itself is never lazy.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Runtime;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.Generic
{
    [RootPatchNode(Name = "Switch", Category = "Generic", SystemName = "flt.root.generic.switch")]
    [OpenGeneric]
    public class SwitchGenericNode<T>
        : IRootNodeInstance, ILazyEvaluator
    {
        private DataSinkInputGroup<T> inputGroup;
        private IDataSink<int> index;
        private IDataSource<T> output;
        private object selectedPin;

        public void AssignContainer(IRootNodeContainer container)
        {
            index = container.CreateDataSink<int>("Index", 0, -1);
            inputGroup =
                new DataSinkInputGroup<T>(container, container,
                    default(T), "Input");

            output = container.CreateDataSource<T>("Output");
        }

        public void Evaluate()
        {
            // Evaluate repeats the same index mapping as PreEvaluate, so both agree on which sink
            // is chosen as long as Index does not change between the two calls.
            var i = Utilities.InfiniteModIndexer(index.Value,
            inputGroup.ElementCount);

            output.Value = inputGroup.GetSink(i).Value;
        }

        public bool IsLazy(object inputObject)
        {
            // Reports true for every input except the Index sink, which must always be read to
            // know which input is wanted.
            return inputObject != index;
        }

        public bool NeedsUpdate(object inputObject)
        {
            return selectedPin == inputObject;
        }

        public void PreEvaluate()
        {
            var i = Utilities.InfiniteModIndexer(index.Value,
               inputGroup.ElementCount);
            
            // Stored so that NeedsUpdate can compare by reference. If PreEvaluate has not run for
            // the current Index, NeedsUpdate answers for the previous selection.
            selectedPin= inputGroup.GetSink(i);
        }
    }
}
