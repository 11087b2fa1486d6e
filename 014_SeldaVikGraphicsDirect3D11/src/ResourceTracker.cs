/*
 * Keeps thread-locked lists of live Direct3D 11 resources, resource views and shaders, and tells
 * every attached listener when an entry is added or removed. The shader wrappers register a shader
 * when they are constructed and unregister it on dispose. The read-only properties expose the live
 * lists themselves, not snapshots.
 */
using System.Collections.Generic;
using SharpDX.Direct3D11;


namespace SeldaVik.Graphics.Direct3D11 {
  public sealed class ResourceTracker {

    private List<Resource> resources = new List<Resource>();
    private List<ResourceView> resourceViews = new List<ResourceView>();
    private List<DeviceChild> shaders = new List<DeviceChild>();

    private List<IResourceTrackerListener> listeners = new List<IResourceTrackerListener>();

    /// <summary>
    /// Guards the three lists and the listener callbacks made from the register and unregister
    /// methods.
    /// </summary>
    private object syncRoot = new object();

    public void AttachListener(IResourceTrackerListener listener) {
      listeners.Add(listener);

    }

    public void DetachListener(IResourceTrackerListener listener) {
      listeners.Remove(listener);
    }


    public IReadOnlyList<Resource> Resources => resources;
    public IReadOnlyList<ResourceView> ResourceViews => resourceViews;
    public IReadOnlyList<DeviceChild> Shaders => shaders;

    public void RegisterView(ResourceView view, string name = "") {
      lock (syncRoot) {
        resourceViews.Add(view);

        // Listeners are called after the add and inside the lock, so a listener already sees the
        // new entry in the list.
        foreach (var listener in listeners) {
          listener.ResourceViewAdded(view);
        }
      }
    }

    public void UnRegisterView(ResourceView view) {
      lock (syncRoot) {
        // A null view is ignored, and no listener hears about it.
        if (view == null) {
          return;
        }

        // Listeners are told before removal, so the view is still in the list while they handle
        // the event.
        foreach (var listener in listeners) {
          listener.ResourceViewRemoved(view);
        }
        resourceViews.Remove(view);
      }
    }

    /// <summary>
    /// Unlike the other register methods, shaders are announced to listeners before they are added
    /// to the list.
    /// </summary>
    public void RegisterShader(DeviceChild shader) {
      lock (syncRoot) {
        foreach (var listener in listeners) {
          listener.ShaderAdded(shader);
        }
        shaders.Add(shader);
      }
    }

    public void UnRegisterShader(DeviceChild shader) {
      lock (syncRoot) {
        if (shader == null) {
          return;
        }

        foreach (var listener in listeners) {
          listener.ShaderRemoved(shader);
        }
        shaders.Remove(shader);
      }
    }



    public void Register(Resource resource, string name = "") {
      lock (syncRoot) {
        resources.Add(resource);

        foreach (var listener in listeners) {
          listener.ResourceAdded(resource);
        }
      }
    }

    /// <summary>
    /// A null resource returns early. Otherwise listeners run before the resource leaves the list,
    /// mirroring UnRegisterView.
    /// </summary>
    public void UnRegister(Resource resource) {
      lock (syncRoot) {
        if (resource == null) {
          return;
        }

        foreach (var listener in listeners) {
          listener.ResourceRemoved(resource);
        }
        resources.Remove(resource);
      }
    }


  }




}
