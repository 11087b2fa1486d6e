/*
 * Routes two of a resizable set of texture inputs to two outputs, each chosen by its own index
 * parameter. The Inputs parameter, limited to 2 through 20, sizes the PinGroup at setup and again
 * through pcount_ValueChanged whenever it changes. PreEvaluate records which input pins the two
 * indices select, and NeedsUpdate then reports only those pins as needing an update. Evaluate
 * reads the same pins with the same wrapping index math.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using FeralTic.DX11;
using SharpDX;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "DualSwitch", Category = "Routing", Unique = false,AlwaysRun=true,SystemName="flt.root.dx11.dualswitch")]
    public class DualSwitchTextureNode : IRootNodeInstance, ILazyEvaluator
    {
        IRootNodeContainer container;

        INodeParameter<int> pcount;
        INodeParameter<int> pindex1;
        INodeParameter<int> pindex2;

        PinGroup<IDataSink<IDxTexture2D>> tinput;

        IDataSource<IDxTexture2D> touput1;
        IDataSource<IDxTexture2D> touput2;

        object selectedpin1;
        object selectedpin2;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            pcount = container.CreateParameter<int>("Inputs", 2).SetLimit(2,20);
            this.pcount.ValueChanged+=pcount_ValueChanged;
            pindex1 = container.CreateParameter<int>("Index 1", 0).SetLimit(0, 1000);
            pindex2 = container.CreateParameter<int>("Index 2", 0).SetLimit(0, 1000);

            
            // CreatePin is called by the group for each new slot, naming the pins "Input 0",
            // "Input 1" and so on.
            tinput = new PinGroup<IDataSink<IDxTexture2D>>(container.PinFactory, CreatePin);

            touput1 = container.PinFactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output 1"));
            touput2 = container.PinFactory.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output 2"));
            // Sized only after both outputs exist, using the parameter's default of 2 on creation.
            this.tinput.Resize(this.pcount.Value);
        }

        private IDataSink<IDxTexture2D> CreatePin(int i)
        {
            return container.PinFactory.CreateDataSink<IDxTexture2D>(new PropertyMetadata("Input "+i.ToString()));
        }

        public void Evaluate()
        {

            // Indices wrap with modulo, so with 3 inputs an Index 1 of 4 reads input 4 % 3 = 1.
            // Both indices may select the same pin.
            this.touput1.Value = this.tinput.Pins[pindex1.Value % this.tinput.Pins.Count].Value;
            this.touput2.Value = this.tinput.Pins[pindex2.Value % this.tinput.Pins.Count].Value;
        }

        void pcount_ValueChanged(object sender, EventArgs e)
        {
            this.tinput.Resize(this.pcount.Value);
        }

        public void Dispose()
        {
        }


        public void PreEvaluate()
        {
            // Must use the same index math as Evaluate, or NeedsUpdate would report pins other
            // than the ones Evaluate reads.
            this.selectedpin1 = this.tinput.Pins[pindex1.Value % this.tinput.Pins.Count];
            this.selectedpin2 = this.tinput.Pins[pindex2.Value % this.tinput.Pins.Count];
        }

        public bool IsLazy(object pin)
        {
            return true;
        }

        public bool NeedsUpdate(object pin)
        {
            // Compares by reference against the pin objects stored in PreEvaluate.
            return pin == this.selectedpin1 || pin == this.selectedpin2;
        }
    }
}
