/*
 * Builds render-ready scene objects from a described object group and draws them. Each scene
 * object turns its descriptor into geometry through a JSON round trip into the concrete descriptor
 * type chosen by the device. A group draws per transform, per transform with a palette colour and
 * layer index, or instanced. The instanced path needs Collect to run first, because Collect gives
 * each object its slice of the shared transform list. Scene objects reach the shared object-centre
 * and layer-id effect variables through their group's Scene.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.DX11;
using SeldaVik.Patches.DX11.Rendering;
using Newtonsoft.Json;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.Patches.DX11
{
    public class DX11SceneObjectGroup
    {
        private DX11RenderScene scene;
        private bool applyColor;
        private String shadername;
        private int layerid;
        private Color4 layercolor;
        private Color4[] colorpalette;
        private bool usecolorpalette;
        private List<DX11SceneObject> renderobjects;
        private bool enabled;

        public DX11RenderScene Scene
        {
            get { return scene; }
            private set { scene = value; }
        }

        public DX11SceneObjectGroup()
        {
        }

        /// <summary>
        /// ApplyColor, ColorPalette and UseColorPalette are not set here and keep their defaults
        /// until a caller assigns them. Each object is initialized with this group as its owner.
        /// </summary>
        public void Initialize(RenderDevice device, DX11RenderScene scene, RenderContext context, DX11ObjectGroup g)
        {
            Enabled = true;
            Scene = scene;
            RenderObjects = new List<DX11SceneObject>();
            ShaderName = g.ShaderName;
            LayerID = g.LayerID;
            LayerColor = g.LayerColor;
            foreach (DX11RenderObject ro in g.RenderObjects)
            {
                DX11SceneObject o = new DX11SceneObject();
                o.Initialize(device, this, context, ro);
                this.RenderObjects.Add(o);
            }
        }

        /// <summary>
        /// Appends every object's transforms in order and records where each slice starts. With
        /// currentoffset 10 and objects holding 3 and 2 transforms, the offsets become 10 and 13,
        /// and 15 is returned. The offsets match positions in the list only if currentoffset equals
        /// the list's count on entry.
        /// </summary>
        public int Collect(List<Matrix> transforms,int currentoffset)
        {
            foreach (DX11SceneObject o in this.RenderObjects)
            {
                o.CollectTransforms(transforms, currentoffset);
                currentoffset += o.Transforms.Length;
            }
            return currentoffset;
        }


        public bool ApplyColor
        {
            get { return applyColor; }
            set { applyColor = value; }
        }

        public String ShaderName
        {
            get { return shadername; }
            set { shadername = value; }
        }

        public int LayerID
        {
            get { return layerid; }
            set { layerid = value; }
        }

        public Color4 LayerColor
        {
            get { return layercolor; }
            set { layercolor = value; }
        }

        public Color4[] ColorPalette
        {
            get { return colorpalette; }
            set { colorpalette = value; }
        }

        public bool UseColorPalette
        {
            get { return usecolorpalette; }
            set { usecolorpalette = value; }
        }


        public List<DX11SceneObject> RenderObjects
        {
            get { return renderobjects; }
            set { renderobjects = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>
        /// The layer colour is set once for the whole group. The palette is not used on this path.
        /// A failure from SetBySemantic is swallowed, so drawing goes on when the shader has no
        /// COLOR semantic.
        /// </summary>
        public void RenderInstanced(RenderContext context, DX11TransformGeometry instancebuffer, SeldaVik.DX11.Interfaces.IRenderableObject ro, InputLayout layout)
        {
            if (Enabled)
            {
                if (ApplyColor)
                {
                    try
                    {
                        ro.ShaderInstance.SetBySemantic("COLOR", LayerColor);
                    }
                    catch { }
                }

                foreach (DX11SceneObject o in this.RenderObjects) o.RenderInstanced(context,instancebuffer, ro, layout);
            }
        }

        public void Render(RenderContext context, SeldaVik.DX11.Interfaces.IRenderableObject ro, InputLayout layout)
        {
            if (Enabled)
            {
                if (UseColorPalette)
                {
                    // The counter runs across the whole group, so objects with 3 and 2 transforms
                    // use palette and layer indices 0–2 and 3–4.
                    int palettecounter = 0;
                    foreach (DX11SceneObject o in this.RenderObjects)
                    {
                        o.RenderWithPalette(context, ColorPalette, ro, layout,palettecounter);                        
                        palettecounter += o.Transforms.Length;
                    }
                }
                else
                {
                    // The single layer colour is applied only when the palette is off.
                    if (ApplyColor)
                    {
                        try
                        {
                            ro.ShaderInstance.SetBySemantic("COLOR", LayerColor);
                        }
                        catch { }
                    }

                    foreach (DX11SceneObject o in this.RenderObjects)
                        o.Render(context, ro, layout);
                }
            }
        }

    }


    /// <summary>
    /// One geometry drawn once per transform. Its InstanceOffset and InstanceCount are filled by
    /// CollectTransforms for the instanced path.
    /// </summary>
    public class DX11SceneObject
    {
        private DX11SceneObjectGroup group;
        private IDxGeometry geometry;
        private Matrix[] transforms;
        private int startinstancelocation;
        private int instancecount;

        public DX11SceneObjectGroup Group
        {
            get { return group; }
            private set { group = value; }
        }

        public IDxGeometry Geometry
        {
            get { return geometry; }
            set { geometry = value; }
        }

        public Matrix[] Transforms
        {
            get { return transforms; }
            set { transforms = value; }
        }
        
        public int InstanceOffset
        {
            get { return startinstancelocation; }
            set { startinstancelocation = value; }
        }

        public int InstanceCount
        {
            get { return instancecount; }
            set
            {
                instancecount = value;
            }
        }

        public void Initialize(RenderDevice device, DX11SceneObjectGroup group, RenderContext context, DX11RenderObject ro)
        {
            this.Group = group;
            Type tp = device.Primitives.GetDescriptorType(ro.ObjectType);
            // The descriptor is serialized and then deserialized as the type registered for
            // ObjectType, which yields a concrete descriptor. The cast throws if that type is not
            // an AbstractPrimitiveDescriptor.
            String serial = Newtonsoft.Json.JsonConvert.SerializeObject(ro.Descriptor);
            AbstractPrimitiveDescriptor d = (AbstractPrimitiveDescriptor)(JsonConvert.DeserializeObject(serial, tp));
            this.Geometry = d.GetGeometry(device);
            // The array reference is shared with the source render object, not copied.
            this.Transforms = ro.Transforms;
        }

        /// <summary>
        /// The geometry is bound once, and then one draw is issued per transform.
        /// </summary>
        public void Render(RenderContext context, SeldaVik.DX11.Interfaces.IRenderableObject ro, InputLayout layout)
        {
            ro.CurrentGeometry = this.Geometry;
            this.Geometry.Bind(context, layout);
            foreach (Matrix m in this.Transforms)
            {
                ro.DrawGeometry(m);
            }
        }

        public void RenderWithPalette(RenderContext context, Color4[] palette, SeldaVik.DX11.Interfaces.IRenderableObject ro, InputLayout layout, int currentindex)
        {
            ro.CurrentGeometry = this.Geometry;
            this.Geometry.Bind(context, layout);

            if (Group.Scene.ObjectCenterVariable != null)
            {
                if (Geometry.HasBoundingBox)
                {
                    BoundingBox bb =Geometry.BoundingBox;
                    // The centre is the midpoint of the bounding box: a minimum of (0,0,0) and a
                    // maximum of (2,4,6) give (1,2,3). It is set once per object, before its
                    // draws.
                    Vector3 center = bb.Maximum + bb.Minimum;
                    center *= 0.5f;
                    Group.Scene.ObjectCenterVariable.Set(center);
                }
            }

            // Starting at the group-wide index keeps layer ids unique across objects. The palette
            // wraps, so with 4 colours index 5 uses colour 1. The palette must be non-null and
            // non-empty for the modulo and the index to work.
            int counter = currentindex;
            foreach (Matrix m in this.Transforms)
            {
                if (Group.Scene.LayerIdVariable != null)
                {
                    Group.Scene.LayerIdVariable.Set(counter);
                }
                ro.ShaderInstance.SetBySemantic("COLOR", palette[counter%palette.Length]);
                ro.DrawGeometry(m);
                counter++;
            }
        }

        /// <summary>
        /// Must run before RenderInstanced, which reads the offset and count recorded here.
        /// </summary>
        public void CollectTransforms(List<Matrix> transforms, int offset)
        {
            transforms.AddRange(Transforms);
            this.InstanceOffset = offset;
            this.InstanceCount = Transforms.Length;
        }

        public void RenderInstanced(RenderContext context, DX11TransformGeometry instancebuffer, SeldaVik.DX11.Interfaces.IRenderableObject ro, InputLayout layout)
        {
            // The shared instance buffer is pointed at this object's geometry and its slice of
            // collected transforms. Pass 0 is applied before the single draw.
            instancebuffer.Geometry = this.Geometry;
            instancebuffer.StartInstanceLocation = this.InstanceOffset;
            instancebuffer.InstanceCount = this.InstanceCount;
            instancebuffer.Bind(context, layout);
            ro.ShaderInstance.ApplyPass(context, 0);
            instancebuffer.Draw(context);            
        }
    }
}
