/*
 * Calibrates a camera from matched world and image points through functions of a native
 * OpenCV-based library, and turns the result into SharpDX View and Projection matrices. Both
 * Calibrate methods negate Y and Z of the world points, pin the arrays and call native code. They
 * then copy the returned 3x3 rotation and translation into a view matrix and the 3x3 intrinsic
 * matrix into a projection. SensorSize, Near and Far must be set before calling, because they give
 * the image size, the pixel-to-clip mapping and the depth range. View and Projection change only
 * when the native call returns 0.
 */
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths
{
    // For calibrating camera using OpenCV.
    public class CameraCalibration
    {
        /// <summary>
        /// Sequential layout keeps these structs in the field order the native side reads. The two
        /// pointers refer to pinned managed arrays and are valid only inside the fixed blocks that
        /// set them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct calibrate_camera_settings
        {
            public unsafe void* world_points; // vector<Vec3d>
            public unsafe void* projected_points; // vector<Vec2d>

            public Int32 points_count;

            public Int32 flags;
            public Int32 image_width;
            public Int32 image_height;
            public Int32 num_iter;
        };
        [StructLayout(LayoutKind.Sequential)]
        public struct camera_intrinsics
        {
            /// <summary>
            /// A row-major 3x3 intrinsic matrix: indices 0 and 4 hold the focal lengths, 2 and 5
            /// hold the principal point, and 8 holds 1.
            /// </summary>
            public Matrix3x3 camera_matrix;
        };
        [StructLayout(LayoutKind.Sequential)]
        public struct camera_pose
        {
            public Vector3 translation;
            public Matrix3x3 rotation_matrix;
        };

        /// <summary>
        /// Returns a status code and four native-allocated buffers (camera matrix, distortion,
        /// translation, rotation). The caller reads these buffers as floats and must release them
        /// with FreeMemory.
        /// </summary>
        [DllImport("OCV_CalibrationUtils", EntryPoint = "CalibrateCamera")]
        static extern unsafe Int32 CalibrateCamera(void* imgPts, void* objPts,
            Int32 pointCount, Int32 w, Int32 h, Int32 flags, out IntPtr mat, out IntPtr dist,
            out IntPtr t, out IntPtr r);
        [DllImport("OCV_CalibrationUtils", EntryPoint = "CalibrateCamera2")]
        static extern unsafe Int32 CalibrateCamera2(
            CameraCalibration.calibrate_camera_settings* p_settings,
            CameraCalibration.camera_intrinsics* p_intrinsics,
            CameraCalibration.camera_pose* p_pose);
        [DllImport("OCV_CalibrationUtils", EntryPoint = "CalibratePNP")]
        static extern unsafe Int32 CalibratePNP(
            CameraCalibration.calibrate_camera_settings* p_settings,
            CameraCalibration.camera_intrinsics* p_intrinsics,
            CameraCalibration.camera_pose* p_pose);

        [DllImport("OCV_CalibrationUtils", EntryPoint = "FreeMemory")]
        static extern Int32 FreeMemory(IntPtr ptr);

        /// <summary>
        /// Defaults to a 1024x768 image and a depth range of 0.2 to 100.
        /// </summary>
        public CameraCalibration()
        {
            SensorSize = new Vector2(1024, 768);
            Near = 0.2f;
            Far = 100;
        }

        public Vector2 SensorSize { get; set; }
        public float Near { get; set; }
        public float Far { get; set; }

        public Matrix View { get; private set; }
        public Matrix Projection { get; private set; }

        /// <summary>
        /// imagePoints and worldPoints must each have at least pointsCount entries. A non-zero
        /// return code of the native call gives false.
        /// </summary>
        public unsafe bool Calibrate(Vector3[] worldPoints, Vector2[] imagePoints, int pointsCount)
        {
            // Minimum 3 points
            if (pointsCount < 3) return false;

            // ObjectPoints returns a new array, so the caller's worldPoints keep their original
            // signs.
            Vector3[] temp = ObjectPoints(worldPoints);
            // &imagePoints[0] throws IndexOutOfRangeException for an empty array. Pinning keeps
            // the GC from moving the arrays while native code reads them.
            fixed (Vector2* ipts = &imagePoints[0])
            {
                fixed (Vector3* opts = &temp[0])
                {
                    Int32 width = (Int32)SensorSize.X;
                    Int32 height = (Int32)SensorSize.Y;
                    // Flags 0 and the sensor size are passed straight through. On a non-zero
                    // status the method returns before View or Projection are set.
                    Int32 err = CalibrateCamera(ipts, opts, pointsCount, width, height, 0, out var ptr_mat, out var ptr_dist, out var ptr_t, out var ptr_r);
                    if (err != 0) return false;
                    // The translation arrives as three floats and goes in the fourth row, which is
                    // where SharpDX's row-vector matrices keep it.
                    float* ptr = (float*)ptr_t;
                    var view = Matrix.Identity;
                    view.M41 = ptr[0];
                    view.M42 = ptr[1];
                    view.M43 = ptr[2];
                    float* ptr1 = (float*)ptr_r;
                    // The nine rotation floats are read row by row and written down columns. This
                    // transpose turns the native column-vector rotation into SharpDX's row-vector
                    // form.
                    view.M11 = ptr1[0];
                    view.M21 = ptr1[1];
                    view.M31 = ptr1[2];
                    view.M12 = ptr1[3];
                    view.M22 = ptr1[4];
                    view.M32 = ptr1[5];
                    view.M13 = ptr1[6];
                    view.M23 = ptr1[7];
                    view.M33 = ptr1[8];
                    View = ToDirectX(view);
                    // The intrinsic matrix is transposed the same way. M34 = 1 and M44 = 0 make
                    // the output w equal camera-space z, so the divide by w performs the
                    // perspective divide.
                    float* ptr2 = (float*)ptr_mat;
                    Matrix proj = Matrix.Identity;
                    proj.M11 = ptr2[0];
                    proj.M21 = ptr2[1];
                    proj.M31 = ptr2[2];
                    proj.M12 = ptr2[3];
                    proj.M22 = ptr2[4];
                    proj.M32 = ptr2[5];
                    proj.M13 = ptr2[6];
                    proj.M23 = ptr2[7];
                    proj.M33 = ptr2[8];
                    proj.M34 = 1;
                    proj.M44 = 0;

                    // Now update near/far
                    float w = 2.0f / (float)SensorSize.X;
                    // Scaling by 2/size and then translating by (-1, 1) maps pixel coordinates to
                    // clip range after the divide: with a 1024-wide sensor, x = 512 lands at 0 and
                    // x = 1024 at 1.
                    float h = 2.0f / (float)SensorSize.Y;

                    Matrix t1 = Matrix.Translation(-1.0f, 1.0f, 0.0f); // translate
                    Matrix s1 = Matrix.Scaling(w, -h, 1.0f); // scale
                    // flip1 negates Y again, so the net y becomes 2y/height - 1: pixel row 0 maps
                    // to -1 and the last row maps to 1.
                    Matrix flip1 = Matrix.Scaling(1, -1.0f, 1); // flip
                    // s1 * t1 applies the scale before the translation, matching SharpDX's
                    // row-vector order.
                    t1 = s1 * t1;
                    var nocs_camera_matrix = proj * t1 * flip1;

                    // Update projection matrix with the near and far planes
                    float near = this.Near;
                    float far = this.Far;
                    // Overwrites the depth terms so that, after the divide, z = near maps to 0 and
                    // z = far maps to 1. Near 0.2 and far 100 give m33 ≈ 1.002 and m43 ≈ -0.2004.
                    // Near equal to Far divides by zero.
                    float m33 = far / (far - near);
                    float m43 = -m33 * near;
                    nocs_camera_matrix.M33 = m33;
                    nocs_camera_matrix.M43 = m43;


                    Projection = nocs_camera_matrix;

                    // The native buffers are released only after every value has been copied into
                    // managed matrices.
                    FreeMemory(ptr_mat);
                    FreeMemory(ptr_dist);
                    FreeMemory(ptr_t);
                    FreeMemory(ptr_r);
                }
            }

            return true;
        }

        public unsafe bool Calibrate2(Vector3[] worldPoints, Vector2[] imagePoints, int pointsCount, float fx, float fy, float cx, float cy, bool PNP)
        {
            // Minimum 3 points
            if (pointsCount < 3) return false;

            // The native call receives pointers to these three locals, and the values read back
            // from them afterwards become View and Projection.
            var _calibrate_camera_settings = new calibrate_camera_settings();
            var _camera_pose = new camera_pose();
            var _camera_intrinsics = new camera_intrinsics();

            // Initial camera matrix
            _camera_intrinsics.camera_matrix[0] = fx;
            // Indices follow row-major order: [0] is (0,0), [2] is (0,2), [4] is (1,1), [5] is
            // (1,2) and [8] is (2,2). All other entries stay 0.
            _camera_intrinsics.camera_matrix[2] = cx;
            _camera_intrinsics.camera_matrix[4] = fy;
            _camera_intrinsics.camera_matrix[5] = cy;
            _camera_intrinsics.camera_matrix[8] = 1.0f;

            Vector3[] temp = ObjectPoints(worldPoints);

            fixed (Vector2* ipts = &imagePoints[0])
            {
                fixed (Vector3* opts = &temp[0])
                {
                    // The flags of -1 and the 30 iterations are passed unchanged to the native
                    // side.
                    _calibrate_camera_settings.flags = -1;
                    _calibrate_camera_settings.image_width = (Int32)SensorSize.X;
                    _calibrate_camera_settings.image_height = (Int32)SensorSize.Y;
                    _calibrate_camera_settings.points_count = pointsCount;
                    _calibrate_camera_settings.world_points = opts;
                    _calibrate_camera_settings.projected_points = ipts;
                    _calibrate_camera_settings.num_iter = 30;
                    // Each native entry point takes the same three pointers, and a non-zero return
                    // exits before View or Projection change. The calls must stay inside the fixed
                    // blocks because the settings hold raw pointers to the pinned arrays.
                    if (PNP)
                    {
                        if (CalibrateCamera2(&_calibrate_camera_settings, &_camera_intrinsics, &_camera_pose) != 0) return false;
                    }
                    else
                    {
                        if (CalibratePNP(&_calibrate_camera_settings, &_camera_intrinsics, &_camera_pose) != 0) return false;
                    }
                }
            }

            // Update view matrix
            var view = Matrix.Identity;
            // Same transpose as in Calibrate: the pose translation goes to the fourth row, and the
            // rotation rows become columns.
            view.M41 = _camera_pose.translation.X;
            view.M42 = _camera_pose.translation.Y;
            view.M43 = _camera_pose.translation.Z;
            view.M11 = _camera_pose.rotation_matrix[0];
            view.M21 = _camera_pose.rotation_matrix[1];
            view.M31 = _camera_pose.rotation_matrix[2];
            view.M12 = _camera_pose.rotation_matrix[3];
            view.M22 = _camera_pose.rotation_matrix[4];
            view.M32 = _camera_pose.rotation_matrix[5];
            view.M13 = _camera_pose.rotation_matrix[6];
            view.M23 = _camera_pose.rotation_matrix[7];
            view.M33 = _camera_pose.rotation_matrix[8];

            View = ToDirectX(view);

            // First, construct camera projection matrix
            var proj = Matrix.Identity;
            // From here the projection is built exactly as in Calibrate, using the intrinsics read
            // back from the native call.
            proj.M11 = _camera_intrinsics.camera_matrix[0];
            proj.M21 = _camera_intrinsics.camera_matrix[1];
            proj.M31 = _camera_intrinsics.camera_matrix[2];
            proj.M12 = _camera_intrinsics.camera_matrix[3];
            proj.M22 = _camera_intrinsics.camera_matrix[4];
            proj.M32 = _camera_intrinsics.camera_matrix[5];
            proj.M13 = _camera_intrinsics.camera_matrix[6];
            proj.M23 = _camera_intrinsics.camera_matrix[7];
            proj.M33 = _camera_intrinsics.camera_matrix[8];
            proj.M34 = 1;
            proj.M44 = 0;
            // Now update near/far
            float w = 2.0f / (float)SensorSize.X;
            float h = 2.0f / (float)SensorSize.Y;

            Matrix t1 = Matrix.Translation(-1.0f, 1.0f, 0.0f); // translate
            Matrix s1 = Matrix.Scaling(w, -h, 1.0f); // scale
            Matrix flip1 = Matrix.Scaling(1, -1.0f, 1); // flip
            t1 = s1 * t1;
            var nocs_camera_matrix = proj * t1 * flip1;

            // Update projection matrix with the near and far planes
            float near = Near;
            float far = Far;
            float m33 = far / (far - near);
            float m43 = -m33 * near;
            nocs_camera_matrix.M33 = m33;
            nocs_camera_matrix.M43 = m43;


            Projection = nocs_camera_matrix;

            return true;
        }

        // OpenCV gives a right-handed coordinate system, we need to convert it into left
        private static Matrix ToDirectX(Matrix OpenCVMatrix)
        {
            // Pre-multiplying negates Y and Z of each incoming world point before the pose is
            // applied. This is the same flip ObjectPoints made to the points the pose was
            // estimated from.
            return Matrix.Scaling(1, -1, -1) * OpenCVMatrix;
        }
        private static Vector3[] ObjectPoints(Vector3[] input)
        {
            // Copies each point with Y and Z negated; X is unchanged and the length matches the
            // input.
            Vector3[] points = new Vector3[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                points[i].X = input[i].X;
                points[i].Y = -input[i].Y;
                points[i].Z = -input[i].Z;
            }
            return points;
        }
    }
}
