using System.Linq;

/// <summary>
/// Container for Vixen spreads and interface tpyes.
/// 
/// A spread is basically a list with a current length (slicecount) which might be different from the overall size of the list.
/// </summary>
namespace SeldaVik.Core.Collections
{
}
