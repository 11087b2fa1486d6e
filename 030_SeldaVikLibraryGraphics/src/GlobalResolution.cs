/*
 * Picks an output resolution and publishes it through two static fields that any caller can read.
 * Set uses the attached control's size when a control state has been supplied and forceDefault is
 * false, and otherwise uses the given defaults. It returns the chosen size and copies it into the
 * static fields. Get reads those fields back, so every reader sees whatever the most recent Set
 * call wrote, from any instance.
 */
using SeldaVik.Core.Input;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;
using System.Runtime.CompilerServices;


namespace SeldaVik.Library.Graphics
{   
    /// <summary>
    /// Both outputs come from static fields on GlobalResolution, so they read zero until Set has
    /// run.
    /// </summary>
    [FunctionLibrary("GetResolution")]
    public static class GetResolution
    {
            
        [Metadata("flt.library.graphics.resolution.get",
            "GlobalResolution",
            "Get",
            SubCategory = "",
            Author = "daldetro")]
        [Operator(false)]
        public static void Get(
            out int width,
            out int height)
        {
            width = GlobalResolution.width;
            height = GlobalResolution.heigth;
                    
        }

    }

    [ServiceImporter]
    public class GlobalResolution
    {

        /// <summary>
        /// Filled only through the Control setter; while it is null, Set falls back to the
        /// defaults.
        /// </summary>
        IFlareControlState controlState;

        [EventSink]
        public IFlareControlState Control
        {
            set
            {
                controlState = value;
            }
        }

       
        public static int width;
        public static int heigth;

        [Metadata("flt.library.graphics.globalresolution.set",
           "GlobalResolution",
           "Direct3D11",
           SubCategory = "Scene",
           Author = "daldetro",
           Help = "")]
        [Operator(true)]
        public void Set(
            [Default(1280)] int defaultWidth,
            [Default(720)] int defaultHeigth,
            bool forceDefault,
            out int width,
            out int height)
        {

            // With an attached control of 1920x1080 and forceDefault false, this yields 1920x1080;
            // with forceDefault true or no control state, it yields the defaults (1280x720 unless
            // overridden).
            width = controlState != null && !forceDefault ? controlState.AttachedControl.Size.Width : defaultWidth;
            height = controlState != null && !forceDefault ? controlState.AttachedControl.Size.Height : defaultHeigth;
            // The fields are static, so a later Set on any instance overwrites what Get returns.
            GlobalResolution.width = width;
            GlobalResolution.heigth = height;

        }


    }

  
    

}
