/*
 * Loads every file in a chosen folder as a scene layout and exposes the resulting collection on
 * its Layouts output. Loading happens in folder_ValueChanged, which runs when Folder changes or
 * Reload is banged; Evaluate does nothing. The collection object is created once in
 * AssignContainer and refilled in place, so consumers holding it see the reloaded scenes.
 */
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime;
using SeldaVik.Core;
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using System.IO;

namespace SeldaVik.Patches.DX11.RootPatch
{
    [RootPatchNode(Name = "SceneLayout", Category = "Layout", Unique = false, AlwaysRun = true, SystemName = "flt.root.scenelayout")]
    public class SceneLayoutNode : IRootNodeInstance
    {

        INodeParameter<string> folder;
        INodeParameter<bool> reload;

        IDataSource<DX11SceneLayoutCollection> layouts;


        public void Evaluate()
        {

        }
        public void AssignContainer(IRootNodeContainer container)
        {
            folder = container.CreateParameter<string>("Folder","").SetStringType(StringType.Folder);
            folder.ValueChanged +=folder_ValueChanged;

            reload = container.CreateParameter<bool>("Reload", false).SetBoolBehaviour(BoolBehaviour.Bang);
            reload.ValueChanged += folder_ValueChanged;

            layouts = container.PinFactory.CreateDataSource<DX11SceneLayoutCollection>(new PropertyMetadata("Layouts"));
            // Created before either handler can run, because folder_ValueChanged clears and fills
            // this instance.
            layouts.Value = new DX11SceneLayoutCollection();
        }

        void folder_ValueChanged(object sender, EventArgs e)
        {
            // Cleared first, so a missing or unreadable folder leaves an empty collection instead
            // of stale scenes.
            this.layouts.Value.Scenes.Clear();
            try
            {
                var files = Directory.GetFiles(this.folder.Value);
                foreach (var f in files)
                {
                    // Each file has its own try, so a file that fails to read or initialize is
                    // skipped and the remaining files still load.
                    try
                    {
                        var text = File.ReadAllText(f);
                        var layout = new DX11SceneLayout();
                        layout.Initialize(text);
                        this.layouts.Value.Scenes.Add(layout);
                    }
                    catch
                    {
                        
                    }

                }
            }
            catch
            {

            }
        }


        public void Dispose()
        {
        }
    }
}
