/*
 * Graph node that loads a 3D texture content item by Guid and outputs its Texture3dReadView, with
 * AssetItemLoader handling reloads, releasing and errors.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;

using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [RootPatchNode(SystemName = "flt.library.assets.texture3d", Name = "Texture3d", Category = "Direct3D11", SubCategory = "Assets", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Texture Asset", "2052C5A0-AE8E-4AB2-85FA-F7C942C28BE6")]
    public class AssetTexture3d : AssetItemLoader<Texture3dReadView>
    {
        public AssetTexture3d(ContentLoader contentLoader, ISystemNotification systemNotification) : base(contentLoader, systemNotification) { }
        protected override Guid ContentTypeId => Texture3dContentType.ContentTypeId_Guid;
    }
}
