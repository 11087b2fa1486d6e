/*
 * Renders a frame sequence to image files in non-real-time. While Write is on, the node takes over
 * the timeline player and steps time by one frame for each saved image. Context_OnBeginFrame sets
 * the player's manual time from frameIndex and the frame rate, and Context_OnTimeSet copies that
 * time into the render context. Evaluate saves the incoming texture and advances frameIndex.
 * Toggling Write resets frameIndex to Start Frame and switches external control of the player.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;
using System;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core.IO;

using SeldaVik.Runtime.Timeliner;
using System.Windows.Forms;
using SeldaVik.Runtime;

using System.IO;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "WriterNRT", Category = "Texture", AlwaysRun = true,  SystemName = "flt.root.dx11.writefolder")]
    public class WriterNRTTextureNode : IRootNodeInstance
    {
        INodeParameter<string> folder;
        INodeParameter<string> fileFormat;
        INodeParameter<eImageFormat> format;
        INodeParameter<bool> write;

        INodeParameter<int> fps;
        INodeParameter<int> startFrame;
        INodeParameter<int> endFrame;

        INodeParameter<int> currentFrameIndex;
        INodeParameter<float> percentDone;

        IDataSink<IDxTexture2D> tinput;

        IRootNodeContainer container;
        RenderDevice device;
        RenderContext context;
        TimelineManagerBase timeLine;

        /// <summary>
        /// Next frame number to write; it also sets the timeline position, so time moves on only
        /// when a file is saved.
        /// </summary>
        int frameIndex;

        public WriterNRTTextureNode(RenderDevice device, RenderContext context, TimelineManagerBase timeLine)
        {
            this.device = device;
            this.context = context;
            this.timeLine = timeLine;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            this.container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            this.container.Context.OnTimeSet += new EventHandler(Context_OnTimeSet);

            //////PARAMETERS:
            this.folder = this.container.CreateParameter<string>("Folder", "").SetStringType(StringType.Folder);
            this.fileFormat = this.container.CreateParameter<string>("File Name Format", "render_{0:00000}");
            this.format = this.container.CreateParameter<eImageFormat>("Format", eImageFormat.Png);
            this.startFrame = this.container.CreateParameter<int>("Start Frame", 0);
            this.endFrame = this.container.CreateParameter<int>("Last Frame", 0);
            this.fps = this.container.CreateParameter<int>("Frame Rate", 30);
           
            this.write = this.container.CreateParameter<bool>("Write", false);
            this.write.ValueChanged += new EventHandler(write_ValueChanged);

            this.currentFrameIndex = this.container.CreateParameter<int>("Current Frame", 0);
            this.percentDone = this.container.CreateParameter<float>("Percent Done", 0);

            //////PINS:
            this.tinput = this.container.CreateDataSink<IDxTexture2D>("Output");
        }

        void Context_OnTimeSet(object sender, EventArgs e)
        {
            if (this.write.Value)
            {
                // Forces the context time to the manually stepped time, so animation follows frame
                // numbers instead of wall-clock time.
                this.container.Context.Time = this.timeLine.Player.ManualTime;
            }
            
        }

        void write_ValueChanged(object sender, EventArgs e)
        {
            // This runs on switching both on and off, so each new Write session restarts at Start
            // Frame.
            this.frameIndex = this.startFrame.Value;
            if (this.write.Value)
            {
                this.timeLine.Player.externalControl = true;
            }
            else
            {
                this.timeLine.Player.externalControl = false;
            }
        }

        public void Evaluate()
        {
            if (this.write.Value)
            {
                // Without a texture the frame is not counted, so the timeline stays on this frame
                // until one arrives.
                if (this.tinput.Value != null)
                {
                // Last Frame is exclusive: with Start Frame 0 and Last Frame 100, frames 0 to 99
                // are saved, then writing stops while Write stays on.
                if (this.frameIndex < endFrame.Value)
                {
                        // Frame 7 with format render_{0:00000} in folder C:\out gives
                        // C:\out\render_00007; the extension is the enum name, e.g. .Png.
                        string fname = this.folder.Value + "\\" + string.Format(this.fileFormat.Value,frameIndex);
                        fname = fname + "." + this.format.Value.ToString();

                            TextureLoader.SaveToFile(device,this.context, this.tinput.Value, fname);
                        frameIndex++;
                    }
                }
            }
            this.currentFrameIndex.Value = this.frameIndex;
            // Measured against Last Frame alone, not the Start-to-Last range: frame 50 with Last
            // Frame 200 shows 25; it is zero when Last Frame is not positive.
            this.percentDone.Value = endFrame.Value > 0 ? ((float)(frameIndex) / ((float)endFrame.Value))*100 : 0;
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            if (this.write.Value)
            {
                float ltime = (float)frameIndex;
                float ffps = fps.Value;
                // Frame 45 at 30 fps gives 1.5 seconds, which Context_OnTimeSet copies into the
                // context.
                TimeSpan t = TimeSpan.FromSeconds((float)(ltime / ffps));
                this.timeLine.Player.ManualTime = t;
            }
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate equality compares target and
        /// method.
        /// </summary>
        public void Dispose()
        {
            this.container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
            this.container.Context.OnTimeSet -= new EventHandler(Context_OnTimeSet);
        }
    }
}
