/*
 * Builds Direct3D 11 buffer descriptions for constant buffers and raw (byte-address) buffers,
 * rounding each requested size up to the alignment that kind of buffer needs. Most buffer wrappers
 * in this library call these builders before creating their Buffer. The bind, CPU-access and
 * option flags chosen here therefore decide how a buffer can later be bound, mapped or viewed.
 */
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class BufferDescriptionUtilities
    {
        public static BufferDescription ConstantBuffer(int size, ResourceUsage resourceUsage)
        {
            // Pad buffer up to 16-byte alignment
            size = ((size + 15) / 16) * 16;

            // A staging description gets no bind flags because staging resources cannot be bound
            // to the pipeline. Dynamic and staging usages get CPU write access so they can be
            // mapped for writing. Padding example: size 20 becomes (35 / 16) * 16 = 32.
            return new BufferDescription
            {
                BindFlags = resourceUsage != ResourceUsage.Staging ? BindFlags.ConstantBuffer : 0,
                CpuAccessFlags = resourceUsage == ResourceUsage.Dynamic || resourceUsage == ResourceUsage.Staging ? CpuAccessFlags.Write : 0,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = size,
                Usage = resourceUsage
            };
        }

        public static BufferDescription DefaultRawBuffer(int size, RawBufferBinding binding, ResourceUsage usage)
        {
            // Must be aligned to 4-bytes
            size = ((size + 3) / 4) * 4;

            // Bind flags accumulate from the read flags, so one buffer can be a shader view, an
            // index buffer and a vertex buffer at once. Padding example: size 10 became (13 / 4) *
            // 4 = 12 above.
            var bindFlags = (BindFlags)0;
            bindFlags |= binding.ReadFlags.HasFlag(RawBufferReadFlags.ShaderView) ? BindFlags.ShaderResource : 0;
            bindFlags |= binding.ReadFlags.HasFlag(RawBufferReadFlags.IndexBuffer) ? BindFlags.IndexBuffer : 0;
            bindFlags |= binding.ReadFlags.HasFlag(RawBufferReadFlags.VertexBuffer) ? BindFlags.VertexBuffer : 0;

            // Adds at most one write binding; any other write mode adds nothing.
            switch (binding.WriteMode)
            {
                case RawBufferWriteMode.StreamOutput:
                    bindFlags |= BindFlags.StreamOutput;
                    break;
                case RawBufferWriteMode.UnorderedView:
                    bindFlags |= BindFlags.UnorderedAccess;
                    break;
            }

            // Every description built here allows raw views, which both raw view classes check
            // for.
            var optionFlags = ResourceOptionFlags.BufferAllowRawViews;

            // Indirect-argument use is an option flag, not a bind flag.
            if (binding.ReadFlags.HasFlag(RawBufferReadFlags.IndirectArgument))
            {
                optionFlags |= ResourceOptionFlags.DrawIndirectArguments;
            }

            return new BufferDescription
            {
                BindFlags = bindFlags,
                CpuAccessFlags = usage == ResourceUsage.Dynamic ? CpuAccessFlags.Write : CpuAccessFlags.None,
                OptionFlags = optionFlags,
                SizeInBytes = size,
                StructureByteStride = 0,
                Usage = usage
            };
        }
    }
}
