/*
 * Maps a few SharpDX math types to usable starting values instead of their all-zero defaults.
 * Matrices and quaternions get identity and Color4 gets black. BoundingBox gets a box from -1 to 1
 * on each axis, and BoundingSphere gets a sphere at the origin with radius 0.5.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Defaults.Providers
{
    public class SharpDXFriendlyDefaultProvider : IFriendlyDefaultProvider
    {
        /// <summary>
        /// Each returned function builds a new value on every call. For unsupported types the out
        /// function throws, so callers must check the return value before invoking it.
        /// </summary>
        public bool TryGetProvider(Type type, out Func<object> provideFriendlyFunc)
        {
            if (type == typeof(Matrix))
            {
                provideFriendlyFunc = () => Matrix.Identity;
                return true;
            }

            if (type == typeof(Quaternion))
            {
                provideFriendlyFunc = () => Quaternion.Identity;
                return true;
            }

            if (type == typeof(Matrix3x2))
            {
                provideFriendlyFunc = () => Matrix3x2.Identity;
                return true;
            }

            if (type == typeof(Color4))
            {
                provideFriendlyFunc = () => Color4.Black;
                return true;
            }

            if (type == typeof(BoundingBox))
            {
                provideFriendlyFunc = () => new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
                return true;
            }

            if (type == typeof(BoundingSphere))
            {
                provideFriendlyFunc = () => new BoundingSphere(Vector3.Zero, 0.5f);
                return true;
            }
            else
            {
                provideFriendlyFunc = () => throw new InvalidOperationException("type not supported");
                return false;
            }
        }
    }
}
