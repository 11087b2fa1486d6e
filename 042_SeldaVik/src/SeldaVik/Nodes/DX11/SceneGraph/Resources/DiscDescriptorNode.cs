/*
 * Describes one disc as a connectable resource. Its values live in a DiscData2 registered as node
 * properties, plus an enabled flag that starts false. The DiscData property returns the node's own
 * DiscData, refreshed field by field from those settings on each read.
 */
using System.Linq.Expressions;
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode(Name = "DiscDescriptor", SystemName = "flt.dx11.sg.res.discdescriptor", Category = "Resources")]

    public class DiscDescriptorNode : ISceneGraphNodeInstance, IDiscDescriptor
    {
        ISceneGraphNodeContainer container;
        DiscData discData = new DiscData();
        DiscData2 discData2 = new DiscData2();
        /// <summary>
        /// Starts false, so the disc renderer skips a new descriptor until it is enabled.
        /// </summary>
        bool enabled = false;


        /// <summary>
        /// The copy from discData2 runs on every read, so edits made since the last read take
        /// effect immediately.
        /// </summary>
        public DiscData DiscData
        {
            get {
                this.discData.ColorID = discData2.ColorID;
                this.discData.Position = discData2.Position;
                this.discData.Scale = discData2.Scale;
                this.discData.ColorID = discData2.ColorID;
                this.discData.phase = discData2.phase;
                this.discData.cycles = discData2.cycles;
                this.discData.innerradius = discData2.innerradius;
                this.discData.flat = discData2.flat;
                this.discData.resolution = discData2.resolution;
                return discData;
            }
        }

        public bool Enabled
        {
            get { return this.enabled; }
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IDiscDescriptor>(this);
            this.container.RegisterProperty(this, () => enabled);
            
            this.container.RegisterProperties(this.discData2);
        }

        public void Dispose()
        {
        }
    }
}
