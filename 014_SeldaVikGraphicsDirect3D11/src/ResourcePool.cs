using System;

namespace SeldaVik.Graphics.Direct3D11 {
	using System.Collections.Generic;

	/// <summary>
	/// A Pool for storing resources of the same type and parameterization type,
	/// by enclosing them with a pool entry and keeping them in a local collection.
	/// </summary>
	public sealed class ResourcePool<TResource, TDesc> : IDisposable where TResource
		: class, IDisposable where TDesc : IEquatable<TDesc> {

		/// <summary>
		/// Called under the pool lock, so creation of a new resource blocks other Lock, Unlock and
		/// Clean calls.
		/// </summary>
		private Func<TDesc, TResource> resourceConstructor;
		private object syncRoot = new object();

		private List<ResourcePoolEntry<TResource, TDesc>> resourceList = new List<ResourcePoolEntry<TResource, TDesc>>();

		/// <summary>
		/// Constructs a collection of resources from a constructor function.
		/// </summary>
		/// <param name="resourceConstructor">Resource creation function</param>
		public ResourcePool(Func<TDesc, TResource> resourceConstructor) {
			this.resourceConstructor = resourceConstructor;
		}

		/// <summary>
		/// Checks whether there are a set of resources in the local collection
		/// that suits the description. If so, it locks the resource and returns the enclosing entry.
		/// If not, it allocates a new entry, with a new resource and returns it.
		/// </summary>
		/// <param name="description">Resource Description</param>
		public ResourcePoolEntry<TResource, TDesc> Lock(TDesc description) {
			
			lock(syncRoot) {

				// Takes the first unlocked entry whose description matches; locked entries are
				// never shared.
				for(int i = 0; i < resourceList.Count; i++) {

					if(!resourceList[i].IsLocked) {
						if(resourceList[i].Description.Equals(description)) {
							resourceList[i].Lock();
							return resourceList[i];
						}
					}
				}

				// A new entry starts locked and stays in the pool afterwards, so the list only
				// shrinks through Clean or Dispose.
				ResourcePoolEntry<TResource, TDesc> entry = new ResourcePoolEntry<TResource, TDesc>(description, resourceConstructor.Invoke(description), true);
				resourceList.Add(entry);
				return entry;
			}
		}

		/// <summary>
		/// Matches by reference and unlocks every entry holding that resource; an unknown resource
		/// is ignored.
		/// </summary>
		public void Unlock(TResource resource) {
			lock (syncRoot) {
				for(int i = 0; i < resourceList.Count; i++) {
					if(resourceList[i].Resource == resource) {
						resourceList[i].Unlock();
					}
				}
			}
		}

		/// <summary>
		/// Disposes the resources that are not locked and removes them from the resource pool.
		/// </summary>
		public void Clean() {

			// Builds a new list instead of removing in place, so indices stay valid while
			// disposing inside the loop.
			var newList = new List<ResourcePoolEntry<TResource, TDesc>>();

			lock (syncRoot) {
				for (int i = 0; i < resourceList.Count; i++) {
					if (!resourceList[i].IsLocked) {
						resourceList[i].Resource.Dispose();
					} else {
						newList.Add(resourceList[i]);
					}
				}
				this.resourceList = newList;
			}
		}

		/// <summary>
		/// Disposes all the resource in the resource collection and cleans up the collection.
		/// </summary>
		public void Dispose() {
			// Disposes locked entries too, with no lock taken, so no other thread may use the pool
			// during Dispose.
			for(int i = 0; i < resourceList.Count; i++) {
				resourceList[i].Resource.Dispose();
			}
			resourceList.Clear();
		}
	}

	/// <summary>
	/// An entry that is used by a resource collection pool.
	/// </summary>
	/// <typeparam name="TResource">Resource Type</typeparam>
	/// <typeparam name="TDesc">Resource Parameterization Type</typeparam>
	public sealed class ResourcePoolEntry<TResource, TDesc> {

		private bool isLocked;
		private TResource resource;
		private TDesc description;

		public ResourcePoolEntry(TDesc description, TResource resource, bool isLocked) {
			this.description = description;
			this.resource = resource;
			this.isLocked = isLocked;
		}

		public void Lock() { this.isLocked = true; }

		public void Unlock() { this.isLocked = false; }

		public TDesc Description { get { return description; } }

		public bool IsLocked { get { return isLocked; } }

		public TResource Resource { get { return resource; } }

		/// <summary>
		/// Provides access to the resource instance when an entry is encountered
		/// </summary>
		/// <param name="entry">The enclosing instance that holds a resource</param>
		public static implicit operator TResource(ResourcePoolEntry<TResource, TDesc> entry) {
			return entry.resource;
		}
	}
}
