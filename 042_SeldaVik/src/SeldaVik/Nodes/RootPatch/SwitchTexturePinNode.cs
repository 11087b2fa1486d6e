/*
 * Root-graph node that forwards one of 2 to 20 texture inputs to its output, chosen only by the
 * Index input pin, and marked to run on every evaluation. PreEvaluate stores the selected input
 * and NeedSync reports only that one, after which Evaluate copies its value. Both clamp negative
 * indices to 0 and wrap larger ones modulo the input count.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "SwitchPin", Category = "Routing", Unique = false, AlwaysRun = true, SystemName ="flt.root.dx11.switchpin")]
    public class SwitchTexturePinNode : IRootNodeInstance, ILazyNodeInstance
    {
        INodeParameter<int> pcount;
        GenericDataSinkPin<int> index;
        GenericDataSourcePin<IDxTexture2D> touput;
        PinGroup<GenericDataSinkPin<IDxTexture2D>> tinput;
        IRootNodeContainer container;
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            pcount = this.container.CreateParameter<int>("Inputs", 2).SetLimit(2, 20);
            pcount.ValueChanged += pcount_ValueChanged;
            index = container.PinFactory.CreateDataSink<int>("Index");
            touput = container.PinFactory.CreateDataSource<IDxTexture2D>("Output");
            tinput = new PinGroup<GenericDataSinkPin<IDxTexture2D>>(container.PinFactory);
            tinput.CreatePin = CreatePin;
            tinput.Resize(pcount.Value);
        }

        public void Evaluate()
        {
            // With 2 inputs, an index of 5 gives 5 % 2 = 1, the second input, while -3 becomes 0,
            // the first.
            int idx = index.Value < 0 ? 0 : index.Value;
            touput.Value = tinput.Pins[idx % tinput.Pins.Count].Value;
        }

        GenericDataSinkPin<IDxTexture2D> CreatePin(int i)
        {
            // Pin names are one past i, so an i of 0 yields Input 1.
            int index = i + 1;
            return container.PinFactory.CreateDataSink<IDxTexture2D>("Input " + index.ToString());
        }

        void pcount_ValueChanged(object sender, EventArgs e)
        {
            tinput.Resize(pcount.Value);
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Held by reference from PreEvaluate until NeedSync compares pins against it.
        /// </summary>
        IPinInstance selectedpin;
        public void PreEvaluate()
        {
            int idx = index.Value < 0 ? 0 : index.Value;
            selectedpin = tinput.Pins[idx % tinput.Pins.Count];
        }

        /// <summary>
        /// Every pin except the index pin is reported lazy here.
        /// </summary>
        public bool IsLazy(IPinInstance pin)
        {
            return pin != index;
        }

        public bool NeedSync(IPinInstance pin)
        {
            return pin == selectedpin;
        }
    }
}
