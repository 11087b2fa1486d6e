/*
 * Holds one collision body: its shape, its channel settings and its current and previous pose.
 * UpdatePose moves the current pose into the previous slots before storing the new one. Flags
 * merges the shape's type code with the channel bits. CollisionObjectsHostContainer reads all of
 * these to fill the buffers it sends to the solver.
 */
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class CollisionObject
    {
        ICollisionShape shape;
        CollisionChannels collisionChannels;

        Vector3 position;
        /// <summary>
        /// Pose from before the last UpdatePose call, kept beside the current one so both can be
        /// sent to the solver.
        /// </summary>
        Vector3 previousPosition;

        Quaternion rotation;
        Quaternion previousRotation;

        public ICollisionShape Shape { get { return this.shape; } }
        public Vector3 Position { get { return this.position; } }
        public Quaternion Rotation { get { return this.rotation; } }
        public Vector3 PreviousPosition { get { return this.previousPosition; } }
        public Quaternion PreviousRotation { get { return this.previousRotation; } }
        public CollisionChannels CollisionChannels { get { return this.collisionChannels; } set { this.collisionChannels = value; } }

        /// <summary>
        /// Shape type fills the low bits and Phase fills bits 24 to 31. Both are read on each
        /// access, so changes to the shape or channels show up the next time the flags are read.
        /// </summary>
        public CollisionShapeFlags Flags { get { return (CollisionShapeFlags)((int)shape.ShapeType | collisionChannels.Phase); } }

        public CollisionObject(ICollisionShape shape, Vector3 position, Quaternion rotation)
        {
            if (shape == null)
                throw new System.ArgumentNullException("shape");

            this.shape = shape;
            this.position = position;
            this.rotation = rotation;
            // Previous pose equals the current one at creation, so the first frame shows no
            // movement.
            this.previousPosition = position;
            this.previousRotation = rotation;
            this.collisionChannels = new CollisionChannels();
        }

        public void UpdatePose(Vector3 newPosition, Quaternion newRotation)
        {
            // Previous values must be copied before they are overwritten. After two calls the
            // previous pose is the first call's pose.
            this.previousRotation = this.rotation;
            this.previousPosition = this.position;
            this.position = newPosition;
            this.rotation = newRotation;
        }
    }
}
