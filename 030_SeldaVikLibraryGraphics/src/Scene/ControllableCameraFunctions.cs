/*
 * Builds camera controllers as Action<Camera> delegates. Each factory captures its arguments and
 * returns a closure that changes a camera when invoked later, and the closure does nothing if its
 * enabled flag was false. Aggregate combines controllers into one that runs them in list order on
 * the same camera, so their effects compose, and order matters where a mode overwrites or
 * multiplies. Arguments are fixed when a controller is created, so changing them needs a new
 * controller.
 */
namespace SeldaVik.Library.Graphics.Scene
{
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Runtime;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using System;
    using System.Collections.Generic;

    [FunctionLibrary("Camera Actions")]
    public static class ControllableCameraFunctions
    {
        /// <summary>
        /// Selects how a value is applied: Absolute replaces the camera property, Increment adds to
        /// it and Factor multiplies it.
        /// </summary>
        public enum ControlMode
        {
            Absolute,
            Increment,
            Factor
        }

        [Metadata("flt.library.graphics.scene.camera.moveforward", "MoveForward", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> MoveForward(bool enabled = true, float speed = 1.0f, float amount = 0.1f)
        {
            // The step is amount times speed along the camera's direction, so the defaults move
            // 0.1 per invocation; MoveBackward below uses the negated step.
            return (c) =>
            {
                if (enabled)
                {
                    c.MoveTowardsDirection(amount * speed);
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.movebackward", "MoveBackward", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> MoveBackward(bool enabled = true, float speed = 1.0f, float amount = 0.1f)
        {
            return (c) =>
            {
                if (enabled)
                {
                    c.MoveTowardsDirection(-amount * speed);
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveleft", "MoveLeft", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> MoveLeft(bool enabled = true, float speed = 1.0f, float amount = 0.1f)
        {
            return (c) =>
            {
                if (enabled)
                {
                    // Left is a negative strafe and MoveRight is a positive one, each by amount
                    // times speed.
                    c.Strafe(-amount * speed);
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveright", "MoveRight", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> MoveRight(bool enabled = true, float speed = 1.0f, float amount = 0.1f)
        {
            return (c) =>
            {
                if (enabled)
                {
                    c.Strafe(amount * speed);
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveup", "MoveUp", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> MoveUp(bool enabled = true, float speed = 1.0f, float amount = 0.1f)
        {
            return (c) =>
            {
                if (enabled)
                {
                    // A negative amount or speed moves the camera downwards instead.
                    c.MoveUpwards(amount * speed);
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.moveaxis", "MoveAxis", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> MoveAxis(bool enabled, Vector3 amount, bool useDirection, float speed = 1.0f)
        {
            return (c) =>
            {
                if (enabled)
                {
                    if (useDirection)
                    {
                        // SharpDX multiplies a Vector3 by a Vector3 per component. Direction (0,
                        // 0, 1) with amount (1, 1, 2) and speed 1 moves the camera by (0, 0, 2).
                        c.Position += c.Direction * amount * speed;
                    }
                    else
                    {
                        // Without useDirection, amount is a world-space offset scaled by speed.
                        c.Position += amount * speed;
                    }
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.orientation", "Orientation", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> ShiftOrientation([Default(true)] bool enabled, Vector3 amount, ControlMode controlMode = ControlMode.Increment)
        {
            return (c) =>
            {
                if (enabled)
                {
                    // Amounts are read as radians; the angle structs let the relative branch
                    // re-express them in degrees.
                    AngleSingle x = new AngleSingle(amount.X, AngleType.Radian);
                    AngleSingle y = new AngleSingle(amount.Y, AngleType.Radian);
                    AngleSingle z = new AngleSingle(amount.Z, AngleType.Radian);

                    if(controlMode == ControlMode.Absolute)
                    {
                        // Absolute mode maps Y to yaw, X to pitch and Z to roll, and replaces the
                        // orientation outright.
                        c.Orientation = Quaternion.RotationYawPitchRoll(y.Radians, x.Radians, z.Radians);
                    }
                    else
                    {
                        // Both Increment and Factor reach this branch and add rather than
                        // multiply. The amounts are converted to degrees and added to the camera's
                        // Rotation, then SetOrientation rebuilds the orientation in the same yaw,
                        // pitch, roll order. An amount of (0, π/2, 0) turns the yaw by 90.
                        Vector3 rot = c.Rotation;
                        rot.X += x.Degrees;
                        rot.Y += y.Degrees;
                        rot.Z += z.Degrees;

                        c.SetOrientation(rot.Y, rot.X, rot.Z);
                    }
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.zoom", "Zoom", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> Zoom(bool enabled = true, float fieldOfView = 0.0f, ControlMode controlMode = ControlMode.Increment)
        {
            return (c) =>
            {
                if (enabled)
                {
                    // Absolute sets the field of view, Increment adds fieldOfView to it and Factor
                    // multiplies by it. In Factor mode, 1 leaves the field of view unchanged and
                    // 0.5 halves it.
                    if (controlMode == ControlMode.Absolute)
                    {
                        c.FieldOfView = fieldOfView;
                    }
                    else if (controlMode == ControlMode.Increment)
                    {
                        c.FieldOfView += fieldOfView;
                    }
                    else
                    {
                        c.FieldOfView *= fieldOfView;
                    }
                }
            };
        }

        [Metadata("flt.library.graphics.scene.camera.lensshift", "LensShift", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> LensShift
            ([Default(true)] bool enabled, Vector2 lensShift, ControlMode controlMode = ControlMode.Increment) 
        {
            return (c) =>
            {
                if (enabled)
                {
                    if (controlMode == ControlMode.Absolute)
                    {
                        c.LensShift = lensShift;
                    }
                    else if (controlMode == ControlMode.Increment)
                    {
                        c.LensShift += lensShift;
                    }
                    else
                    {
                        // Factor multiplies the two shift components separately: (0.2, 0.4) times
                        // (2, 0.5) gives (0.4, 0.2).
                        c.LensShift *= lensShift;
                    }
                }
            };
        }



        [Metadata("flt.library.graphics.scene.camera.fitboundingbox", "FitBoundingBox", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        public static Action<Camera> FitBoundingBox([Default(true)] bool enabled, BoundingBox boundingBox)
        {
            return (c) =>
            {
                if (enabled)
                {
                    // The camera does the fitting itself; this controller only gates the call with
                    // enabled.
                    c.FitBoundingBox(boundingBox);
                }
            };
        }


        [Metadata("flt.library.graphics.scene.camera.aggregate", "AggregateControllers", "Camera", SubCategory = "Controller", Author = "daldetro")]
        [Operator(false)]
        [Slicewise(false)]
        public static Action<Camera> Aggregate
            ([DataCollector]
             IReadOnlyList<Action<Camera>> controllers)
        {
            return (c) =>
            {
                // Controllers run in index order on the same camera, so later ones see the changes
                // made by earlier ones; null entries are skipped by ?.Invoke.
                for (int i = 0; i < controllers.Count; i++)
                {
                    controllers[i]?.Invoke(c);
                }
            };
        }
    }
}
