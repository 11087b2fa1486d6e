/*
 * Base for graph nodes that publish a loaded content item directly as their output, with no
 * conversion. AssignContainer creates the Guid, Auto Reload and Output pins and must come before
 * the other calls. A Guid change releases the current output and loads the new item at once. With
 * Auto Reload on, Evaluate loads again on each call and releases the value held before that call,
 * whether or not the new load succeeded. Errors are reported through one tracked notification.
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
    public abstract class AssetItemLoader<TResource> : IRootNodeInstance where TResource : class
    {
        //PINS
        public const string AssetId = "Asset Id";

        private readonly ISystemNotification systemNotification;
        private readonly ContentLoader contentLoader;

        private INodeParameter<Guid> asset;
        private INodeParameter<bool> autoReload;
        /// <summary>
        /// The output value is also the reference this node owns: every Release call here is passed
        /// what this held.
        /// </summary>
        private IDataSource<TResource> output;

        private INotification error;

        protected abstract Guid ContentTypeId { get; }

        public AssetItemLoader(ContentLoader contentLoader, ISystemNotification systemNotification)
        {
            this.systemNotification = systemNotification;
            this.contentLoader = contentLoader;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            output = container.CreateDataSource<TResource>(new PropertyMetadata("Output", 0));
            asset = container.CreateParameter<Guid>(AssetId, Guid.Empty);
            asset.ValueChanged += File_ValueChanged;

            asset.Metadata.SetOptionalAttribute(new ContentItemAttribute(ContentTypeId));
            autoReload = container.CreateParameter<bool>("Auto Reload", true);
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            if (error != null)
            {
                systemNotification.RemoveNotification(this, error);
                error = null;
            }

            if (output.Value != null)
            {
                contentLoader.Release(output.Value);
            }
            output.Value = null;

            try
            {
                // Loaded into a local first, so a Load that throws leaves the output null, as set
                // just above.
                TResource res = contentLoader.Load<TResource>(asset.Value);
                output.Value = res;
            }
            catch (Exception ex)
            {
                error = new Notification(NotificationSeverity.Error, ex.Message);
                systemNotification.AddNotification(this, error);
            }
        }
        public void Evaluate()
        {
            if (autoReload.Value)
            {
                // Captured before the load and released below, after the output already points at
                // the new value or null, so one reference is returned per call that had an output.
                TResource prevItem = output.Value;

                try
                {
                    if (error != null)
                    {
                        systemNotification.RemoveNotification(this, error);
                        error = null;
                    }

                    TResource newValue = contentLoader.Load<TResource>(asset.Value);
                    // On failure the output is cleared, since the previous value is
                    // still released below.
                    output.Value = newValue;
                }
                catch (Exception ex)
                {
                    output.Value = null;
                    error = new Notification(NotificationSeverity.Error, ex.Message);
                    systemNotification.AddNotification(this, error);
                }

                if (prevItem != null)
                {
                    contentLoader.Release(prevItem);
                }
            }
        }

        public void Dispose()
        {
            if (output.Value != null)
                contentLoader.Release(output.Value);
        }
    }
}
