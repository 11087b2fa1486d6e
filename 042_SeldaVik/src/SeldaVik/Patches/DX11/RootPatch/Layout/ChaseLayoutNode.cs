/*
 * Outputs a 0 or 1 ChaseId for this client from one of six fixed three-layer patterns, selected by
 * the Chase parameter. The client ID picks the layer: IDs below 8 are layer 0, 8 through 25 are
 * layer 1, and 26 and above are layer 2. In standalone mode a cleared Master parameter leaves
 * ChaseId at 0. AssignContainer fills the pattern list, so it must run before Evaluate.
 */
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Patches.DX11.RootPatch.Layout
{
    [RootPatchNode(Name = "LayoutChase", Category = "Layout", Unique = false, AlwaysRun = true, SystemName = "flt.root.chaselayout")]
    public class ChaseLayoutNode :IRootNodeInstance
    {
        IRootNodeContainer container;


        INodeParameter<bool> enablemaster;
        INodeParameter<int> chaseindex;

        IDataSource<int> chaseid;
        int[] c1 = new int[3] { 0, 0, 0 };
        int[] c2 = new int[3] { 1, 1, 1 };
        int[] c3 = new int[3] { 0, 1, 0 };
        int[] c4 = new int[3] { 1, 0, 1 };
        int[] c5 = new int[3] { 0, 1, 1 };
        int[] c6 = new int[3] { 0, 0, 1 };

        /// <summary>
        /// Start IDs of layers 1 and 2. Entry 0 is never read.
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
            // Checked after the layer 1 test so that higher IDs overwrite it. Client 30 ends at
            // layer 2.
            if (clientid >= this.layersstart[2])
            {
                layer = 2;
            }



            // Chase 8 wraps to 8 % 6 = 2, the pattern c3 {0,1,0}, so a layer-1 client outputs 1.
            var layersetup = chases[chaseindex.Value % this.chases.Count];
            int effectiveid = layersetup[layer];

            this.chaseid.Value = effectiveid;

            
        }

        public void AssignContainer(IRootNodeContainer container)
        {
             // This order fixes which Chase index selects which pattern: c1 at 0 through c6 at 5.
             this.chases.Add(c1);
            this.chases.Add(c2);
            this.chases.Add(c3);
            this.chases.Add(c4);
            this.chases.Add(c5);
            this.chases.Add(c6);


            this.container = container;


            enablemaster = container.CreateParameter<bool>("Master", true);

            chaseindex = container.CreateParameter<int>("Chase", 0);


            chaseid = container.PinFactory.CreateDataSource<int>(new PropertyMetadata("ChaseId"));
        }

        public void Dispose()
        {
            
        }
    }
}
