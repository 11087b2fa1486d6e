/*
 * Graph node that loads a Text content item by Guid and outputs it as a string, using
 * AssetItemLoader for loading, auto-reload and error handling.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [RootPatchNode(SystemName = "flt.library.assets.text", Name = "Text", Category = "Direct3D11", SubCategory = "Assets", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Text", "E3F9B657-4736-4749-BF1F-9C9B74BB3469")]
    public class AssetText : AssetItemLoader<string>
    {
        public AssetText(ContentLoader contentLoader, ISystemNotification systemNotification) : base(contentLoader, systemNotification) { }
        /// <summary>
        /// Restricts the Asset Id parameter to the default Text content type.
        /// </summary>
        protected override Guid ContentTypeId => DefaultContentTypes.Text;
    }
}
