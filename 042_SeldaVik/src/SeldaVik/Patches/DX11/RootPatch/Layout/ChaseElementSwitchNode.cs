/*
 * Chooses, per client, which of two switch values goes to ChaseId and which goes to OtherId, using
 * fixed boolean layout patterns. Clients whose ID is below Offset read the seven-entry SmallModule
 * patterns. All other clients subtract Offset from their ID and read the eighteen-entry
 * LargeModule patterns. The pattern entry, optionally inverted, decides whether ChaseId gets
 * Switch 2 and OtherId gets Switch 1, or the reverse. In standalone mode a cleared Master
 * parameter stops the node early with ChaseId at 0.
 */
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Patches.DX11.RootPatch.Layout
{
    /// <summary>
    /// Five fixed seven-entry patterns, selected by a wrapping index.
    /// </summary>
    public class SmallModule
    {

        public bool[] All { get; set; }
        public bool[] Center { get; set; }
        public bool[] RowUp { get; set; }
        public bool[] RowCenter { get; set; }
        public bool[] RowDown { get; set; }
        public SmallModule()
        {


            // All is entirely false, so layout 0 maps every client to false.
            this.All = new bool[7] { false, false, false, false, false, false, false };
            this.Center = new bool[7] { false, false, false, true, false, false, false };
            this.RowUp = new bool[7] { true, true, false, false, false, false, false };
            this.RowCenter = new bool[7] { false, false, true, true, true, false, false };
            this.RowDown = new bool[7] { false, false, false, false, false, true, true };

        }

        public bool[] GetLayout(int idx)
        {
            // Wraps the index, so 7 % 5 = 2 gives RowUp. A negative idx leaves a negative
            // remainder, which reaches the default branch and returns RowDown.
            idx = idx % 5;
            switch (idx)
            {
                case 0:
                    return this.All;
                case 1:
                    return this.Center;
                case 2:
                    return this.RowUp;
                case 3:
                    return this.RowCenter;
                // Index 4 returns RowDown.
                case 4:
                    return this.RowDown;
                default:
                    return this.RowDown;
            }
        }

        /// <summary>
        /// Client 9 under layout 1 reads Center[9 % 7] = Center[2], which is false.
        /// </summary>
        public bool GetIndex(int idx, int clientid)
        {
            var layout = GetLayout(idx);
            return layout[clientid % layout.Length];
        }
    }

    /// <summary>
    /// Six eighteen-entry patterns added in constructor order: 0 is AddAll, 1 AddRowUp, 2
    /// AddRowHalfUp, 3 AddRowEven, 4 AddDiamondCenter, 5 AddDiamond.
    /// </summary>
    public class LargeModule
    {


        List<bool[]> all = new List<bool[]>();
        public LargeModule()
        {
            AddAll();
            AddRowUp();
            AddRowHalfUp();
            AddRowEven();
            AddDiamondCenter();
            AddDiamond();
        }

        bool[] AllFalse() { 
            var a = new bool[18];
            for (int i = 0; i < 18; i++) { a[i] = false; }
            return a;
        }

        void AddAll() {
            this.all.Add(AllFalse());
        }

        void AddRowUp() {
            var a = AllFalse();
            for (int i = 0; i < 5; i++) { a[i] = true; }
            this.all.Add(a);
        }


        void AddRowHalfUp()
        {
            var a = AllFalse();
            for (int i = 0; i < 5; i++) { a[i] = true; }
            // Together with the previous loop this sets entries 0 through 10.
            for (int i = 5; i < 11; i++) { a[i] = true; }
            this.all.Add(a);
        }

        void AddRowEven()
        {
            var a = AllFalse();
            for (int i = 0; i < 5; i++) { a[i] = true; }
            // Sets entries 0 through 4 plus 11 and 12.
            for (int i = 11; i < 13; i++) { a[i] = true; }
            this.all.Add(a);
        }

        void AddDiamondCenter()
        {
            var a = AllFalse();
            a[2] = true;
            a[7] = true;
            a[8] = true;
            a[12] = true;
            this.all.Add(a);
        }

        /// <summary>
        /// Sets the four DiamondCenter entries plus six more, ten true entries in all.
        /// </summary>
        void AddDiamond() {
            var a = AllFalse();
            a[2] = true;
            a[7] = true;
            a[8] = true;
            a[12] = true;
            a[0] = true;
            a[4] = true;
            a[5] = true;
            a[10] = true;
            a[16] = true;
            a[17] = true;
            this.all.Add(a);
        }
        public bool[] GetLayout(int idx)
        {
            // Wraps idx over the six patterns, so 8 % 6 = 2 selects the RowHalfUp pattern.
            return all[idx % all.Count];
        }



        public bool GetIndex(int idx, int clientid)
        {
            var layout = GetLayout(idx);
            // The caller has already subtracted Offset from clientid, so large-module clients
            // count from 0.
            return layout[clientid % layout.Length];
        }
    }
    

    [RootPatchNode(Name = "ChaseElement", Category = "Layout", Unique = false, AlwaysRun = true, SystemName = "flt.root.chaseelement")]
    public class ChaseElementSwitchNode : IRootNodeInstance
    {

        IRootNodeContainer container;


        INodeParameter<bool> enablemaster;

        INodeParameter<int> smallmodule;
        INodeParameter<bool> invertsmall;

        INodeParameter<int> largemodule;
        INodeParameter<bool> invertlarge;

        INodeParameter<int> switch1;
        INodeParameter<int> switch2;

        /// <summary>
        /// Client IDs below this value use the small module. Higher IDs use the large module,
        /// counted from this value.
        /// </summary>
        INodeParameter<int> offset;

        IDataSource<int> chaseid;
        IDataSource<int> otherid;

        /// <summary>
        /// Pattern tables are built once per node instance and only read afterwards.
        /// </summary>
        SmallModule small = new SmallModule();
        LargeModule large = new LargeModule();
        public void Evaluate()
        {
            // Set first, so an early return through the Master check leaves ChaseId at 0.
            this.chaseid.Value = 0;

            // Master is only consulted in standalone mode. In any other mode the node always
            // computes.
            if (this.container.Context.AppMode == AppMode.Standalone)
            {
                if (!this.enablemaster.Value)
                {
                    return;
                }
            }

            int clientid = this.container.Context.ClientID;
            // With Offset 7, clients 0 through 6 get true here and use the small module.
            bool big = clientid < this.offset.Value;

            

            bool lindex;
            int gsid;
            if (big)
            {
                lindex = small.GetIndex(this.smallmodule.Value, clientid);
                if (this.invertsmall.Value)
                {
                    lindex = !lindex;
                }
                // A true entry gives ChaseId Switch 2 and OtherId Switch 1. A false entry swaps
                // them, so the two outputs differ unless both switches hold the same value.
                gsid = lindex ? switch2.Value : switch1.Value;
                this.chaseid.Value = gsid;
                gsid = lindex ? switch1.Value : switch2.Value;
                this.otherid.Value = gsid;
            }
            else
            {
                // With Offset 7, client 10 becomes 3 and reads entry 3 of the chosen large
                // pattern.
                clientid -= this.offset.Value;
                lindex = large.GetIndex(this.largemodule.Value, clientid);
                if (this.invertlarge.Value)
                {
                    lindex = !lindex;
                }
                gsid = lindex ? switch2.Value : switch1.Value;
                this.chaseid.Value = gsid;
                gsid = lindex ? switch1.Value : switch2.Value;
                this.otherid.Value = gsid;

            }


        }

        /// <summary>
        /// Creates every parameter and both output pins. Evaluate reads all of them, so this must
        /// run first.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            enablemaster = container.CreateParameter<bool>("Master", true);

            smallmodule = container.CreateParameter<int>("Small Idx", 0);
            invertsmall = container.CreateParameter<bool>("Invert Small", false);


            largemodule = container.CreateParameter<int>("Large Module", 0);
            invertlarge = container.CreateParameter<bool>("Invert Large", false);

            switch1 = container.CreateParameter<int>("Switch 1", 0);
            switch2 = container.CreateParameter<int>("Switch 2", 0);


            chaseid = container.PinFactory.CreateDataSource<int>(new PropertyMetadata("ChaseId"));
            otherid = container.PinFactory.CreateDataSource<int>(new PropertyMetadata("OtherId"));

            offset = container.CreateParameter<int>("Offset", 0);
        }

        public void Dispose()
        {
            
        }
    }
}
