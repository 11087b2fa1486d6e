/*
 * Declares a delegate that receives a swap chain, and a control state named "swapchain" that
 * exposes a DX11 swap chain with events raised around resizing and presenting it.
 */
using System;
using System.Windows.Forms;
using FeralTic.DX11;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Input;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Nodes.DX11.Forms.RootPatch
{
    using FeralTic.DX11.Resources;
    using SeldaVik.Core.Attributes;

    #region Alias
    public delegate void SwapChainDelegate(DX11SwapChain control);
    #endregion


    [Name("swapchain")]
    public interface ISwapChainControlState : IFlareControlState
    {
        DX11SwapChain SwapChain { get; }

        event EventHandler Resizing;
        event EventHandler Resized;
        event EventHandler Presenting;
        event EventHandler Presented;
    }
}
