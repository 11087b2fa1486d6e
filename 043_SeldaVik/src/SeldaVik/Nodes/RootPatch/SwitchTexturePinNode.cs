/*
 * Selects one of several texture inputs and forwards it to a single output, using an integer index
 * that wraps around. The number of inputs follows the Inputs parameter, and the pin group is
 * resized whenever that parameter changes. Through the lazy-evaluator hooks, only the Index pin
 * and the currently selected input are brought up to date before Evaluate copies that input to the
 * output.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using FeralTic.DX11;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name="Switch",Category="DX11", SubCategory ="Texture Pin", AlwaysRun = true, SystemName = "flt.root.dx11.switchpin")]
    public class SwitchTexturePinNode : IRootNodeInstance, ILazyEvaluator
    {
        INodeParameter<int> pcount;

        IDataSink<int> index;

        IDataSource<IDxTexture2D> touput;

        PinGroup<IDataSink<IDxTexture2D>> tinput;

        IRootNodeContainer container;

        object selectedpin;


        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Inputs is limited to 2–20, which keeps at least one pin so the modulo in
            // WrappedIndex never divides by zero.
            this.pcount = this.container.CreateParameter("Inputs", 2).SetLimit(2,20);
            this.pcount.ValueChanged += pcount_ValueChanged;
            this.container.MarkPlusMinus(this.pcount);

            this.index = container.CreateDataSink<int>("Index", 0);

            this.touput = container.CreateDataSource<IDxTexture2D>(new PropertyMetadata("Output", 0));

            this.tinput = new PinGroup<IDataSink<IDxTexture2D>>(this.container.PinFactory, CreatePin);
            this.tinput.Resize(this.pcount.Value);
        }



        public void Evaluate()
        {
            this.touput.Value = this.tinput.Pins[this.WrappedIndex()].Value;
        }

        /// <summary>
        /// Maps any index, including negatives, into the pin range. With 3 pins, -1 gives (-1 % 3 +
        /// 3) % 3 = 2, the last pin; with 4 pins, 7 gives 3.
        /// </summary>
        private int WrappedIndex()
        {
            int pinCount = this.tinput.Pins.Count;
            return ((this.index.Value % pinCount) + pinCount) % pinCount;
        }

        private IDataSink<IDxTexture2D> CreatePin(int i)
        {
            return container.CreateDataSink<IDxTexture2D>("Input "+ i.ToString(),0);
        }

        void pcount_ValueChanged(object sender, EventArgs e)
        {
            this.tinput.Resize(this.pcount.Value);
        }


        public void Dispose()
        {

        }



        #region Implementation of ILazyEvaluator

        public void PreEvaluate()
        {
            // Must run before Evaluate so that NeedsUpdate reports only this pin. The Index pin is
            // not lazy, so it is already synced here.
            this.selectedpin = this.tinput.Pins[this.WrappedIndex()];
        }

        public bool IsLazy(object pin)
        {
            // Every input except Index is lazy, so Index is read before PreEvaluate chooses the
            // selected input.
            return pin != this.index;
        }

        /// <summary>
        /// Compares by reference against the pin chosen in PreEvaluate. Before the first
        /// PreEvaluate the field is null, so no input matches.
        /// </summary>
        public bool NeedsUpdate(object pin)
        {
            return pin == this.selectedpin;
        }
        #endregion
    }
}
