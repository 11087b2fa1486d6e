/*
 * Forwards Update, Render and AfterRender to exactly one connected render object, chosen by the
 * Index parameter. RenderObject recomputes the choice on every call from the current index and
 * child count, so the three calls can reach different children if either value changes between
 * them. The source pin carries the node itself for connection to a parent. Only Render checks
 * Enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Maths;

namespace SeldaVik.Nodes.DX11
{
  [SceneGraphNode(Name = "Switcher", Category = "RenderObjects",SubCategory="",SystemName="flt.dx11.sg.switcher")]
  public class SwitcherNode : ISceneGraphNodeInstance, IRenderObject
  {
    List<IRenderObject> children = new List<IRenderObject>();

    protected INodeParameter<bool> enabled;
    INodeParameter<int> index;

    SeldaVik.DX11.SceneGraph.RenderObjectSinkPin childrenpin;
    SeldaVik.DX11.SceneGraph.RenderObjectSourcePin parentpin;
    

    #region INodeInstance<ISceneGraphNodeContainer> Members

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
      enabled = container.CreateParameter<bool>("Enabled", true);
      // The index is compared against the current number of connected children through
      // MathUtils.Zmod on every call, not once.
      index = container.CreateParameter<int>("Index", 0);

      this.childrenpin = container.PinFactory.CreateRenderObjectSink();
      childrenpin.OnConnect += new DataPinConnectionDelegate(OnConnect);
      childrenpin.OnDisconnect += new DataPinConnectionDelegate(OnDisconnect);

      this.parentpin = container.PinFactory.CreateRenderObjectSource();
      this.parentpin.Value = this;
    }

    void OnConnect(IDataPinInstance other)
    {
      SeldaVik.DX11.SceneGraph.RenderObjectSourcePin pin = (SeldaVik.DX11.SceneGraph.RenderObjectSourcePin)other;
      // Children are appended in connection order, so an index refers to a connection slot and
      // shifts when an earlier child is disconnected.
      children.Add(pin.Value);
    }

    void OnDisconnect(IDataPinInstance other)
    {
      SeldaVik.DX11.SceneGraph.RenderObjectSourcePin pin = (SeldaVik.DX11.SceneGraph.RenderObjectSourcePin)other;
      children.Remove(pin.Value);
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      
    }

    /// <summary>
    /// Returns null when no child is connected, which also keeps a zero count away from
    /// MathUtils.Zmod. Otherwise the index and the child count go through MathUtils.Zmod to pick
    /// the list slot.
    /// </summary>
    private IRenderObject RenderObject()
    {
      if (this.children.Count == 0) return null;
      return this.children[MathUtils.Zmod(this.index.Value, this.children.Count)];
    }

    #endregion

    #region IRenderObject Members

    public void Update(IRenderObject parent, SceneGraphSettings settings)
    {
      IRenderObject renderer = RenderObject();
      if (renderer != null)
      {
        renderer.Update(this, settings);
      }
    }

    public void Render(IRenderObject parent, SceneGraphSettings settings)
    {
      // Disabling stops only the render call; Update and AfterRender still reach the selected
      // child.
      if (!this.enabled.Value) { return; }
      
      IRenderObject renderer = RenderObject();
      if (renderer != null)
      {
        renderer.Render(this, settings);
      }
    }

    public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
    {
      IRenderObject renderer = RenderObject();
      if (renderer != null)
      {
        renderer.AfterRender(this, settings);
      }
    }

    #endregion
  }
}
