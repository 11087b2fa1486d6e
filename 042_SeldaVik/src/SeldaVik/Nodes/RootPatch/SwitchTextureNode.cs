/*
 * Root-graph node that forwards one of 2 to 20 texture inputs to its output, chosen by the Index
 * parameter or, with Use Pin on, by the Pin Index input. It evaluates lazily: PreEvaluate records
 * the selected input pin, NeedsUpdate reports only that pin as needing an update, and Evaluate
 * then copies its value. PreEvaluate and Evaluate must therefore compute the index the same way.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "Switch", Category = "Routing", Unique = false, AlwaysRun = false, SystemName ="flt.root.dx11.switch")]
    public class SwitchTextureNode : IRootNodeInstance, ILazyEvaluator
    {
        INodeParameter<int> pcount;
        INodeParameter<int> pindex;
        INodeParameter<bool> usepin;
        IDataSink<int> pinidx;



        IDataSource<IDxTexture2D> touput;
        IRootNodeContainer container;
        PinGroup<IDataSink<IDxTexture2D>> tinput;
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            pcount = this.container.CreateParameter<int>("Inputs", 2).SetLimit(2, 20);
            pcount.ValueChanged += pcount_ValueChanged;
            pindex = this.container.CreateParameter<int>("Index", 0).SetLimit(0, 1000);
            usepin = this.container.CreateParameter<bool>("Use Pin", false);
            pinidx = container.PinFactory.CreateDataSink<int>(new PropertyMetadata("Pin Index"));

            tinput = new PinGroup<IDataSink<IDxTexture2D>>(container.PinFactory, CreatePin);

            touput = container.PinFactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output"));

            tinput.Resize(pcount.Value);
        }

        /// <summary>
        /// The pin chosen by the last PreEvaluate; NeedsUpdate compares against it by reference.
        /// </summary>
        object selectedpin;

        /// <summary>
        /// Pin names take PinGroup's one-based index: the first pin shows as "Input 1".
        /// </summary>
        IDataSink<IDxTexture2D> CreatePin(int i)
        {
            return container.PinFactory.CreateDataSink<IDxTexture2D>(new PropertyMetadata("Input " + i.ToString()));            
        }

        public void Evaluate()
        {
            // Negative indices clamp to 0 and larger ones wrap: with 3 inputs, index 7 selects 7 %
            // 3 = 1, the second pin. The clamp matters for Pin Index, which has no limit, unlike
            // the 0..1000 Index parameter.
            int index = usepin.Value ? pinidx.Value : pindex.Value;
            index = index < 0 ? 0 : index;
            touput.Value = tinput.Pins[index % tinput.Pins.Count].Value;
        }

        void pcount_ValueChanged(object sender, EventArgs e)
        {
            tinput.Resize(pcount.Value);
        }


        public void Dispose()
        {
            
        }

        public void PreEvaluate()
        {
            int index = usepin.Value ? pinidx.Value : pindex.Value;
            index = index < 0 ? 0 : index;
            selectedpin = tinput.Pins[index % tinput.Pins.Count];
        }

        public bool IsLazy(object pin)
        {
            // With Use Pin on, only the Pin Index input is reported as not lazy; without it, every
            // pin is lazy.
            if (usepin.Value)
            {
                return pin != pinidx;
            }
            else
            {
                return true;
            }
            
        }

        public bool NeedsUpdate(object pin)
        {
            return pin == selectedpin;
        }
    }
}
