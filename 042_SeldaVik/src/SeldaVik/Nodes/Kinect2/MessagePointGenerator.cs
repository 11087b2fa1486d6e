/*
 * Acts as a 2D point generator whose points come from a Vector2 data channel, followed by the
 * points of another point generator when one is bound to the same container. Each change of a
 * watched channel raises RebuildRequested, which the mesh nodes use to queue a rebuild. A change
 * of the Key parameter, or a newly registered channel, looks the channel up again by that key.
 */
using System;
using SharpDX;
using System.Collections.Generic;
using DataChannels = SeldaVik.Common.DataChannels;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using System.Linq;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.API.Graph;
using FeralTic.DX11;

namespace SeldaVik.Nodes.Kinect2
{
  [SceneGraphNode(Name = "MessagePoints", Category = "Generator", SubCategory = "", SystemName = "flt.dx11.sg.generator.messagepoints")]
  public class MessagePointGenerator : ISceneGraphNodeInstance, IPointGenerator2
  {
    INodeParameter<string> key;
    DataChannels.DataChannelManager mgr;
    ISceneGraphNodeContainer container;
    public event EventHandler RebuildRequested;

    public MessagePointGenerator(DataChannels.DataChannelManager mgr)
    {
      this.mgr = mgr;
      this.mgr.ChannelRegistered += new EventHandler(mgr_ChannelRegistered);

    }

    void mgr_ChannelRegistered(object sender, EventArgs e)
    {
      // A null result replaces the current channel too, so Generate then returns an empty list
      // until a later lookup finds a channel.
      DataChannels.DataChannel<Vector2> next = mgr.FindChannel<Vector2>(key.Value);
      if (next != current)
      {
        if (next != null) next.DataChanged += new EventHandler(manager_NewBodyFrame);
        current = next;
      }
    }

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
      this.container = container;
      this.container.BindInterface<IPointGenerator2>(this);
      this.subpoint = new GenericHandler<IPointGenerator2>(container);
      this.key = container.CreateParameter<string>("Key", "key");
      this.key.ValueChanged += new EventHandler(mgr_ChannelRegistered);
      // Until the key changes or a channel is registered, the contour channel is the one whose
      // data is returned.
      DataChannels.DataChannelManager.contour.DataChanged += new EventHandler(manager_NewBodyFrame);
      current = DataChannels.DataChannelManager.contour;
    }

    bool invalidate = false;
    DataChannels.DataChannel<Vector2> current;
    GenericHandler<IPointGenerator2> subpoint;

    void manager_NewBodyFrame(object sender, EventArgs e)
    {
      invalidate = true;
      RequestRebuild();

    }

    private void RequestRebuild()
    {
      if (this.RebuildRequested != null)
      {
        this.RebuildRequested(this, new EventArgs());
      }
    }

    public void Dispose()
    {

    }

   

    public List<Vector2> Generate()
    {
      // For example, three channel points and two from the sub-generator give a list of five, with
      // the channel points first.
      if (current == null) return new List<Vector2>();
      else if (subpoint.HasInterface)
      {
        List<Vector2> r = current.Data.ToList();
        r.AddRange(subpoint.Interface.Generate());
        return r;
      }
      else
      {
        return current.Data.ToList();
      }
    }

  }
}
