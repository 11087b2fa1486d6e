/*
 * Turns shape parameters into render delegates that draw on the RenderTarget of an
 * ImmediateRenderer when invoked. Each delegate captures its inputs, acquires a brush from the
 * renderer through the given brush factory, issues one Direct2D draw or fill call and disposes the
 * acquired brush through using. The stroke drawers pass the stroke style only when it is non-null
 * and otherwise call the overload without one. Some delegates first check an enabled flag or a
 * null layout or geometry; the ellipse and rounded rectangle delegates draw on every invocation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;


using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct2D;

using SeldaVik.Library.Graphics.Direct2D;

namespace SeldaVik.Library.Graphics.Direct2D.RenderItems
{
    #region PluginInfo

    #endregion PluginInfo
    [FunctionLibrary("Shapes")]
    public static class ShapeDrawer
    {
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// With enabled false the delegate returns before acquiring a brush, so nothing is created
        /// or drawn. Direct2D centers the stroke on the outline, so a strokeWidth of 4 extends 2
        /// units inside and 2 units outside the rectangle edges.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.draw.rectangle", "DrawRectangle", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate DrawRectangle(
            [Default(true)] bool enabled,
            SharpDX.RectangleF rectangle,
            [Default(1f)] float strokeWidth,
            BrushFactoryDelegate brushFactory,
            SharpDX.Direct2D1.StrokeStyle strokeStyle
        )
        {
            
            return delegate(ImmediateRenderer r)
            {
                if (enabled)
                {
                    // A brush is acquired for each draw and disposed when this draw returns, even
                    // if the draw throws.
                    using (var brush = r.AcquireBrush(brushFactory))
                    {
                        if (strokeStyle != null)
                        {
                            r.RenderTarget.DrawRectangle(rectangle, brush, strokeWidth, strokeStyle);
                        }
                        else
                        {
                            r.RenderTarget.DrawRectangle(rectangle, brush, strokeWidth);
                        }
                    }
                }
            };
            
            

        }
        
        /// <summary>
        /// The stroke is centered on the segment from from to to. When strokeStyle is given, its
        /// cap styles shape the ends; a round cap, for example, extends each end by half of
        /// strokeWidth.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.draw.line", "DrawLine", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate DrawLine(
            [Default(true)] bool enabled,
            SharpDX.Vector2 from,
            SharpDX.Vector2 to,
            [Default(1f)] float strokeWidth,
            BrushFactoryDelegate brushFactory,
            SharpDX.Direct2D1.StrokeStyle strokeStyle
        )
        {
            
            return delegate(ImmediateRenderer r)
            {
                if (enabled)
                {
                    using (var brush = r.AcquireBrush(brushFactory))
                    {
                        if (strokeStyle != null)
                        {
                            r.RenderTarget.DrawLine(from, to, brush, strokeWidth, strokeStyle);
                        }
                        else
                        {
                            r.RenderTarget.DrawLine(from, to, brush, strokeWidth);
                        }
                    }
                }
            };

        }
        
        /// <summary>
        /// origin is the top-left corner of the layout box in render target coordinates. Text, font
        /// and size are fixed inside the TextLayout, so only position and brush vary here. A null
        /// layout skips both the brush and the draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.draw.textlayout", "DrawTextLayout", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate DrawTextLayout(
            SharpDX.DirectWrite.TextLayout textLayout, 
            SharpDX.Vector2 origin, 
            BrushFactoryDelegate brushFactory
        )
        {
            
            return delegate(ImmediateRenderer r)
            {
                if (textLayout != null)
                {
                    using (var brush = r.AcquireBrush(brushFactory))
                    {
                        r.RenderTarget.DrawTextLayout(origin, textLayout, brush);
                    }
                }
            };

        }
        
        /// <summary>
        /// There is no enabled flag or null check here: every invocation acquires a brush and
        /// strokes the outline given by the center and the two radii of the Ellipse.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.draw.ellipse", "DrawEllipse", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate DrawEllipse(
            SharpDX.Direct2D1.Ellipse ellipse, 
            [Default(1f)] float strokeWidth,
            BrushFactoryDelegate brushFactory,
            SharpDX.Direct2D1.StrokeStyle strokeStyle
        )
        {
            
            return delegate(ImmediateRenderer r)
            {
                using (var brush = r.AcquireBrush(brushFactory))
                {
                    if (strokeStyle != null)
                    {
                        r.RenderTarget.DrawEllipse(ellipse, brush, strokeWidth, strokeStyle);
                    } 
                    else
                    {
                        r.RenderTarget.DrawEllipse(ellipse, brush, strokeWidth);
                    }
                }
            };

        }
        
        /// <summary>
        /// Strokes the outline of any Direct2D geometry, such as the PathGeometry built by
        /// MakePathGeometry.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.draw.geometry", "DrawGeometry", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate DrawGeometry(
            SharpDX.Direct2D1.Geometry geometry, 
            [Default(1f)] float strokeWidth,
            BrushFactoryDelegate brushFactory,
            SharpDX.Direct2D1.StrokeStyle strokeStyle
        )
        {
                        
            return delegate(ImmediateRenderer r)
            {
                // Returning here keeps a missing geometry from reaching the native draw call, and
                // no brush is created.
                if (geometry == null)
                {
                    return;
                }
                
                using (var brush = r.AcquireBrush(brushFactory))
                {
                    if (strokeStyle != null)
                    {
                        r.RenderTarget.DrawGeometry(geometry, brush, strokeWidth, strokeStyle);
                    } 
                    else
                    {
                        r.RenderTarget.DrawGeometry(geometry, brush, strokeWidth);
                    }
                }
            };

        }
        
        /// <summary>
        /// Fills the interior only. To get a filled shape with an outline, put FillRectangle before
        /// DrawRectangle in a Group so the outline draws over the fill.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.fill.rectangle", "FillRectangle", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate FillRectangle(
            [Default(true)] bool enabled,
            SharpDX.RectangleF rectangle,
            BrushFactoryDelegate brushFactory
        )
        {
            
            return delegate(ImmediateRenderer r)
            {
                if (enabled)
                {
                    using (var brush = r.AcquireBrush(brushFactory))
                    {
                        r.RenderTarget.FillRectangle(rectangle, brush);
                    }
                }
            };

        }
        
        /// <summary>
        /// Draws on every invocation, with no enabled flag; the fill covers the area inside the
        /// ellipse's center and radii.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.fill.ellipse", "FillEllipse", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate FillEllipse(
            SharpDX.Direct2D1.Ellipse ellipse,
            BrushFactoryDelegate brushFactory
        )
        {
            
            return delegate(ImmediateRenderer r)
            {
                using (var brush = r.AcquireBrush(brushFactory))
                {
                    r.RenderTarget.FillEllipse(ellipse, brush);
                }
            };
            

        }

        /// <summary>
        /// RoundedRectangle holds the rectangle together with RadiusX and RadiusY for the corners.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.fill.roundedrectangle", "FillRoundRectangle", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static RenderDelegate FillRoundedRectangle(
            SharpDX.Direct2D1.RoundedRectangle roundedRectangle,
            BrushFactoryDelegate brushFactory
        )
        {

            return delegate(ImmediateRenderer r)
            {
                using (var brush = r.AcquireBrush(brushFactory))
                {
                    // The ref argument is the captured parameter itself, so every invocation of
                    // this delegate shares that one variable.
                    r.RenderTarget.FillRoundedRectangle(ref roundedRectangle, brush);
                }
            };


        }
        
    }

}
