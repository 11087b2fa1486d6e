/*
 * Picks a 0 or 1 entry for this client's layer from one of six three-layer patterns, selected by
 * the Chase parameter. It then outputs Switch 1 as ChaseId for a 0 entry and Switch 2 for a 1
 * entry. Layers are client IDs below 8, 8 through 25, and 26 and above. With Master cleared in
 * standalone mode, ChaseId stays 0 instead of taking either switch value.
 */
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Patches.DX11.RootPatch.Layout
{
    [RootPatchNode(Name = "ChaseSwitch", Category = "Layout", Unique = false, AlwaysRun = true, SystemName = "flt.root.chaseswitch")]
    public class ChaseSwitchNode:IRootNodeInstance
    {
        IRootNodeContainer container;


        INodeParameter<bool> enablemaster;
        INodeParameter<int> chaseindex;
        INodeParameter<int> switch1;
        INodeParameter<int> switch2;
    
        IDataSource<int> chaseid;
        int[] c1 = new int[3] { 0, 0, 0 };
        int[] c2 = new int[3] { 1, 1, 1 };
        int[] c3 = new int[3] { 0, 1, 0 };
        int[] c4 = new int[3] { 1, 0, 1 };
        int[] c5 = new int[3] { 0, 1, 1 };
        int[] c6 = new int[3] { 0, 0, 1 };

        /// <summary>
        /// Start IDs of layers 1 and 2. Entry 0 is not read.
        /// </summary>
        int[] layersstart = new int[3] { 0, 8,26 };

        List<int[]> chases = new List<int[]>();

        public void Evaluate()
        {
            this.chaseid.Value = 0;


            if (this.container.Context.AppMode == AppMode.Standalone)
            {
                if (!this.enablemaster.Value)
                {
                    return;
                }
            }


            int layer = 0;
            int clientid = this.container.Context.ClientID;
            if (clientid >= this.layersstart[1])
            {
                layer = 1;
            }
            // Tested after the layer 1 check, so client 26 and above overwrite layer 1 with layer
            // 2.
            if (clientid >= this.layersstart[2])
            {
                layer = 2;
            }



            // Chase 4 selects c5 {0,1,1}. Client 3 is on layer 0, reads entry 0, and so gets
            // Switch 1.
            var layersetup = chases[chaseindex.Value % this.chases.Count];
            int effectiveid = layersetup[layer];
   
            // Any positive entry selects Switch 2. The tables only hold 0 and 1.
            int gsid = effectiveid > 0 ? switch2.Value : switch1.Value;
            this.chaseid.Value = gsid;
            
        }

        public void AssignContainer(IRootNodeContainer container)
        {
              // The order of these calls maps each Chase index to a pattern, c1 at 0 through c6 at
              // 5. Evaluate needs the list filled before it runs.
              this.chases.Add(c1);
            this.chases.Add(c2);
            this.chases.Add(c3);
            this.chases.Add(c4);
            this.chases.Add(c5);
            this.chases.Add(c6);


            this.container = container;


            enablemaster = container.CreateParameter<bool>("Master", true);

            chaseindex = container.CreateParameter<int>("Chase", 0);
            switch1 = container.CreateParameter<int>("Switch 1", 0);
            switch2 = container.CreateParameter<int>("Switch 2", 0);


            chaseid = container.PinFactory.CreateDataSource<int>(new PropertyMetadata("ChaseId"));
        }

        public void Dispose()
        {
            
        }
    }
}
