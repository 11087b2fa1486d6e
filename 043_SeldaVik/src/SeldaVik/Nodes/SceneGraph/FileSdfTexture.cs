/*
 * Loads a 3D distance texture from the file named by the Distance File parameter and exposes it as
 * DistanceVolume through ISdfResource. Changing the file only sets invalidatedistance; the actual
 * load happens on the next Update, which disposes the old texture first. The flag starts true, so
 * the first Update always attempts a load.
 */
using System;
using System.IO;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "Sdf", Category = "Resources", SubCategory = "File", SystemName = "flt.dx11.sg.res.sdffile")]
    public class FileSdfTexture : ISceneGraphNodeInstance, ISdfResource
    {
        INodeParameter<string> distancefile;
        ISceneGraphNodeContainer container;

        FeralTic.DX11.Resources.DX11Texture3D distancetexture;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            //BIND interfaces
            this.container.BindInterface<ISdfResource>(this);

            //PARAMETERS BEGIN
            distancefile = container.CreateParameter("Distance File", "").SetStringType(SeldaVik.Runtime.StringType.OpenFile);
            //PARAMETERS END

            distancefile.ValueChanged += dfile_ValueChanged;
        }

        public void Dispose()
        {
            if (distancetexture != null)
                distancetexture.Dispose();
        }

        bool invalidatedistance = true;      

        void dfile_ValueChanged(object sender, EventArgs e)
        {
            invalidatedistance = true;
        }

        void nfile_ValueChanged(object sender, EventArgs e)
        {

        }


        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (invalidatedistance)
            {
                if (distancetexture != null)
                    distancetexture.Dispose();

                // Any exception from the loader leaves DistanceVolume null instead of propagating.
                // The flag is still cleared below, so the same file is not retried until the
                // parameter changes.
                try
                {
                    distancetexture = FeralTic.DX11.Resources.TextureLoader.LoadTexture3D(container.RenderDevice, distancefile.Value);
                }
                catch
                {
                    distancetexture = null;
                }

                invalidatedistance = false;
            }
        }

        public FeralTic.DX11.IDxTexture3D DistanceVolume
        {
            get { return distancetexture; }
        }
    }
}
