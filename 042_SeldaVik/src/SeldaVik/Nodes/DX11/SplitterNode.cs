/*
 * Forwards Update, Render and AfterRender to every render object connected to its sink pin and
 * passes itself as the parent. Its source pin carries the node itself, which lets it be plugged
 * into a parent. Children are kept in the order they were connected, and calls reach them in that
 * order. Only Render checks the Enabled parameter, so a disabled splitter still updates and runs
 * AfterRender on its children.
 */
using System;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.DX11
{
  [SceneGraphNode(Name = "Splitter", Category = "RenderObjects",SubCategory="",SystemName="flt.dx11.sg.splitter")]
  public class SplitterNode : ISceneGraphNodeInstance, IRenderObject
  {
    /// <summary>
    /// Filled and emptied only by the pin callbacks; List.Remove removes only the first matching
    /// entry.
    /// </summary>
    List<IRenderObject> children = new List<IRenderObject>();

    protected INodeParameter<bool> enabled;

    SeldaVik.DX11.SceneGraph.RenderObjectSinkPin childrenpin;
    SeldaVik.DX11.SceneGraph.RenderObjectSourcePin parentpin;

    #region INodeInstance<ISceneGraphNodeContainer> Members

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
      enabled = container.CreateParameter<bool>("Enabled", true);

      this.childrenpin = container.PinFactory.CreateRenderObjectSink();
      childrenpin.OnConnect += new DataPinConnectionDelegate(OnConnect);
      childrenpin.OnDisconnect += new DataPinConnectionDelegate(OnDisconnect);

      this.parentpin = container.PinFactory.CreateRenderObjectSource();
      this.parentpin.Value = this;
    }

    void OnConnect(IDataPinInstance other)
    {
      // The connected pin is cast to the render-object source type, so only that pin type can be
      // attached here.
      SeldaVik.DX11.SceneGraph.RenderObjectSourcePin pin = (SeldaVik.DX11.SceneGraph.RenderObjectSourcePin)other;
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

    #endregion

    #region IRenderObject Members

    public void Update(IRenderObject parent,SceneGraphSettings settings)
    {
      foreach (IRenderObject renderer in children)
      {
        renderer.Update(this, settings);
      }
    }

    public void Render(IRenderObject parent,SceneGraphSettings settings)
    {
      // Disabling skips rendering of the whole subtree, but Update and AfterRender below still
      // reach every child.
      if (!this.enabled.Value) { return;}
      foreach (IRenderObject renderer in children)
      {
        renderer.Render(this, settings);
      }
    }

    public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
    {
      foreach (IRenderObject renderer in children)
      {
        renderer.AfterRender(this, settings);
      }
    }

    #endregion
  }
}
