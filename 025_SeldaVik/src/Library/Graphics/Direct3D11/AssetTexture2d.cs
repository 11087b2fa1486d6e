/*
 * Graph node that loads a 2D texture content item by Guid and outputs its Texture2dReadView, with
 * AssetItemLoader handling reloads, releasing and errors.
 */
using System;

using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [RootPatchNode(SystemName = "flt.library.assets.texture2d", Name = "Texture2d", Category = "Direct3D11", SubCategory = "Assets", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Texture Asset", "891EC558-084F-4CAA-A4E9-8D0716EF5D67")]
    public class AssetTexture2d : AssetItemLoader<Texture2dReadView>
    {
        public AssetTexture2d(ContentLoader contentLoader, ISystemNotification systemNotification) : base(contentLoader, systemNotification) { }
        protected override Guid ContentTypeId => Texture2dContentType.ContentTypeId_Guid;
    }
}
