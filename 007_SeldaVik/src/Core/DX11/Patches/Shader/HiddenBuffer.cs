/*
 * Holds a dynamic GPU raw buffer and a shader function library loaded from hiddenBuffer.lso, so
 * that values written on the CPU can be read inside a generated shader. The Get*Node methods add a
 * read-function call to a graph and hand out consecutive slots. Between Map and Unmap, the Write*
 * methods store values at those slots. BindMe sets the buffer as pixel shader resource 0, and
 * ResetHiddenSlot restarts the slot numbering.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Nodes.DX11.Shader;
using SharpDX;
using SharpDX.D3DCompiler;
using System;

namespace SeldaVik.Core.DX11.Patches.Shader
{
    public class HiddenBuffer
    {
        FeralTic.DX11.Resources.DX11RawBuffer buffer;

        FlgLibrary library;
        public FlgLibrary Library
        {
            get { return library; }
            private set { library = value; }
        }
        IntPtr dataPointer;

        /// <summary>
        /// Next slot to hand out; each Get*Node call takes one slot whatever the vector width.
        /// </summary>
        int hiddenSlot = 0;
        public HiddenBuffer(DxDevice device)
        {
           
            // ReadAllBytes throws if the file is missing, so construction fails without it.
            byte[] data = System.IO.File.ReadAllBytes(SeldaVikContext.DataPath+ "\\hiddenBuffer.lso");
            Library = new FlgLibrary();
            Library.Initialize(data,"HiddenBuffer");
            buffer = DX11RawBuffer.CreateDynamic(device, 16000);

        }
        public void Bind()
        {
            Library.BindResourceOnly(0, 0);
        }
        public void ResetHiddenSlot()
        {
            hiddenSlot = 0;
        }

        /// <summary>
        /// Returns the call node for the library function named after the current slot (slot 3
        /// gives Readfloat_3), reports that slot through the out parameter and advances the
        /// counter. The float2, float3 and float4 variants follow the same pattern.
        /// </summary>
        public LinkingNode GetFloatNode(FlgGraph graph,out int slot)
        {
            slot = hiddenSlot;
            string name = "Readfloat_" + hiddenSlot.ToString();

            var node = graph.CallFunction(Library, name);
            hiddenSlot++;
            return node;
        }
        public LinkingNode GetFloat2Node(FlgGraph graph, out int slot)
        {
            slot = hiddenSlot;
            string name = "Readfloat2_" + hiddenSlot.ToString();

            var node = graph.CallFunction(Library, name);
            hiddenSlot ++;
            return node;
        }
        public LinkingNode GetFloat3Node(FlgGraph graph, out int slot)
        {
            slot = hiddenSlot;
            string name = "Readfloat3_" + hiddenSlot.ToString();

            var node = graph.CallFunction(Library, name);
            hiddenSlot++;
            return node;
        }
        public LinkingNode GetFloat4Node(FlgGraph graph, out int slot)
        {
            slot = hiddenSlot;
            string name = "Readfloat4_" + hiddenSlot.ToString();

            var node = graph.CallFunction(Library, name);
            hiddenSlot ++;
            return node;
        }

        /// <summary>
        /// Stores the mapped pointer that every Write* call uses, so writes belong between Map and
        /// Unmap.
        /// </summary>
        public void Map(RenderContext context)
        {
             dataPointer = buffer.MapForWrite(context).DataPointer; 
        }
        public void Unmap(RenderContext context)
        {

            buffer.Unmap(context); 
        }
        /// <summary>
        /// Each slot spans four floats, so slot 2 writes to float offset 8 (byte 32). A single
        /// float fills only the first component and leaves the other three untouched.
        /// </summary>
        public unsafe void WriteFloat(float data,int slot)
        {
            int pos = slot * 4;

            float* fptr = (float*)dataPointer;

            *(fptr + pos) = data;
        }
        public unsafe void WriteVector2(Vector2 data, int slot)
        {
            int pos = slot * 4;

            float* fptr = (float*)dataPointer;

            *(fptr + pos) = data.X;
            *(fptr + (pos+1)) = data.Y;
        }
        public unsafe void WriteVector3(Vector3 data, int slot)
        {
            int pos = slot * 4;

            float* fptr = (float*)dataPointer;

            *(fptr + pos) = data.X;
            *(fptr + (pos + 1)) = data.Y;
            *(fptr + (pos + 2)) = data.Z;
        }
        public unsafe void WriteVector4(Vector4 data, int slot)
        {
            int pos = slot * 4;

            float* fptr = (float*)dataPointer;

            *(fptr + pos) = data.X;
            *(fptr + (pos + 1)) = data.Y;
            *(fptr + (pos + 2)) = data.Z;
            *(fptr + (pos + 3)) = data.W;
        }

        public void BindMe(RenderContext ctx)
        {
            ctx.Context.PixelShader.SetShaderResource(0,buffer.ShaderView);
        }
    }
}
