/*
 * Builds a text report of the GPU objects registered with the device's resource tracker. The
 * report counts shaders and views, and it gives counts and estimated byte sizes for buffers,
 * constant buffers and 1D, 2D and 3D textures. PoolInfo walks the tracked resources first and then
 * the resource behind each tracked view. It keeps a list of native pointers, so a resource reached
 * directly and again through views is counted once. The totals go into a ResourceTrackerInfo
 * struct that formats the report, and the text is cached so a disabled call can return it without
 * walking the tracker.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using System;
using System.Collections.Generic;
using System.Text;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GraphicsDeviceStats
    {
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Report from the latest enabled PoolInfo call; it is returned unchanged while enabled is
        /// false.
        /// </summary>
        string lastReport = "";
        /// <summary>
        /// Native pointers already counted in the current call. The list is cleared at the start of
        /// each enabled call, so duplicates are removed within one report only. Each Contains check
        /// is a linear scan.
        /// </summary>
        private List<IntPtr> processedResources = new List<IntPtr>();

        public GraphicsDeviceStats(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata(
            "flt.library.graphics.direct3d11.stats.resourceTrackerInfo", 
            "ResourceTrackerInfo",
            "Direct3D11",
            SubCategory = "DebugViews",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public string PoolInfo(
            [Default(true)] bool enabled
)
        {
            if (!enabled)
            { return lastReport; }

            var tracker = graphicsDevice.ResourceFactory.ResourceTracker;

            processedResources.Clear();

            var info = new ResourceTrackerInfo();
            var resources = tracker.Resources;

            var resourceViews = tracker.ResourceViews;

            //resources...
            info.ShaderCount = tracker.Shaders.Count;

            foreach (var resource in resources)
            {                
                // A resource whose pointer was already seen adds nothing, including a pointer
                // listed twice in the tracker.
                if (processedResources.Contains(resource.NativePointer)) { continue; }
                
                // Any buffer with the ConstantBuffer bind flag goes to the constant-buffer totals;
                // every other buffer goes to the plain buffer totals.
                if (resource is SharpDX.Direct3D11.Buffer buffer)
                {
                    if (buffer.Description.BindFlags.HasFlag(SharpDX.Direct3D11.BindFlags.ConstantBuffer))
                    {
                        info.ConstantBufferCount++;
                        info.ConstantBufferMemory += resource.EstimateResourceSize();
                    }
                    else
                    {
                        info.BufferCount++;
                        info.BufferMemory += resource.EstimateResourceSize();
                    }
                }

                // The type checks are separate ifs. A resource that matches none of them is still
                // recorded below but adds to no total.
                if (resource is SharpDX.Direct3D11.Texture1D)
                {
                    info.Texture1dCount++;
                    info.Texture1dMemory += resource.EstimateResourceSize();
                }

                if (resource is SharpDX.Direct3D11.Texture2D)
                {
                    info.Texture2dCount++;
                    info.Texture2dMemory += resource.EstimateResourceSize();
                }

                if (resource is SharpDX.Direct3D11.Texture3D)
                {
                    info.Texture3dCount++;
                    info.Texture3dMemory += resource.EstimateResourceSize();
                }

                processedResources.Add(resource.NativePointer);
            }

            //views...
            foreach (var resourceView in resourceViews)
            {                
                // Counted before the duplicate check, so ViewCount includes views over resources
                // already counted and can exceed the number of distinct resources.
                info.ViewCount++;
                var resource = resourceView.Resource;

                // The resource taken from the view is disposed on this early path as well as at
                // the end of the loop body.
                if (processedResources.Contains(resource.NativePointer)) { resource.Dispose(); continue; }

                // QueryInterfaceOrNull gives null when the interface is not supported. A using
                // block on null calls no Dispose, so all four probes can run on any resource.
                using (var buffer = resource.QueryInterfaceOrNull<SharpDX.Direct3D11.Buffer>() )
                {
                    if (buffer != null)
                    {
                        if (buffer.Description.BindFlags.HasFlag(SharpDX.Direct3D11.BindFlags.ConstantBuffer))
                        {
                            info.ConstantBufferCount++;
                            info.ConstantBufferMemory += resource.EstimateResourceSize();
                        }
                        else
                        {
                            info.BufferCount++;
                            info.BufferMemory += resource.EstimateResourceSize();
                        }
                    }
                }

                using (var t1d = resource.QueryInterfaceOrNull<SharpDX.Direct3D11.Texture1D>())
                {
                    if (t1d != null)
                    {
                        info.Texture1dCount++;
                        info.Texture1dMemory += resource.EstimateResourceSize();
                    }
                }

                using (var t2d = resource.QueryInterfaceOrNull<SharpDX.Direct3D11.Texture2D>())
                {
                    if (t2d != null)
                    {
                        info.Texture2dCount++;
                        info.Texture2dMemory += resource.EstimateResourceSize();
                    }

                }
                using (var t3d = resource.QueryInterfaceOrNull<SharpDX.Direct3D11.Texture3D>())
                {
                    if (t3d != null)
                    {
                        info.Texture3dCount++;
                        info.Texture3dMemory += resource.EstimateResourceSize();
                    }
                }

                // Recording the pointer means a second view over the same resource takes the early
                // path and adds only to ViewCount.
                processedResources.Add(resource.NativePointer);
                resource.Dispose();
            }

            lastReport = info.ToString();
            return lastReport;
        }

        struct ResourceTrackerInfo
        {
            public int ViewCount;
            public int ShaderCount;
            public int BufferCount;
            public int ConstantBufferCount;
            public int Texture1dCount;
            public int Texture2dCount;
            public int Texture3dCount;

            public long ConstantBufferMemory;
            public long BufferMemory;
            public long Texture1dMemory;
            public long Texture2dMemory;
            public long Texture3dMemory;
            
            /// <summary>
            /// Sums the five memory fields; shader and view counts add nothing. For example, 1,024
            /// bytes of buffers plus 4,194,304 bytes of 2D textures gives 4,195,328.
            /// </summary>
            public long TotalMemory { get => BufferMemory + ConstantBufferMemory + Texture1dMemory + Texture2dMemory + Texture3dMemory; }

            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Shader Count      : {ShaderCount}");
                sb.AppendLine($"View Count        : {ViewCount}");
                sb.AppendLine($"Buffer Count      : {BufferCount}");
                sb.AppendLine($"CBuffer Count     : {ConstantBufferCount}");
                sb.AppendLine($"Texture1d Count   : {Texture1dCount}");
                sb.AppendLine($"Texture2d Count   : {Texture2dCount}");
                sb.AppendLine($"Texture3d Count   : {Texture3dCount}");
                // The n0 format prints whole numbers with the current culture's group separators,
                // for example 4,195,328 under an English culture.
                sb.AppendLine($"Buffer Memory     : {BufferMemory:n0}");
                sb.AppendLine($"CBuffer Memory    : {ConstantBufferMemory:n0}");
                sb.AppendLine($"Texture1d Memory  : {Texture1dMemory:n0}");
                sb.AppendLine($"Texture2d Memory  : {Texture2dMemory:n0}");
                sb.AppendLine($"Texture3d Memory  : {Texture3dMemory:n0}");
                sb.AppendLine($"Total Memory      : {TotalMemory:n0}");
                return sb.ToString();
            }
        }

    }
}
