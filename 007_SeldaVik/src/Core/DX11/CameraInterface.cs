using SeldaVik.DX11.SceneGraph;
using EvveTo;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.Core.DX11
{
    /// <summary>
    /// Snapshot of camera matrices with precomputed inverses. Values only change through Update.
    /// </summary>
    public class CameraInterface : ICameraObject
    {
         
        ///<summary>
        ///Defines the nearplane of the camera
        ///</summary>
        public float NearPlane
        {
            get;
            private set;
        }

        ///<summary>
        ///Defines the far plane of the camera
        ///</summary>
        public float FarPlane
        {
            get;
            private set;
        }


        ///<summary>
        ///Defines the View Matrix of the Camera
        ///</summary>
        public SharpDX.Matrix View
        {
            get;
            private set;
        }

        ///<summary>
        ///Defines the Projection matrix of the Camera
        ///</summary>
        public SharpDX.Matrix Projection
        {
            get;
            private set;
        }

        ///<summary>
        ///Camera ViewProjection
        ///</summary>
        public SharpDX.Matrix ViewProjection
        {
            get;
            private set;
        }

        ///<summary>
        ///Inverse View
        ///</summary>
        public SharpDX.Matrix InverseView
        {
            get;
            private set;
        }


        ///<summary>
        ///Inverse Projection
        ///</summary>
        public SharpDX.Matrix InverseProjection
        {
            get;
            private set;
        }


        ///<summary>
        ///Inverse ViewProjection
        ///</summary>
        public SharpDX.Matrix InverseViewProjection
        {
            get;
            private set;
        }

        public CameraInterface() { 
        }
 

        public  CameraInterface(CameraSettings cam)
        {
            Update(cam);
        }


        /// <summary>
        /// The inverses are computed once per update so readers don't invert again on every access.
        /// A singular matrix would yield a non-invertible result.
        /// </summary>
        public void Update(CameraSettings cam)
        {
            this.NearPlane = cam.Near;
            this.FarPlane = cam.Far;
            this.View = cam.View;
            this.Projection = cam.Projection;
            this.ViewProjection = cam.ViewProjection;
            this.InverseView = SharpDX.Matrix.Invert(cam.View);
            this.InverseProjection = SharpDX.Matrix.Invert(cam.Projection);
            // This inverts the supplied ViewProjection directly and does not combine the two
            // separate inverses.
            this.InverseViewProjection = SharpDX.Matrix.Invert(cam.ViewProjection);
        }
 
    }
}
