/*
 * Loads a scene from JSON into object groups, gathers all their matrices into one shared transform
 * buffer, and draws the groups either instanced from that buffer or one at a time. Initialize must
 * run first: it stores the render context used by every later draw and builds TransformBuffer only
 * after all groups exist. Render first looks up effect variables by semantic, which
 * RenderInstanced does not. Layers are switched on or off by matching each group's LayerID.
 */
using FeralTic.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Patches.DX11.Rendering;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.Patches.DX11
{
    public class DX11RenderScene
    {
        private RenderContext context;
        public DX11SceneObjectGroup[] ObjectGroups { get; protected set; }
        public DX11TransformGeometry TransformBuffer { get; protected set; }
        public bool ApplyColor { get; set; }

        public void Initialize(RenderDevice device, RenderContext context, string json)
        {
            this.context = context;
            var scene = JsonConvert.DeserializeObject<DX11ObjectGroup[]>(json);
            ObjectGroups = new DX11SceneObjectGroup[scene.Length];
            for (int i=0;i<scene.Length;i++)
            {
                // Groups keep the JSON array order, which also fixes the order of their matrices
                // in the shared buffer.
                var group = scene[i];
                var objGrp = new DX11SceneObjectGroup();
                // Each group gets a reference back to this scene along with the device and
                // context.
                objGrp.Initialize(device, this, context, group);
                objGrp.UseColorPalette = group.UseColorPalette;
                objGrp.ColorPalette = group.ColorPalette;
                ObjectGroups[i] = objGrp;
            }
            PrepareBuffer(device);
        }

        private void PrepareBuffer(RenderDevice device)
        {
            List<Matrix> finalMatrix = new List<Matrix>();
            // Collect takes the running id and returns the value to continue from, so ids run on
            // across groups in ObjectGroups order.
            int id = 0;
            foreach(var grp in ObjectGroups)
            {
                id = grp.Collect(finalMatrix, id);
            }
            // The buffer holds exactly the total number of matrices collected from every group,
            // and they are written transposed.
            TransformBuffer = new DX11TransformGeometry(device, finalMatrix.Count, false);
            TransformBuffer.WriteDataTransposed(context, finalMatrix.ToArray());
        }

        public EffectScalarVariable LayerIdVariable { get; private set; }
        public EffectVectorVariable ObjectCenterVariable { get; private set; }
        private void CheckSemantics(IRenderableObject ro)
        {
            // Cleared first so that a variable absent from this effect ends up null rather than
            // kept from an earlier object.
            LayerIdVariable = null;
            ObjectCenterVariable = null;
            var e = ro.ShaderInstance.Effect;
            for (int i=0; i<e.Description.GlobalVariableCount;i++)
            {
                var v = e.GetVariableByIndex(i);
                // Both semantic and type name must match, so a LAYERID declared as float leaves
                // LayerIdVariable null.
                if (v.Description.Semantic == "LAYERID" && v.TypeInfo.Description.TypeName == "int")
                {
                    LayerIdVariable = v.AsScalar();
                }
                if (v.Description.Semantic == "OBJECTCENTER" && v.TypeInfo.Description.TypeName == "float3")
                {
                    ObjectCenterVariable = v.AsVector();
                }
            }
        }

        public void RenderInstanced(IRenderableObject ro, InputLayout layout)
        {
            foreach(var os in ObjectGroups)
            {
                // Copied on every draw, so a change to ApplyColor takes effect on the next render.
                os.ApplyColor = ApplyColor;
                os.RenderInstanced(context, TransformBuffer, ro, layout);
            }
        }
        
        public void Render(IRenderableObject ro, InputLayout layout)
        {
            CheckSemantics(ro);
            foreach (var os in ObjectGroups)
            {
                os.ApplyColor = ApplyColor;
                os.Render(context, ro, layout);
            }
        }

        public void EnableLayers(params int[] ids)
        {
            foreach (var id in ids) EnabledLayer(id);
        }

        public void EnabledLayer(int id)
        {
            foreach(var os in ObjectGroups)
            {
                // Every group with this LayerID is switched; an id that no group has changes
                // nothing.
                if (os.LayerID == id)
                {
                    os.Enabled = true;
                }
            }
        }

        public void DisableLayers(params int[] ids)
        {
            foreach (var id in ids) DisableLayer(id);
        }

        public void DisableLayer(int id)
        {
            foreach (var os in ObjectGroups)
            {
                if (os.LayerID == id)
                {
                    os.Enabled = false;
                }
            }
        }

        public void SetLayers(params bool[] status)
        {
            // The array index is the layer id: {true, false} enables layer 0 and disables layer 1,
            // and layers past the array's end are left as they were.
            for(int i=0;i<status.Length;i++)
            {
                if (status[i])
                {
                    EnabledLayer(i);
                }
                else
                {
                    DisableLayer(i);
                }
            }
        }
    }
}
