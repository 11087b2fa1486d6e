/*
 * Builds, modifies and reads Camera objects for a node graph. Each CameraLibrary method configures
 * the single Camera held in its field and returns that same reference. The modifier methods first
 * copy inputCamera.Properties into that camera, then override a few settings. Settings a method
 * does not touch keep whatever an earlier call on the same instance left there. CameraUtils pulls
 * values out of a camera and returns fixed fallbacks when the camera is null. ControllableCamera
 * keeps one camera across calls, rebuilds it from a default on reset, and lets each collected
 * controller action mutate it in list order.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;

using BoundingFrustum = SharpDX.BoundingFrustum;

#pragma warning disable CS0618 // Type or member is obsolete


namespace SeldaVik.Library.Graphics.Scene
{
    [ServiceImporter]
    public class CameraLibrary
    {
        /// <summary>
        /// Shared by every method below and returned by reference, so a caller holding a previous
        /// result sees it change on the next evaluation of this instance.
        /// </summary>
        Camera camera = new Camera();

        #region Pose
        /// <summary>
        /// Creates a camera.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="orientation">The orientation.</param>
        /// <param name="angleType">Unit to measure with.</param>
        /// <returns>The camera.</returns>
        [Metadata("flt.library.graphics.scene.camera.positionrotation",
           "Camera",
           "Join",
            SubCategory = "Pose",
           Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraFromPose(
            [ViewportTool(ViewportToolType.Translate)][Default(new[] { 0.0f, 0.0f, -10.0f })] Vector3 position,
            [Default(new[] { 0.0f, 0.0f, 0.0f })] Vector3 orientation,
            [Default(new float[] { 0, 5, 6, 30 })] Vector4 cocFactors,
            AngleType angleType = AngleType.Gradian,
            float nearPlane = 0.01f,
            float farPlane = 1000)
        {
            camera.Position = position;
            // Each component is read in angleType units and converted to degrees; with the Gradian
            // default, an X of 100 becomes 90 degrees.
            var angleX = new AngleSingle(orientation.X, angleType);
            var angleY = new AngleSingle(orientation.Y, angleType);
            var angleZ = new AngleSingle(orientation.Z, angleType);
            // SetOrientation receives the Y angle first, then X, then Z.
            camera.SetOrientation(angleY.Degrees, angleX.Degrees, angleZ.Degrees);
            camera.NearPlane = nearPlane; 
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;
            return camera;
        }

        #endregion
        #region LookAt

        [Metadata("flt.library.graphics.scene.camera.positiontarget",
           "Camera",
           "Join",
            SubCategory = "LookAt",
           Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraPositionTarget(
            [ViewportTool(ViewportToolType.Translate)][Default(new[] { 0.0f, 0.0f, -10.0f })] Vector3 position,
            [Default(new[] { 0.0f, 0.0f, 0.0f })] Vector3 target,
            [Default(new[] { 0.0f, 1.0f, 0.0f })] Vector3 upVector,
            [Default(new float[] { 0, 5, 6, 30 })] Vector4 cocFactors,
            float nearPlane = 0.01f,
            float farPlane = 1000)
        {
            camera.Position = position;
            // Aims the camera from its just-assigned position toward target, so Position must be
            // set before this call.
            camera.SetInterest(target, upVector);
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;

            return camera;
        }

        #endregion
        #region LookDirection
        [Metadata("flt.library.graphics.scene.camera.positiondirection",
           "Camera",
           "Join",
            SubCategory = "LookDirection",
           Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraFromPositionDirection(
            [ViewportTool(ViewportToolType.Translate)][Default(new[] { 0.0f, 0.0f, -10.0f })] Vector3 position,
            [Default(new[] { 0.0f, 0.0f, 1.0f })] Vector3 direction,
            [Default(new[] { 0.0f, 1.0f, 0.0f })] Vector3 upVector,
            [Default(new float[] { 0, 5, 6, 30 })] Vector4 cocFactors,
            float nearPlane = 0.01f,
            float farPlane = 1000)
        {


            camera.Position = position;
            // Uses the position set just above, with direction and upVector fixing where the
            // camera points.
            camera.SetDirection(direction, upVector);
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;


            return camera;
        }

        #endregion

        [Metadata("flt.library.graphics.scene.camera.setviewprojection",
           "Camera",
           "FromMatrix",
           SubCategory = "",
           Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CameraMatrices(
            Matrix view,
            Matrix projection,
            float near = 0.01f,
            float far = 200)
        {

            // The near and far values travel with the custom projection; their defaults here are
            // 0.01 and 200 rather than the 1000 far plane used by the pose builders.
            camera.SetCustomProjection(projection, near, far);
            camera.SetCustomView(view);
            return camera;

        }

        [Metadata("flt.library.graphics.scene.camera.positionrotationpersp",
          "CameraPerspective",
          "Join",
           SubCategory = "Pose",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera CameraFromPosePersp(
            [ViewportTool(ViewportToolType.Translate)][Default(new[] { 0.0f, 0.0f, -10.0f })] Vector3 position,
            [Default(new[] { 0.0f, 0.0f, 0.0f })] Vector3 orientation,
            [Default(new float[] { 0, 5, 6, 30 })] Vector4 cocFactors,
            AngleType angleType = AngleType.Gradian,
            float nearPlane = 0.01f,
            float farPlane = 1000,
            float fieldOfView = 45,
            bool autoAspect = true,
            float aspectRatio = 1f)
        {
            camera.Position = position;
            var angleX = new AngleSingle(orientation.X, angleType);
            var angleY = new AngleSingle(orientation.Y, angleType);
            var angleZ = new AngleSingle(orientation.Z, angleType);
            // Same angle conversion and Y, X, Z argument order as CameraFromPose.
            camera.SetOrientation(angleY.Degrees, angleX.Degrees, angleZ.Degrees);
            camera.NearPlane = nearPlane; 
            camera.FarPlane = farPlane;
            camera.CocFactors = cocFactors;
            camera.FieldOfView = fieldOfView;
            camera.AspectRatio = aspectRatio;
            camera.AutoAspectRatio = autoAspect;
            // Set explicitly because the shared camera may still be orthographic from an earlier
            // Ortho call.
            camera.Orthographic = false;

            return camera;
        }
        [Metadata("flt.library.graphics.scene.camera.withlensshift",
          "WithLensShift",
          "Camera",
           SubCategory = "",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera Perspective(
           Camera inputCamera,            float x,float y)
        {

            // Exposed as WithLensShift; the other Perspective overload is WithPerspective. Only
            // LensShift differs from the input's properties, and the returned object is this
            // node's camera, not inputCamera.
            camera.Properties = inputCamera.Properties;
            camera.LensShift = new Vector2(x, y);
            return camera;
        }

        [Metadata("flt.library.graphics.scene.camera.makerighthanded",
         "MakeRightHanded",
         "Camera",
          SubCategory = "",
         Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera MakeRightHanded(
            Camera inputCamera)
        {

            camera.Properties = inputCamera.Properties;
            // All other settings come from inputCamera; only the handedness is forced to right.
            camera.Handedness = Handedness.Right;
            return camera;
        }

        [Metadata("flt.library.graphics.scene.camera.withperspective",
         "WithPerspective",
         "Camera",
          SubCategory = "",
         Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera Perspective(
            Camera inputCamera, 
              float fieldOfView = 45.0f,
            bool autoAspect = true,
            float aspectRatio = 1f, 
            float nearPlane = 0.1f,
            float farPlane = 1000f)
        {
          
            camera.Properties = inputCamera.Properties;
            camera.AutoAspectRatio = autoAspect;
            // Perspective is forced on, and field of view, aspect and clip planes replace the
            // input's values.
            camera.Orthographic = false;
            camera.FieldOfView = fieldOfView;
            camera.AspectRatio = aspectRatio;
            camera.NearPlane = nearPlane; 
            camera.FarPlane = farPlane;

            



            return camera;



        }

        [Metadata("flt.library.graphics.scene.camera.withcustomprojection",
          "WithCustomProjection",
          "Camera",
           SubCategory = "",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CustomProjection(
            Camera inputCamera,
            Matrix projection)
        {
            camera.Properties = inputCamera.Properties;
            // The near and far planes are fixed at 0.01 and 100 whatever the input camera used.
            camera.SetCustomProjection(projection, 0.01f, 100);
            return camera;
        }

        [Metadata("flt.library.graphics.scene.camera.withortho",
          "WithOrtho",
          "Camera",
           SubCategory = "",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera Ortho(
            Camera inputCamera,
            bool autoAspect = true,
            float width = 1f,
            float height = 1f,
            float nearPlane = 0.1f,
            float farPlane = 1000f)
        {
            camera.Properties = inputCamera.Properties;
            // Switches to orthographic; OrthoWidth and OrthoHeight supply the view extent,
            // together with the autoAspect flag.
            camera.Orthographic = true;
            camera.AutoAspectRatio = autoAspect;
            camera.OrthoWidth = width;
            camera.OrthoHeight = height;
            camera.NearPlane = nearPlane;
            camera.FarPlane = farPlane;



            return camera;
        }

        [Metadata("flt.library.graphics.scene.camera.coc",
          "CircleOfConfusion",
          "Camera",
           SubCategory = "Join",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        [ViewportDisplay]
        public Camera CocFactors(
            Camera inputCamera,
            [Default(new float[] { 0, 5, 6, 30 })] Vector4 cocFactors)
        {
            camera.Properties = inputCamera.Properties;
            // Only the circle-of-confusion factors change; everything else is copied from
            // inputCamera.
            camera.CocFactors = cocFactors;

            return camera;
        }

        [Metadata("flt.library.graphics.scene.camera.lerp",
         "InterpolateCamera",
         "Camera",
          SubCategory = "",
         Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera Lerp(
            Camera input1,
            Camera input2,
            float positionAmount,
            float rotationAmount)
        {

            // When both inputs are null, a fresh Camera is returned instead of this node's camera.
            // When only one is null, the other input is returned as is, with no copy.
            if (input1 == null && input2 == null)
            {
                return new Camera();
            }
            else if (input1 == null)
            {
                return input2;
            }
            else if (input2 == null)
            {
                return input1;
            }

            var p1 = input1.Position;
            var p2 = input2.Position;

            var r1 = input1.Properties.orientation;
            var r2 = input2.Properties.orientation;

            // SmoothStep clamps the amount to [0,1] and eases it as t*t*(3-2t) before lerping. A
            // positionAmount of 0.25 moves 15.625% of the way, while 0.5 still gives the midpoint.
            var newpos = Vector3.SmoothStep(p1, p2, positionAmount);

            // Rotation is interpolated separately from position, so the two amounts can run at
            // different rates.
            var newRot = Quaternion.Slerp(r1, r2, rotationAmount);

            // Clip planes, field of view and other settings come from input1; only position and
            // orientation are blended.
            var newCam = input1.Properties;
            newCam.position = newpos;
            newCam.orientation = newRot;
            // Clears any custom-view flag inherited from input1 so the camera's view is not taken
            // from a custom matrix.
            newCam.useCustomView = false;
            camera.Properties = newCam;

            return camera;

        }

        [Metadata("flt.library.graphics.scene.camera.reflectionPlane",
         "ReflectionPlane",
         "Camera",
          SubCategory = "",
         Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera ReflectionPlane(
            Camera input,
            Plane plane)
        {
            // A null input falls back to Camera.Default, so the result is always a reflected
            // camera.
            input = input != null 
                ? input 
                : Camera.Default;

            var reflMatrix = plane.Reflection();


            camera.Properties = input.Properties;
            // With SharpDX's row-vector convention, the reflection is applied to world points
            // before the input's view. The camera therefore sees the scene mirrored across the
            // plane, and the result is stored as a custom view.
            camera.SetCustomView(reflMatrix * input.ViewMatrix);

            return camera;


        }

        [Metadata("flt.library.graphics.scene.camera.fitrectangle",
        "FitRectangle",
        "Camera",
         SubCategory = "",
        Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public Camera FitRectangle(
           Vector3 cameraPosition,
           Vector2 screenSize,
           Vector3 objectPosition,
           Vector3 objectOrientation,
           float nearPlane = 0.01f,
           bool customFarPlane = false,
           float customFarPlaneValue = 100)
        {
            // screenSize.Y must be non-zero for a finite aspect ratio.
            camera.AspectRatio = screenSize.X / screenSize.Y;
            // objectOrientation is passed straight through as degrees, Y first, unlike the
            // builders that convert through AngleSingle.
            camera.SetOrientation(
                objectOrientation.Y,
                objectOrientation.X,
                objectOrientation.Z);           
            camera.Orthographic = false;
            camera.NearPlane = nearPlane;
            camera.Position = cameraPosition;

            //Object transform
            var pose = Pose.Default;
            pose.Position = objectPosition;
            pose.Rotation = objectOrientation;
            // T_an places the rectangle in the world, and its inverse T_na maps world points into
            // the rectangle's local space.
            Matrix T_an = pose.ToMatrix();


            Matrix T_na = Matrix.Invert(T_an);
            // d1 is the unsigned value of the plane (0,0,-1,0), transformed with T_na, evaluated
            // at the camera position. It serves as the camera-to-rectangle distance.
            float d1 =
            Math.Abs(
                Plane
                .DotCoordinate(
                  Plane.Transform(new Plane(0, 0, -1, 0), T_na),
                  cameraPosition));
            // The camera position in the rectangle's local space; its X and Y give the offset from
            // the rectangle's centre.
            Vector3 Pn = Vector3.TransformCoordinate(cameraPosition, T_na);
            float semiH = screenSize.X * 0.5f;
            float semiD1 = d1 * 0.5f;
            // Because 2*semiD1 equals d1, fov/2 is atan(1/d1), and the next line reduces to
            // atan(semiH/d1). With screenSize.X = 4 and d1 = 2, semiHP = atan(1) = 0.785 rad, fov2
            // = 1.571 rad, and the field of view is set to about 90 degrees.
            float fov = 2 * (float)Math.Atan((1 / (2 * semiD1)));
            float semiHP = (float)Math.Atan(Math.Tan(fov / 2) * semiH);
            float fov2 = 2 * semiHP;
            // 57.2958 converts radians to degrees, and the result is clamped to the range 1 to
            // 179.
            camera.FieldOfView = MathUtil.Clamp(fov2 * 57.2958f, 1f, 179);
            // The offset is measured in half-screen units: a camera 1 unit to the side of the
            // centre of a rectangle 4 wide gives a horizontal shift of 0.5.
            camera.LensShift = new Vector2(Pn.X / (screenSize.X * 0.5f), Pn.Y / (screenSize.Y * 0.5f));
            // Without a custom value, the far plane sits exactly at the rectangle's distance d1.
            camera.FarPlane = customFarPlane ? customFarPlaneValue : d1;

            return camera;
        }

    }

    [FunctionLibrary("Camera Data")]
    public static class CameraUtils
    {

        [Metadata("flt.library.graphics.scene.camera.getposition",
           "GetPosition",
           "Camera",
           SubCategory = "",
           Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Position(
            Camera input,
            out Vector3 position)
        {
            if(input == null) {
                // A null camera yields the origin rather than an error.
                position = Vector3.Zero;
                return;
            }
            position = input.Position;
        }

        [Metadata("flt.library.graphics.scene.camera.getdirection",
          "GetDirection",
          "Camera",
          SubCategory = "",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Direction(
            Camera input,
            out Vector3 direction)
        {
            if(input == null) {
                // A null camera reports +Z as its direction, unlike the other getters, which fall
                // back to zero or identity.
                direction = Vector3.UnitZ;
                return;
            }
            direction = input.Direction;

        }

        [Metadata("flt.library.graphics.scene.camera.getorientation",
        "GetOrientation",
        "Camera",
         SubCategory = "",
        Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Orientation(
            Camera input,
            out Quaternion orientation)
        {
            if(input == null) {
                orientation = Quaternion.Identity; 
                return;
            }
            orientation = input.Orientation; 
        }

        [Metadata("flt.library.graphics.scene.camera.getorientationvector",
       "GetOrientation",
       "Camera",
        SubCategory = "Vector",
       Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void OrientationVector(
            Camera input,
            out Vector3 orientation)
        {
            if(input == null) {
                orientation = Vector3.Zero; 
                return;
            }
            // Rotation is the camera's orientation expressed as a vector, the counterpart to the
            // quaternion returned by Orientation.
            orientation = input.Rotation;
        }

        [Metadata("flt.library.graphics.scene.camera.getinterest",
        "GetInterest",
        "Camera",
         SubCategory = "",
        Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Interest(
            Camera input,
            [Default(1f)] float interestDistance,
            out Vector3 direction)
        {
            if(input == null) {
                direction = Vector3.Zero; 
                return;
            }

            // The output named direction holds a point in front of the camera. Position (0,0,-10),
            // Direction (0,0,1) and interestDistance 1 give (0,0,-9).
            direction = input.Position + input.Direction * interestDistance;

        }

        [Metadata("flt.library.graphics.scene.camera.viewprojection",
        "GetViewProjection",
        "Camera",
         SubCategory = "Split",
        Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void ViewProjection(
            Camera input,
            out Matrix view,
            out Matrix projection,
            out Matrix viewProjection)
        {
            if(input == null) {
                view = Matrix.Identity;
                projection = Matrix.Identity;
                viewProjection = Matrix.Identity;
                return; 
            }

            view = input.ViewMatrix;
            projection = input.ProjectionMatrix;
            // The view matrix comes first in the product, matching SharpDX's row-vector
            // convention.
            viewProjection = view * projection;
        }

        [Metadata("flt.library.graphics.scene.camera.frustum",
        "GetBoundingFrustum",
        "Camera",
         SubCategory = "Split",
        Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void BoundingFrustum(
            Camera input,
            out BoundingFrustum frustum)
        {
            if(input == null) {
                // A null camera gets a frustum built from the identity matrix.
                frustum = new BoundingFrustum(Matrix.Identity);
                return; 
            }
            frustum = input.Frustum;

        }
        [Metadata("flt.library.graphics.scene.camera.getproperties",
          "GetCameraProperties",
          "Camera",
           SubCategory = "",
          Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Properties(
            Camera input,
            out Vector3 position,
            out Vector3 direction,
            out float fieldOfView,
            out float nearPlane,
            out float farPlane,
            out bool orthographic)
        {
            if(input == null) {
                direction = Vector3.Zero; 
                position = Vector3.Zero; 
                fieldOfView = 0; 
                nearPlane = 0; 
                farPlane = 0; 
                // The null fallback reports zeros with orthographic set to true.
                orthographic = true;
                return; 
            }
            position = input.Position;
            direction = input.Direction;
            fieldOfView = input.FieldOfView;
            nearPlane = input.NearPlane;
            farPlane = input.FarPlane;
            orthographic = input.Orthographic;
        }
    }

    [ServiceImporter]
    public class ControllableCamera
    {
        /// <summary>
        /// Persists across evaluations; until the first reset, it is a default Camera, not a copy
        /// of defaultCamera.
        /// </summary>
        Camera currentCamera = new Camera();


        [Metadata("flt.library.graphics.scene.camera.controllable",
             "ControllableCamera",
             "Camera",
              SubCategory = "Join",
             Author = "daldetro")]
        [Operator(false)]
        [ViewportDisplay]
        public Camera Controllable(Camera defaultCamera, 
            [BoolBehaviour(BoolBehaviour.Bang)]bool reset, 
            [DataCollector]IReadOnlyList<Action<Camera>> controllers)
        {

            // Reset replaces the camera with a new one built from defaultCamera's properties under
            // the name "Camera", which discards all controller changes.
            if (reset)
                currentCamera = new Camera
                    (defaultCamera.Properties, "Camera");


            // Each controller mutates the same camera in list order, so later controllers see and
            // can override earlier ones. Null entries are skipped.
            for (int i = 0; i < controllers.Count; i++)
            {
                if (controllers[i] != null)
                {
                    controllers[i].Invoke(currentCamera);
                }
            }

            // The same instance is returned on every call, so changes carry over to the next
            // evaluation.
            return currentCamera;
        }


    }



}
