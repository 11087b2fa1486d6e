/*
 * Implements INode for a node that has no instance and no pins, holding only an id, a title, a
 * position and its parent patch. Name and Title both return the title, NodeInstance is always
 * null, and Pins returns a new empty array on each read. The metadata is an UnknownNodeMetadata
 * built from the system name and the parent patch's type. AbstractPatch keeps these nodes apart
 * from its live nodes and looks them up by Id.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Model;
using SharpDX;

namespace SeldaVik.Core.Model.Graph
{
    public class InvalidNode : INode
    {
        #region fields and pins

        private readonly Guid uid;
        private readonly IPatch parentPatch;
        private readonly string title;
        private readonly Vector2 position;

        private readonly UnknownNodeMetadata metadata;

        #endregion fields and pins

        public InvalidNode(Guid uid, string title, IPatch parentPatch, Vector2 position, string systemName)
        {
            // The patch is required because the metadata below reads its type.
            if (parentPatch == null) throw new ArgumentNullException("parentPatch");
            this.uid = uid;
            this.parentPatch = parentPatch;
            this.title = title;
            this.position = position;
            // Metadata is built from the system name and the patch type and is returned by
            // Metadata below.
            this.metadata = new UnknownNodeMetadata(systemName, parentPatch.GetType());
        }
        #region INode Implementation
        public IPatch ParentPatch { get => parentPatch; }

        public INodeMetadata Metadata { get => metadata; }

        public IContent InnerContent { get; set; }

        public INodeInstance NodeInstance { get => null; }

        public Guid Id { get => uid; }

        public string Name { get => title; }

        public string Title { get => title; }

        public float PositionX { get => position.X; }

        public float PositionY { get => position.Y; }

        /// <summary>
        /// Returns a new empty array on each call, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<IPin> Pins { get => new IPin[0]; }

        #endregion

        #region Event invocation methods

        /// <summary>
        /// Setting InnerContent raises nothing; the Renamed and ContentChanged events fire only
        /// when other code in the assembly calls these two methods.
        /// </summary>
        internal void RaisedRename()
        {
            if (Renamed != null) Renamed(this, new EventArgs());
        }

        internal void RaisedContentChanged()
        {
            if (ContentChanged != null) ContentChanged(this, new EventArgs());
        }

        #endregion Event invocation methods

        #region events
        public event EventHandler Renamed;
        public event EventHandler ContentChanged;
        #endregion events
    }
}
