/*
 * Keeps a fixed-capacity list of collision objects and mirrors them into six Flex host buffers:
 * geometry, position, rotation, previous position, previous rotation and flags. Objects are added
 * or removed only in the managed list. UpdateHostBuffers copies the list into the buffers in list
 * order, so an object's list index is its slot in every buffer. SendToSolver then passes the
 * buffer pointers and the list count to NvFlexSetShapes. The buffers are created in the
 * constructor and belong to a disposable group that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Core.Lifetime;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public class CollisionObjectsHostContainer : IDisposable
    {
        /// <summary>
        /// Fixed for the container's life; every buffer holds exactly this many elements and the
        /// list never grows past it.
        /// </summary>
        private int capacity;
        private List<CollisionObject> collisionObjects;

        private FlexHostBuffer geometryBuffer;
        private FlexHostBuffer positionBuffer;
        /// <summary>
        /// Rotation buffers use Vector4 because a Quaternion is four floats of the same size.
        /// </summary>
        private FlexHostBuffer rotationBuffer;
        private FlexHostBuffer previousPositionBuffer;
        private FlexHostBuffer previousRotationBuffer;
        /// <summary>
        /// One int per object, holding CollisionObject.Flags.
        /// </summary>
        private FlexHostBuffer flagsBuffer;

        private DisposableGroup disposables = new DisposableGroup();

        public CollisionObjectsHostContainer(FlexLibrary library, int capacity)
        {
            this.capacity = capacity;
            this.collisionObjects = new List<CollisionObject>(capacity);
            this.geometryBuffer = FlexHostBuffer.Create<CollisionGeometry>(library, capacity).AddToDisposableGroup(disposables);
            this.positionBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            this.rotationBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            this.previousPositionBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            this.previousRotationBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            this.flagsBuffer = FlexHostBuffer.Create<int>(library, capacity).AddToDisposableGroup(disposables);
        }

        public void AddCollisionObject(CollisionObject collisionObject)
        {
            // The full check comes before the duplicate check, so adding an object that is already
            // present still throws when the container is full.
            if (this.collisionObjects.Count == this.capacity)
                throw new System.InvalidOperationException("Buffer is full");

            // Duplicates are ignored, so each object takes at most one slot.
            if (!this.collisionObjects.Contains(collisionObject))
                this.collisionObjects.Add(collisionObject);
        }

        /// <summary>
        /// Changes only the managed list. The host buffers keep their old contents until the next
        /// UpdateHostBuffers.
        /// </summary>
        public void Clear()
        {
            this.collisionObjects.Clear();
        }

        /// <summary>
        /// List.Remove shifts later objects down one index, so their buffer slots change at the
        /// next update.
        /// </summary>
        public void RemoveCollisionObject(CollisionObject collisionObject)
        {
            this.collisionObjects.Remove(collisionObject);
        }

        public bool Contains(CollisionObject collisionObject)
        {
            return this.collisionObjects.Contains(collisionObject);
        }

        /// <summary>
        /// With update false the buffers are sent as last written, but the count is read from the
        /// current list. Use false only when nothing changed since the last UpdateHostBuffers.
        /// </summary>
        public void SendToSolver(Solver solver, bool update = true)
        {
            if (update)
                this.UpdateHostBuffers();

            // The count passed here tells the solver how many leading entries of each buffer to
            // read; entries past it are ignored.
            FlexImports.NvFlexSetShapes(
                solver.NativePointer,
                this.geometryBuffer.NativePointer,
                this.positionBuffer.NativePointer,
                this.rotationBuffer.NativePointer,
                this.previousPositionBuffer.NativePointer,
                this.previousRotationBuffer.NativePointer,
                this.flagsBuffer.NativePointer,
                this.collisionObjects.Count
            );
        }

        /// <summary>
        /// All six buffers are mapped before the loop and unmapped after it. The streams write in
        /// lockstep, so entry i in every buffer belongs to the same object.
        /// </summary>
        public void UpdateHostBuffers()
        {
            DataStream geometryBufferStream = geometryBuffer.Map();
            DataStream positionBufferStream = positionBuffer.Map();
            DataStream previousPositionBufferStream = previousPositionBuffer.Map();
            DataStream rotationBufferStream = rotationBuffer.Map();
            DataStream previousRotationBufferStream = previousRotationBuffer.Map();
            DataStream flagsBufferStream = flagsBuffer.Map();

            for (int i = 0; i < this.collisionObjects.Count; ++i)
            {
                CollisionObject collisionObject = this.collisionObjects[i];
                geometryBufferStream.Write<CollisionGeometry>(collisionObject.Shape.Geometry);
                // Each position is padded with w = 1 so it fills a Vector4 slot and the next write
                // lands on the next element.
                positionBufferStream.Write<Vector3>(collisionObject.Position); positionBufferStream.Write<float>(1.0f);
                previousPositionBufferStream.Write<Vector3>(collisionObject.PreviousPosition); previousPositionBufferStream.Write<float>(1.0f);
                rotationBufferStream.Write<Quaternion>(collisionObject.Rotation);
                previousRotationBufferStream.Write<Quaternion>(collisionObject.PreviousRotation);
                // Flags is read here, so channel or shape changes made since the last update are
                // picked up now.
                flagsBufferStream.Write<int>((int)collisionObject.Flags);
            }

            this.geometryBuffer.Unmap();
            this.positionBuffer.Unmap();
            this.previousPositionBuffer.Unmap();
            this.rotationBuffer.Unmap();
            this.previousRotationBuffer.Unmap();
            this.flagsBuffer.Unmap();
        }

        public void Dispose()
        {
            disposables.Dispose();
        }
    }
}
