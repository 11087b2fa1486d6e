/*
 * Looks up a transform matrix for this client in a connected scene layout collection and outputs
 * it, optionally inverted. The layout index comes from the Index parameter, or from the Chase
 * Index input pin when Use Chase is set. The output falls back to the identity matrix when Master
 * disables the node in standalone mode, when the Layouts pin is unconnected, or when its value is
 * null. Every path through Evaluate therefore writes a matrix.
 */
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.Runtime;
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SharpDX;


namespace SeldaVik.Patches.DX11.RootPatch.Layout
{
    [RootPatchNode(Name = "TransformLayout", Category = "Layout", Unique = false, AlwaysRun = true, SystemName = "flt.root.trlayout")]
    public class TransformLayoutNode : IRootNodeInstance
    {
        IRootNodeContainer container;


        INodeParameter<bool> enablemaster;
        INodeParameter<bool> invert;

        INodeParameter<int> index;
        INodeParameter<bool> bchase;

        IDataSink<DX11SceneLayoutCollection> layouts;
        IDataSource<Matrix> transform;
        IDataSink<int> chaseindex;
        public void Evaluate()
        {

            if (this.container.Context.AppMode == AppMode.Standalone)
            {
                if (!this.enablemaster.Value)
                {
                    this.transform.Value = Matrix.Identity;
                    return;
                }
            }
            // Connection is tested on the pin instance before its Value is read. An unconnected
            // pin gives the identity matrix.
            if (((IPinInstance)this.layouts).IsConnected)
            {
                if (this.layouts.Value != null)
                {
                    var layout = this.layouts.Value;
                    if (this.bchase.Value)
                    {
                        // The Chase Index pin takes the place of the Index parameter here. The
                        // context and the client ID are passed along with the index.
                        var t = layout.GetTransform(this.container.Context, this.chaseindex.Value, this.container.Context.ClientID);
                            if (this.invert.Value)
                            {
                                // Inversion is applied after the lookup and before the output is
                                // written, the same as in the Index branch.
                                t = Matrix.Invert(t);
                            }
                            this.transform.Value = t;
                    }
                    else {
                        var t = layout.GetTransform(this.container.Context, this.index.Value, this.container.Context.ClientID);
                            if (this.invert.Value)
                            {
                                t = Matrix.Invert(t);
                            }
                            this.transform.Value = t;
                    }
                   
                }
                else
                {
                    this.transform.Value = Matrix.Identity;
                }
            }
            else
            {
                this.transform.Value = Matrix.Identity;
            }




        }

        /// <summary>
        /// Creates the parameters and pins that Evaluate reads, so it must run before Evaluate.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;


            enablemaster = container.CreateParameter<bool>("Master", true);
            invert = container.CreateParameter<bool>("Invert", false);

            index = container.CreateParameter<int>("Index", 0);
            bchase = container.CreateParameter<bool>("Use Chase", false);

            this.chaseindex = container.PinFactory.CreateDataSink<int>(new PropertyMetadata("Chase Index"));
            transform = container.PinFactory.CreateDataSource<Matrix>(new PropertyMetadata("Transform"));
            layouts = container.PinFactory.CreateDataSink<DX11SceneLayoutCollection>(new PropertyMetadata("Layouts"));
        }

        public void Dispose()
        {
            
        }
    }
}
