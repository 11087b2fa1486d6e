/*
 * Graph nodes that load a binary content item and upload its bytes into an immutable Direct3D 11
 * structured buffer whose element type is the generic struct. StructuredBufferNode supplies only
 * the conversion. Loading, auto-reload, releasing the byte array and error reporting come from
 * AssetItemConvertLoader. Five concrete classes fix the element type to Matrix, float, Vector2,
 * Vector3 or Vector4, so each can be registered as its own node.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Logging;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class StructuredBufferNode<TType> : AssetItemConvertLoader<byte[], StructuredBufferReadView>
        where TType : struct
    {
        /// <summary>
        /// Device whose resource factory creates a new buffer on each conversion.
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        public StructuredBufferNode(Direct3D11GraphicsDevice graphicsDevice, ContentLoader contentLoader, ISystemNotification systemNotification) : base(contentLoader, systemNotification)
        {
            this.graphicsDevice = graphicsDevice;
        }

        protected override Guid ContentTypeId { get { return DefaultContentTypes.Binary; } }

        protected unsafe override StructuredBufferReadView ConvertOutput(byte[] resource)
        {
            // Element stride in bytes is the struct's unmanaged size: 64 for Matrix, 12 for
            // Vector3, 4 for float.
            int structSize = SharpDX.Utilities.SizeOf<TType>();
            // Integer division drops any trailing partial element. A 200-byte file read as Matrix
            // gives count 3, and the last 8 bytes are not uploaded.
            int count = resource.Length / structSize;
            // Pins the array so the pointer stays valid while the buffer is created. An empty
            // array throws at resource[0], and the base class reports that as an error
            // notification.
            fixed (byte* p = &resource[0])
            {
                // The read view is acquired before the using block disposes the local buffer
                // object, and the view is what the node publishes.
                using (var sb = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(structSize, count, (IntPtr)p))
                {
                    return sb.AcquireReadView();
                }
            }
        }
    }

    /// <summary>
    /// All five variants share the same drop handler id and display name and differ in SystemName
    /// and SubCategory.
    /// </summary>
    [RootPatchNode(SystemName = "flt.library.assets.structuredbuffermatrix", Name = "StructuredBuffer", Category = "Direct3D11", SubCategory = "Assets.Matrix", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric(new string[] { })]
    public class StructuredBufferNodeMatrix : StructuredBufferNode<SharpDX.Matrix>
    {
        public StructuredBufferNodeMatrix(Direct3D11GraphicsDevice graphicsDevice, ContentLoader contentLoader, ISystemNotification systemNotification) : base(graphicsDevice, contentLoader, systemNotification) { }
    }

    [RootPatchNode(SystemName = "flt.library.assets.structuredbufferfloat", Name = "StructuredBuffer", Category = "Direct3D11", SubCategory = "Assets.Float", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric(new string[] { })]
    public class StructuredBufferNodeFloat : StructuredBufferNode<float>
    {
        public StructuredBufferNodeFloat(Direct3D11GraphicsDevice graphicsDevice, ContentLoader contentLoader, ISystemNotification systemNotification) : base(graphicsDevice, contentLoader, systemNotification) { }
    }

    [RootPatchNode(SystemName = "flt.library.assets.structuredbuffervector2", Name = "StructuredBuffer", Category = "Direct3D11", SubCategory = "Assets.Vector2", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric(new string[] { })]
    public class StructuredBufferNodeVector2 : StructuredBufferNode<SharpDX.Vector2>
    {
        public StructuredBufferNodeVector2(Direct3D11GraphicsDevice graphicsDevice, ContentLoader contentLoader, ISystemNotification systemNotification) : base(graphicsDevice, contentLoader, systemNotification) { }
    }

    [RootPatchNode(SystemName = "flt.library.assets.structuredbuffervector3", Name = "StructuredBuffer", Category = "Direct3D11", SubCategory = "Assets.Vector3", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric(new string[] { })]
    public class StructuredBufferNodeVector3 : StructuredBufferNode<SharpDX.Vector3>
    {
        public StructuredBufferNodeVector3(Direct3D11GraphicsDevice graphicsDevice, ContentLoader contentLoader, ISystemNotification systemNotification) : base(graphicsDevice, contentLoader, systemNotification) { }
    }

    [RootPatchNode(SystemName = "flt.library.assets.structuredbuffervector4", Name = "StructuredBuffer", Category = "Direct3D11", SubCategory = "Assets.Vector4", Author = "daldetro", Help = "")]
    [ContentDropHandler("Asset Id", "Structured Buffer Asset", "D00F4E6E-F7E9-43D7-A5F8-F47219C0B11C")]
    [OpenGeneric(new string[] { })]
    public class StructuredBufferNodeVector4 : StructuredBufferNode<SharpDX.Vector4>
    {
        public StructuredBufferNodeVector4(Direct3D11GraphicsDevice graphicsDevice, ContentLoader contentLoader, ISystemNotification systemNotification) : base(graphicsDevice, contentLoader, systemNotification) { }
    }
}
