/*
 * Builds one transform matrix per position from three spreads generated independently. Positions
 * are either uniform random in 3D or Poisson disc points on the XZ plane with random heights.
 * Rotations are random and in degrees, and scales are random either per axis or uniformly. Each
 * matrix combines scale, rotation and translation and can be transposed. All four spreads are
 * fields reused across calls.
 */
using System;
using SharpDX;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Collections.Generators
{
    [ServiceImporter]
    public class TransformGenerators3d
    {
        /// <summary>
        /// Returned to the caller and rebuilt in place on every call; the other three spreads are
        /// working buffers read by the same slot index.
        /// </summary>
        Spread<Matrix> data = new Spread<Matrix>();
        Spread<Vector3> position = new Spread<Vector3>();
        Spread<Vector3> rotation = new Spread<Vector3>();
        Spread<Vector3> scaling = new Spread<Vector3>();

        [Metadata("flt.library.collections.generators.distributor3d", "Distributor3d", "Generators", SubCategory = "", Author = "nodesmith", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Spread<Matrix> Generate(
            // basic
            [Default(1)] int elementCount,
            int positionSeed,
            Vector3 positionOffset,
            [Default(1f)] Vector3 randomPositionWidth,
            Distribution positionDistribution,
            // disc
            DiscKind discDistribution,
            [Default(1f)] float discRadius,
            [Default(1f)] float discMinimumDistance,
            int discYCount,
            int discYSeed,
            [Default(1)] int rotationCount,
            int rotationSeed, Vector3 randomRotationOffset, Vector3 randomRotationWidth,
            [Default(1)] int scaleCount,
            ScaleRandomizeMode scaleRandomizeMode,
            int scaleSeed, Vector3 scaleWidth, Vector3 scaleOffset,

            bool transpose = true
            )
        {
            // position

            if (positionDistribution == Distribution.Random)
            {
                position.SliceCount = elementCount;
                RandomGenerator.GenerateVector3(positionOffset, randomPositionWidth, positionSeed, position.Buffer, 0, position.SliceCount);

            }
            else // disc
            {
                // The disc branch samples a circle centred on the offset's X and Z, with no
                // modulation function; elementCount is not used here.
                Random random = new Random(positionSeed);
                var poisson = PoissonDiscGenerator
                    .SampleCircle(new Vector2(positionOffset.X, positionOffset.Z), discRadius, discMinimumDistance, null, random);
                
                int resize = discYCount;
                // discYCount limits how many disc points are kept. For 50 samples, discYCount 20
                // keeps 20, while 0 or any value above 50 keeps all 50.
                if (resize == 0 || resize > poisson.Count)
                {
                    resize = poisson.Count;
                }

                // One height is generated per kept point from discYSeed, with
                // randomPositionWidth.Y and positionOffset.Y passed through.
                float[] randomheight = RandomGenerator.GenerateFloat(resize, discYSeed, randomPositionWidth.Y, positionOffset.Y);

                Spread<Vector2> spreadXZ = new Spread<Vector2>(poisson);
                Spread<float> spreadY = new Spread<float>(randomheight);

                position.SliceCount = resize;

                for (int i = 0; i < position.SliceCount; i++)
                {
                    // The sample's X becomes world X, its Y becomes world Z, and the generated
                    // height becomes world Y.
                    position[i] = new Vector3(spreadXZ[i].X, spreadY[i], spreadXZ[i].Y);
                }
            }

            // Rotation and scale counts are set separately from the position count; the matrix
            // loop reads them at each position index.
            rotation.SliceCount = rotationCount;
            RandomGenerator.GenerateVector3(randomRotationOffset, randomRotationWidth, rotationSeed, rotation.Buffer, 0, rotation.SliceCount);

            scaling.SliceCount = scaleCount;
            if (scaleRandomizeMode == ScaleRandomizeMode.PerAxis)
            {
                RandomGenerator.GenerateVector3(scaleOffset, scaleWidth, scaleSeed, scaling.Buffer, 0, scaling.SliceCount);
            }
            else // uniform
            {
                // Uniform mode still generates three components per slot, then copies X into all
                // three axes.
                RandomGenerator.GenerateVector3(scaleOffset, scaleWidth, scaleSeed, scaling.Buffer, 0, scaling.SliceCount);// x = y = z
                for (int i = 0; i < scaling.SliceCount; i++)
                {
                    scaling[i] = new Vector3(scaling[i].X);
                }
            }


            // The output size follows only the position count.
            data.SliceCount = position.SliceCount;

            for (int i = 0; i < data.SliceCount; i++)
            {
                // convert degrees to radians
                var rotationMatrix = Matrix.RotationYawPitchRoll(rotation[i].Y * 0.0174533f, rotation[i].X * 0.0174533f, rotation[i].Z * 0.0174533f);
                var translationMatrix = Matrix.Translation(position[i]);
                var scalingMatrix = Matrix.Scaling(scaling[i]);
                // Yaw comes from the Y rotation, pitch from X and roll from Z. In SharpDX's
                // row-vector convention this product applies scale, then rotation, then
                // translation.
                data[i] = scalingMatrix * rotationMatrix * translationMatrix;

                if (transpose)
                {
                    // Transposing swaps rows and columns, which moves the translation from the
                    // bottom row into the last column.
                    data[i] = Matrix.Transpose(data[i]);
                }
            }

            return data;
        }

        public enum DiscKind
        {
            Circle,
            Rectangle
        }

        public enum Distribution
        {
            Random,
            Disc
        }

        public enum ScaleRandomizeMode
        {
            Uniform,
            PerAxis
        }
    }

}
