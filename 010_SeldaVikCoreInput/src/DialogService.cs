/*
 * Declares a sealed class with no members, so it carries no behaviour.
 */
using System.Windows;

namespace SeldaVik.Core.Input
{
    public sealed class DialogService
    {
    }
}
