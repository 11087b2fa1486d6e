/*
 * Single flag reporting whether an implementer is constant.
 */
namespace SeldaVik.Core
{

    public interface IConstantStatus
    {
        bool IsConstant { get; }
    }

}
