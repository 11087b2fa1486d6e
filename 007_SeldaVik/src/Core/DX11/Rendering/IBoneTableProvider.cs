/*
 * Lists active skeleton IDs and returns the bone table for a given skeleton ID.
 */
using SeldaVik.Common.Maths.Skeleton;
using System.Collections.Generic;
namespace SeldaVik.Core.DX11.Rendering
{
    public interface IBoneTableProvider
    {
        List<int> ActiveSkeletons { get; }

        IBoneTable GetBoneTable(int skeletonid);
    }
}
