/*
 * Base for graph nodes that load a content item by Guid, convert it into a different output type
 * and publish it on an "Output" data source. AssignContainer must run first, because it creates
 * the pins that File_ValueChanged, Evaluate and Dispose read. A Guid change reloads at once. With
 * Auto Reload on, Evaluate loads again on each call and converts only when the loader returns a
 * different instance. Failures become an error notification, and the error field holds one at a
 * time.
 */
using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public abstract class AssetItemConvertLoader<TResource, TOutput> : IRootNodeInstance where TResource : class where TOutput : class
    {
        //PINS
        public const string AssetId = "Asset Id";

        private readonly ISystemNotification systemNotification;
        protected readonly ContentLoader contentLoader;

        private INodeParameter<Guid> asset;
        private INodeParameter<bool> autoReload;
        private IDataSource<TOutput> output;

        /// <summary>
        /// Loaded item kept apart from the converted output, because it is the value handed back to
        /// contentLoader.Release.
        /// </summary>
        private TResource resource;
        private INotification error;

        /// <summary>
        /// Subclasses turn the loaded item into the output value here; it runs inside the same try
        /// blocks as Load, so its exceptions are reported like load failures.
        /// </summary>
        protected abstract TOutput ConvertOutput(TResource resource);
        protected abstract Guid ContentTypeId { get; }

        public AssetItemConvertLoader(ContentLoader contentLoader, ISystemNotification systemNotification)
        {
            this.systemNotification = systemNotification;
            this.contentLoader = contentLoader;
        }

        protected virtual void OnContainerAttached(IRootNodeContainer container) { }
        protected virtual void OnEvaluate() { }

        public void AssignContainer(IRootNodeContainer container)
        {
            output = container.CreateDataSource<TOutput>(new PropertyMetadata("Output", 0));
            asset = container.CreateParameter<Guid>(AssetId, Guid.Empty);
            asset.ValueChanged += File_ValueChanged;
            asset.Metadata.SetOptionalAttribute(new ContentItemAttribute(ContentTypeId));
            autoReload = container.CreateParameter<bool>("Auto Reload", true);

            // Called last, so subclasses can add their own pins after the shared ones exist.
            OnContainerAttached(container);
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            if (error != null)
            {
                this.systemNotification.RemoveNotification(this, error);
                error = null;
            }

            // The current reference is given back before the new Guid is loaded, and the output is
            // cleared either way.
            if (output.Value != null)
            {
                contentLoader.Release(resource);
                resource = null;
            }
            output.Value = null;

            try
            {
                resource = contentLoader.Load<TResource>(asset.Value);
                output.Value = ConvertOutput(resource);
            }
            catch (Exception ex)
            {
                error = new Notification(NotificationSeverity.Error, ex.Message);
                this.systemNotification.AddNotification(this, error);
            }
        }

        public void Evaluate()
        {
            if (autoReload.Value)
            {
                TResource prevItem = resource;

                try
                {
                    if (error != null)
                    {
                        systemNotification.RemoveNotification(this, error);
                        error = null;
                    }

                    resource = contentLoader.Load<TResource>(asset.Value);

                    // Runs only when Load succeeded, so the reference from the previous frame is
                    // given back once.
                    if (prevItem != null)
                    {
                        contentLoader.Release(prevItem);
                    }

                    // Converts when the loader returns a different instance or there is no output
                    // yet. A same-instance reload keeps the existing output.
                    if (prevItem != resource || output.Value == null)
                    {
                        output.Value = null;
                        output.Value = ConvertOutput(resource);
                    }
                }
                catch (Exception ex)
                {
                    error = new Notification(NotificationSeverity.Error, ex.Message);
                    systemNotification.AddNotification(this, error);
                }

            }

            OnEvaluate();
        }

        public void Dispose()
        {
            if (output.Value != null)
                contentLoader.Release(resource);
        }
    }
}
