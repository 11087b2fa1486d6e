/*
 * Builds and queries SharpDX 4x4 matrices as static functions, most of which take an incoming
 * matrix and return it combined with one new translation, scale or rotation. SharpDX multiplies
 * row vectors, so in A * B a point passes through A first. The methods that add one such step put
 * the new matrix on the left of transformIn, so the step acts in local space before the existing
 * transform. Every angle input is multiplied by MathUtils.Deg2Rad before reaching SharpDX, which
 * works in radians. Other functions build view and projection matrices or read a matrix apart, and
 * a second class tests 2d points against a transformed unit square or circle.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;
using System.Runtime.CompilerServices;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Transforms")]
    public static class Transforms
    {
        /// <summary>
        /// A chain started from the identity carries only the steps added after it.
        /// </summary>
        [Metadata("flt.library.maths.transforms.identity", "Identity", "Transform", Author = "Seldavik", Help = "Creates an identity matrix")]
        [Operator(false)]
        public static Matrix Identity()
        {
            return Matrix.Identity;
        }

        [Metadata("flt.library.maths.transforms.translate", "Translate", "Transform", Author = "Seldavik", Help = "Creates a translation matrix")]
        [Operator(false), Slicewise(false)]
        [Reduce("flt.library.maths.transforms.translate.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.maths.transforms.translate.closed")]
        public static Matrix Translate(
           Matrix transformIn,
           float x,
           float y,
           float z
           )
        {
            // The translation sits on the left, so the offset is applied in transformIn's local
            // space. Example: with transformIn a uniform scale by 2, x = 1 moves the origin to (2,
            // 0, 0) rather than (1, 0, 0).
            return Matrix.Translation(x, y, z) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.translatevector", "Translate", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a translation matrix from an input vector")]
        [Operator(false), Slicewise(false)]
        [Reduce("flt.library.maths.transforms.translatevector.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.maths.transforms.translatevector.closed")]
        public static Matrix TranslateVector(
            Matrix transformIn,
            [ViewportTool(ViewportToolType.Translate)]
            Vector3 XYZ
            )
        {
            // Same order as Translate, with the offset taken from one vector instead of three
            // floats.
            return Matrix.Translation(XYZ) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.scale", "Scale", "Transform", Author = "Seldavik", Help = "Creates a scale matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Scale(
            Matrix transformIn,
            float x = 1,
            float y = 1,
            float z = 1
            )
        {
            // The scale acts before transformIn, so it is about transformIn's local origin. With x
            // = y = z = 1 the result equals transformIn.
            return Matrix.Scaling(x, y, z) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.scalevector", "Scale", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Scale a translation matrix from an input vector")]
        [Operator(false), Slicewise(false)]
        public static Matrix ScaleVector(
            Matrix transformIn,
            [Name("XYZ")][Default(1f)]
            Vector3 XYZ
            )
        {
            // Per-axis scale from one vector, again placed on the left of transformIn.
            return Matrix.Scaling(XYZ) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.uniformscale", "UniformScale", "Transform", Author = "Seldavik", Help = "Creates a scale matrix from a single value")]
        [Operator(false), Slicewise(false)]
        public static Matrix UniformScale(
            Matrix transformIn,
            float scale = 1
            )
        {
            // All three axes get the same factor. With scale = 0 every point collapses onto
            // transformIn's local origin, and the result has no inverse.
            return Matrix.Scaling(scale) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotate", "Rotate", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Rotate(
           Matrix transformIn,
           float pitch,
           float yaw,
           float roll
           )
        {
            // RotationYawPitchRoll takes yaw, pitch and roll in that order, so the parameters are
            // reordered here. Yaw turns about Y, pitch about X and roll about Z, and SharpDX
            // applies roll first, then pitch, then yaw.
            return Matrix.RotationYawPitchRoll(yaw * MathUtils.Deg2Rad, pitch * MathUtils.Deg2Rad, roll * MathUtils.Deg2Rad) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotatevector", "Rotate", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix RotateVector(
            Matrix transformIn,
            Vector3 rotation
            )
        {
            // The vector maps X to pitch, Y to yaw and Z to roll, matching the parameter names of
            // Rotate.
            return Matrix.RotationYawPitchRoll(rotation.Y * MathUtils.Deg2Rad, rotation.X * MathUtils.Deg2Rad, rotation.Z * MathUtils.Deg2Rad) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotatevectorcenter", "RotateCenter", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix RotateCenter(
            Matrix transformIn,
            Vector3 rotation,
            Vector3 center
            )
        {
            // Left to right, the matrices move center to the origin, rotate, move it back, then
            // apply transformIn, so the rotation pivots about center in local space. Example: with
            // center (1, 0, 0) and a half-turn yaw, the point (1, 0, 0) stays put and the origin
            // goes to (2, 0, 0).
            return Matrix.Translation(-center) * Matrix.RotationYawPitchRoll(rotation.Y * MathUtils.Deg2Rad, rotation.X * MathUtils.Deg2Rad, rotation.Z * MathUtils.Deg2Rad) * Matrix.Translation(center) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotatex", "RotateX", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix using x axis only")]
        [Operator(false), Slicewise(false)]
        public static Matrix RotateX(
           Matrix transformIn,
           float x
           )
        {
            // Single-axis rotations like this one and RotateY and RotateZ act before transformIn,
            // like the other rotations.
            return Matrix.RotationX(x * MathUtils.Deg2Rad) * transformIn;
        }


        [Metadata("flt.library.maths.transforms.rotatey", "RotateY", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix using y axis only")]
        [Operator(false), Slicewise(false)]
        public static Matrix RotateY(
            Matrix transformIn,
            float y
            )
        {
            return Matrix.RotationY(y * MathUtils.Deg2Rad) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotatez", "RotateZ", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix using z axis only")]
        [Operator(false), Slicewise(false)]
        public static Matrix RotateZ(
            Matrix transformIn,
            float z
            )
        {
            return Matrix.RotationZ(z * MathUtils.Deg2Rad) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotationaxis", "RotationAxis", "Transform", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix RotationAxis(
            Matrix transformIn,
            float axisX = 0,
            float axisY = 1,
            float axisZ = 0,
            float a = 0
            )
        {
            // With the defaults, axis (0, 1, 0) and a = 0, the rotation is the identity and the
            // result equals transformIn.
            return Matrix.RotationAxis(new Vector3(axisX, axisY, axisZ), a * MathUtils.Deg2Rad) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotationaxisvector", "RotationAxis", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix AxisAngle(
            Matrix transformIn,
            [Default(new float[] { 0, 1, 0 })]
            Vector3 axis,
            float a
            )
        {
            // Vector form of RotationAxis: the axis arrives as one Vector3 and the angle a goes
            // through Deg2Rad.
            return Matrix.RotationAxis(axis, a * MathUtils.Deg2Rad) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.transform2d", "Transform", "2d", Author = "Seldavik", Help = "Creates a 2d transform matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Transform2d(
            Matrix transformIn,
            float translateX,
            float translateY,
            float scaleX = 1,
            float scaleY = 1,
            float rotation = 0
            )
        {
            // The order is scale, rotation about Z, translation in the XY plane, then transformIn.
            // Z is scaled by 1 and translated by 0, so depth passes through unchanged until
            // transformIn.
            return Matrix.Scaling(new Vector3(scaleX, scaleY, 1)) * Matrix.RotationZ((rotation * MathUtils.Deg2Rad) * 2) * Matrix.Translation(translateX, translateY, 0) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.transform2dvector", "Transform", "2d", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a 2d transform matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Transform2dVector(
            Matrix transformIn,
            Vector2 translate,
            [Default(new float[] { 1f,1f })]
            Vector2 scale,
            float rotation=0
            )
        {
            // Same composition as Transform2d, with translate and scale packed into Vector2
            // values.
            return Matrix.Scaling(new Vector3(scale.X, scale.Y, 1)) * Matrix.RotationZ((rotation*MathUtils.Deg2Rad)*2) * Matrix.Translation(translate.X,translate.Y,0) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.transform2drectangle", "Transform", "2d", SubCategory = "Rectangle", Author = "Seldavik", Help = "Creates a 2d transform matrix from a rectangle")]
        [Operator(false), Slicewise(false)]
        public static Matrix Transform2dRectangle(
            Matrix transformIn,
            RectangleF rectangle,
            float rotation = 0
            )
        {
            Vector2 center = rectangle.Center;
            // Scales the unit square spanning -0.5..0.5 to the rectangle's size and centres it on
            // the rectangle. Example: a rectangle at (10, 20) of size 4 x 2 has center (12, 21),
            // and the corner (0.5, 0.5) maps to (2, 1) and then to (14, 22), the far corner.
            return Matrix.Scaling(new Vector3(rectangle.Width, rectangle.Height, 1)) * Matrix.RotationZ((rotation * MathUtils.Deg2Rad) * 2) * Matrix.Translation(center.X, center.Y, 0) * transformIn;
        }

        [Metadata("flt.library.maths.transforms.transform3dvector", "Transform", "3d", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a 3d transform matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Transform3d(
            [ViewportTool(ViewportToolType.Translate)]
            Vector3 translate,
            [Default(new float[] { 1,1,1 })]
            Vector3 scale,
            Vector3 rotate
            )
        {
            // Same mapping as RotateVector: X is pitch, Y is yaw and Z is roll.
            Matrix r = Matrix.RotationYawPitchRoll(rotate.Y * MathUtils.Deg2Rad, rotate.X * MathUtils.Deg2Rad, rotate.Z * MathUtils.Deg2Rad);
            Matrix t = Matrix.Translation(translate);
            Matrix s = Matrix.Scaling(scale);

            // The object is sized and turned about its own origin before being placed at
            // translate. Unlike the chaining methods, no incoming matrix is involved.
            return s * r * t;
        }

        [Metadata("flt.library.maths.transforms.transpose", "Transpose", "Transform", Author = "Seldavik", Help = "Transposes current matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Transpose(Matrix transformIn)
        {
            // For a pure rotation the transpose equals the inverse; for any other matrix it only
            // swaps rows and columns.
            return Matrix.Transpose(transformIn);
        }

        [Metadata("flt.library.maths.transforms.invert", "Invert", "Transform", Author = "Seldavik", Help = "Inverts current matrix")]
        [Operator(false), Slicewise(false)]
        public static Matrix Invert(Matrix transformIn)
        {
            // Sending a point through transformIn and then through this result returns the point.
            // A matrix built with a zero scale has no inverse.
            return Matrix.Invert(transformIn);
        }

        [Metadata("flt.library.maths.transforms.multiply", "*", "Transform", Author = "Seldavik", Help = "")]
        [Operator(false), Slicewise(false)]
        public static Matrix Multiply(Matrix input1, Matrix input2)
        {
            // Row-vector order: input1 acts first and input2 second, so a translation times a
            // scale scales the already moved point.
            return input1 * input2;
        }

        [Metadata("flt.library.maths.transforms.lookatlhvector", "LookAtLH", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix LookAtVector(
            [ViewportTool(ViewportToolType.Translate)]
            [Default(new float[] { 0, 0, -1 })]
            Vector3 eye,
            Vector3 target,
            [Default(new float[] { 0, 1, 0 })]
            Vector3 up
            )
        {
            // Builds a left-handed view matrix that maps eye to the origin with target on the +Z
            // axis. The direction target - eye must be non-zero and must not be parallel to up.
            return Matrix.LookAtLH(eye, target, up);
        }

        [Metadata("flt.library.maths.transforms.lookatrhvector", "LookAtRH", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix LookAtVectorRH(
            [ViewportTool(ViewportToolType.Translate)]
            [Default(new float[] { 0, 0, -1 })]
            Vector3 eye,
            Vector3 target,
            [Default(new float[] { 0, 1, 0 })]
            Vector3 up
            )
        {
            // Right-handed version of LookAtVector: target ends up on the -Z axis of view space.
            return Matrix.LookAtRH(eye, target, up);
        }

        [Metadata("flt.library.maths.transforms.translationvector", "TranslationVector", "Transform", Author = "Seldavik", Help = "")]
        [Operator(false), Slicewise(false)]
        public static Vector3 TranslationVector(Matrix input)
        {
            // Reads M41, M42 and M43, which is where a matrix built by the chaining methods sends
            // the local origin.
            return input.TranslationVector;
        }

        [Metadata("flt.library.maths.transforms.reflection", "Reflection", "Transform", Author = "Seldavik", Help = "")]
        [Operator(false), Slicewise(false)]
        public static Matrix Reflection([Default(new float[]{ 0,1,0,0})]  Plane plane)
        {
            // A plane with normal (0, 1, 0) and D = 0 is the XZ plane through the origin, and
            // reflecting in it negates Y.
            return plane.Reflection();
        }

        [Metadata("flt.library.maths.transforms.center", "Center", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix Center(
            Matrix transformIn,
            Vector3 center
            )
        {
            // Builds T(-center) * transformIn * T(center), the same order as RotateCenter, so
            // transformIn pivots around center.
            Matrix CenterMatrix = Matrix.Translation(-center);
            // Because *= multiplies on the right, transformIn acts after the move to the origin.
            // Example: a uniform scale by 2 with center (1, 0, 0) keeps (1, 0, 0) fixed and sends
            // the origin to (-1, 0, 0).
            CenterMatrix *= transformIn;
            CenterMatrix *= Matrix.Translation(center);

            return CenterMatrix;
        }

        [Metadata("flt.library.maths.transforms.decompose", "Decompose", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static void Decompose(
            Matrix transformIn,
            out Vector3 translation,
            out Vector3 scale,
            out Quaternion rotation
            )
        {
            // SharpDX's Decompose yields scale, rotation and translation in that order, so the
            // outputs are passed in an order different from this method's signature. Only matrices
            // built from scale, rotation and translation split back into those inputs.
            transformIn.Decompose(out scale, out rotation, out translation);
        }

        [Metadata("flt.library.maths.transforms.getelement", "MatrixElement", "Matrix", SubCategory = "", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static float GetElement(Matrix transformIn, int index)
        {
            // SharpDX's int indexer is row-major: 0 is M11, 3 is M14, 4 is M21, and 12 to 14 hold
            // the translation.
            return transformIn[index.InfiniteModIndexer(16)];
        }


        [Metadata("flt.library.maths.transforms.ortholh", "Orthographic", "Transform", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix OtrthoLH(
            float width = 2,
            float height = 2,
            float nearPlane = 0,
            float farPlane = 1
            )
        {
            // Width and height give a view box centred on the axis. The defaults (2 x 2, depth 0
            // to 1) give M11 = M22 = M33 = 1 with no offsets, which is the identity matrix.
            return Matrix.OrthoLH(width, height, nearPlane, farPlane);
        }

        [Metadata("flt.library.maths.transforms.orthooffcenterlh", "Orthographic", "Transform", SubCategory = "OffCenter", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix OrthoLHOffCenter(
            float left = -1,
            float right = 1,
            float top = 1,
            float bottom = -1,
            float nearPlane = 0.01f,
            float farPlane = 100
            )
        {
            // This method lists top before bottom, while Matrix.OrthoOffCenterLH expects bottom
            // before top, so the arguments are reordered in the call.
            return Matrix.OrthoOffCenterLH(left, right, bottom, top, nearPlane, farPlane);
        }

        [Metadata("flt.library.maths.transforms.perspectivefovlhvector", "PerspectiveFovLH", "Transform", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix PerspectiveFovLH(
            float fov = 45,
            float aspect = 1,
            float nearPlane = 0.01f,
            float farPlane = 100
            )
        {
            // SharpDX treats fov as the vertical field of view and aspect as width over height.
            // Near must be above zero and below far.
            return Matrix.PerspectiveFovLH(fov * MathUtils.Deg2Rad, aspect, nearPlane, farPlane);
        }

        [Metadata("flt.library.maths.transforms.perspectivefovrhvector", "PerspectiveFovRH", "Transform", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix PerspectiveFovRH(
            float fov = 45,
            float aspect = 1,
            float nearPlane = 0.01f,
            float farPlane = 100
            )
        {
            // Right-handed version of PerspectiveFovLH: view space looks down -Z, so M34 is -1
            // instead of 1.
            return Matrix.PerspectiveFovRH(fov * MathUtils.Deg2Rad, aspect, nearPlane, farPlane);
        }


        [Metadata("flt.library.maths.transforms.perspoffcenter", "PerspectiveLH", "Transform", SubCategory = "OffCenter", Author = "Seldavik")]
        [Operator(false), Slicewise(false)]
        public static Matrix PerpectiveOffCenter(
            float left = -1,
            float top = 1,
            float right = 1,
            float bottom = -1,
            float relativeToDistance = 1,
            float nearPlane = 0.01f,
            float farPlane = 10
         )
        {
            // Matrix.PerspectiveOffCenterLH takes left, right, bottom, top, so this method's left,
            // top, right, bottom order is rearranged in the call.
            var mat1 = Matrix.PerspectiveOffCenterLH(left, right, bottom, top, nearPlane, farPlane);
            // Horizontal and vertical scale are multiplied by relativeToDistance / nearPlane, so
            // left, right, top and bottom lie at relativeToDistance rather than on the near plane.
            // A zero near plane divides by zero.
            var scaleFactor = relativeToDistance / nearPlane;
            // Example with the defaults: near 0.01 and relativeToDistance 1 give scaleFactor 100.
            // M11 = 2 * 0.01 / 2 = 0.01 then becomes 1, the value a ±1 extent has at distance 1.
            mat1.M11 *= scaleFactor;
            mat1.M22 *= scaleFactor;

            return mat1;
        }
    }

    /// <summary>
    /// Both tests map the point back through the inverse of transformIn into local space and
    /// compare it there with a unit shape centred on the origin, the same square that
    /// Transform2dRectangle stretches over a rectangle.
    /// </summary>
    [FunctionLibrary("Transforms.HitTests")]
    public static class TransformHitTest
    {
        [Metadata("flt.library.maths.transforms.hittest.square", "HitTest", "Transform", SubCategory = "Square", Author = "Seldavik", Help = "")]
        [Operator(false), Slicewise(false)]
        [ClosedDelegate("flt.library.maths.transforms.hittest.square.closed")]
        public static bool HitSquare(Matrix transformIn, Vector2 point)
        {
            Matrix imatrix = Matrix.Invert(transformIn);
            // TransformCoordinate treats the point as (x, y, 0, 1) and divides by w, so z is taken
            // as 0 and the result stays a 2d point.
            var testpoint = Vector2.TransformCoordinate(point, imatrix);
            // Edges count as hits. Example: with transformIn a 4 x 2 scale moved to (12, 21), the
            // point (13, 21.5) maps to (0.25, 0.25) and is inside.
            return testpoint.X >= -0.5f && testpoint.X <= 0.5f && testpoint.Y >= -0.5f && testpoint.Y <= 0.5f;
        }

        [Metadata("flt.library.maths.transforms.hittest.circle", "HitTest", "Transform", SubCategory = "Circle", Author = "Seldavik", Help = "")]
        [Operator(false), Slicewise(false)]
        [ClosedDelegate("flt.library.maths.transforms.hittest.circle.closed")]
        public static bool HitCircle(Matrix transformIn, Vector2 point)
        {
            Matrix imatrix = Matrix.Invert(transformIn);
            var testpoint = Vector2.TransformCoordinate(point, imatrix);
            var distance = Vector2.Distance(Vector2.Zero, testpoint);
            // Radius 0.5 matches the square's half-size, so the circle is inscribed in the unit
            // square. A non-uniform scale in transformIn makes it an ellipse in world space.
            return distance <= 0.5f;
        }
    }
}
