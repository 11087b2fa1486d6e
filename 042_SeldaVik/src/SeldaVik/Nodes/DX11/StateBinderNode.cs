/*
 * Forwards Update, Render and AfterRender to the render objects connected to its sink pin, like a
 * splitter that also applies a render state. When a state object is connected, Render pushes its
 * state onto the render context's state stack before the children render and pops it afterwards,
 * so the state covers only this subtree. Only Render checks the Enabled parameter; Update and
 * AfterRender always reach every child.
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
using SeldaVik.Core.DX11;
using SeldaVik.Core;

namespace SeldaVik.Nodes.DX11
{
  [SceneGraphNode(Name = "StateBinder", Category = "RenderObjects",SubCategory="",SystemName="flt.dx11.sg.statebinder")]
  public class StateBinderNode : ISceneGraphNodeInstance, IRenderObject
  {
    List<IRenderObject> children = new List<IRenderObject>();

    protected INodeParameter<bool> enabled;

    SeldaVik.DX11.SceneGraph.RenderObjectSinkPin childrenpin;
    SeldaVik.DX11.SceneGraph.RenderObjectSourcePin parentpin;

    /// <summary>
    /// Holds the optional state input; HasInterface reports whether a state object is connected.
    /// </summary>
    GenericHandler<IStateObject> state;

    #region INodeInstance<ISceneGraphNodeContainer> Members

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
      enabled = container.CreateParameter<bool>("Enabled", true);

      this.childrenpin = container.PinFactory.CreateRenderObjectSink();
      childrenpin.OnConnect += new DataPinConnectionDelegate(OnConnect);
      childrenpin.OnDisconnect += new DataPinConnectionDelegate(OnDisconnect);

      this.parentpin = container.PinFactory.CreateRenderObjectSource();
      this.parentpin.Value = this;

      this.state = new GenericHandler<IStateObject>(container);
    }

    void OnConnect(IDataPinInstance other)
    {
      // The connected pin is cast to the render-object source type, and its value is appended, so
      // children render in connection order.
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
      // A disabled binder neither pushes a state nor renders any child.
      if (!this.enabled.Value) { return; }
      // The push and the pop below use the same HasInterface check, so each render pushes and pops
      // once or does neither, as long as the connection does not change in between.
      if (this.state.HasInterface)
      {
        settings.RenderContext.RenderStateStack.Push(this.state.Interface.State);
      }

      foreach (IRenderObject renderer in children)
      {
        renderer.Render(this, settings);
      }

      if (this.state.HasInterface)
      {
        // Restores the stack to the state it had before this subtree rendered.
        settings.RenderContext.RenderStateStack.Pop();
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
