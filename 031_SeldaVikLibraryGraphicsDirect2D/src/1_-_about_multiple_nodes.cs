/*
 * Provides graph node functions for Direct2D. A class holding a Direct2D factory builds stroke
 * styles and path geometries, and static libraries build 3x2 matrices and path-segment delegates.
 * Each PathItemDelegate appends one segment to a GeometrySink, and MakePathGeometry calls them in
 * order between BeginFigure and EndFigure. Render delegates defer drawing until an
 * ImmediateRenderer invokes them, so the group, range and transform combinators wrap their inputs
 * in new delegates that push renderer state, render the inputs and pop that state again. The solid
 * brush function returns a factory delegate, not a brush, so the brush is created against the
 * renderer's current render target at draw time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;

using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct2D;

using DWFactory = SharpDX.DirectWrite.Factory;

namespace SeldaVik.Library.Graphics.Direct2D
{
    /// <summary>
    /// Factory
    /// </summary>
    #region PluginInfo

    #endregion PluginInfo
    [ServiceImporter]
    public class FactoryItems
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards, so StrokeStyle and
        /// MakePathGeometry use it without checking.
        /// </summary>
        private readonly SharpDX.Direct2D1.Factory direct2dFactory;

        /// <summary>
        /// A null factory is rejected here, so the failure shows at construction instead of later
        /// inside a creation method.
        /// </summary>
        public FactoryItems(SharpDX.Direct2D1.Factory direct2dFactory)
        {
            if (direct2dFactory == null)
            {
                throw new ArgumentNullException("direct2dFactory");
            }
            this.direct2dFactory = direct2dFactory;
        }
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// Every call allocates a new native StrokeStyle from the seven inputs; nothing is cached
        /// or reused between calls. miterLimit only matters for joins drawn with a miter line join,
        /// and dashOffset shifts where the dash pattern starts along the stroke.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.strokestyle", "StrokeStyle", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        [IfAnyChanged]
        [Disposable]
        public SharpDX.Direct2D1.StrokeStyle StrokeStyle( 
            SharpDX.Direct2D1.CapStyle startCap,
            SharpDX.Direct2D1.CapStyle endCap,
            SharpDX.Direct2D1.CapStyle dashCap,
            SharpDX.Direct2D1.LineJoin linejoin,
            float miterLimit,
            SharpDX.Direct2D1.DashStyle dashStyle,
            float dashOffset
        ){
            
            // Direct2D stroke styles cannot be changed after creation, so a change to any input
            // needs a whole new StrokeStyle.
            return new SharpDX.Direct2D1.StrokeStyle(
                direct2dFactory, 
                new SharpDX.Direct2D1.StrokeStyleProperties()
                {
                    DashCap = dashCap,
                    DashOffset = dashOffset,
                    DashStyle = dashStyle,
                    EndCap = endCap,
                    LineJoin = linejoin,
                    MiterLimit = miterLimit,
                    StartCap = startCap
                }
            );
            
            
        }
        
        /// <summary>
        /// Builds a single figure into output slot 0. The figure starts at origin[0] with the mode
        /// figureBegin[0], each non-null path item appends its segment in spread order, and
        /// figureEnd[0] decides whether the figure is closed. Only slice 0 of origin, figureBegin
        /// and figureEnd is read, while every slice of pathItems is used. Example: origin (0,0),
        /// pathItems [Line(10,0), Line(10,10)] and FigureEnd.Closed give a triangle through (0,0),
        /// (10,0) and (10,10).
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.pathgeometry", "PathGeometry", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Output", Description="Path geometry")]
        [CollectionOperator]
        [FlowControl("Apply")]
        public void MakePathGeometry(
            ISpreadReader<SharpDX.Vector2> origin,
            ISpreadReader<SharpDX.Direct2D1.FigureBegin> figureBegin,
            ISpreadReader<SharpDX.Direct2D1.FigureEnd> figureEnd,
            ISpreadReader<PathItemDelegate> pathItems,
            ISpreadWriter<SharpDX.Direct2D1.Geometry> geometry
        )
        {
            // The geometry from the previous call is disposed before it is replaced, so repeated
            // evaluation does not pile up native PathGeometry objects. Setting the slot to null
            // means it never holds a disposed object if building the new geometry throws.
            if (geometry[0] != null)
            {
                geometry[0].Dispose();
                geometry[0] = null;
            }
            
            var pg = new SharpDX.Direct2D1.PathGeometry(direct2dFactory);
            // The using block releases the sink even when a path item delegate throws.
            using (var sink = pg.Open())
            {
                sink.BeginFigure(origin[0], figureBegin[0]);
                // Order matters because each segment starts where the previous one ended. Null
                // slices are skipped and do not end the figure.
                for (int i = 0; i < pathItems.SliceCount; i++)
                {
                    if (pathItems[i] != null)
                    {
                        pathItems[i](sink);
                    }
                }
                sink.EndFigure(figureEnd[0]);
            }
            
            // Assigned only after the sink is finished, so slot 0 holds either null or a fully
            // built geometry.
            geometry[0] = pg;
        }
        
    }
    
    /// <summary>
    /// Matrix 3x2
    /// </summary>
    #region PluginInfo

    #endregion PluginInfo
    [FunctionLibrary("")]
    public static class Matrix3x2Functions
    {
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// These matrix functions are stateless wrappers around SharpDX Matrix3x2 constructors. The
        /// result of Translate moves every point by origin.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.matrix3x2.translate", "Translate", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static SharpDX.Matrix3x2 Translate( 
            SharpDX.Vector2 origin )
        {
            return SharpDX.Matrix3x2.Translation(origin);
        }
    
        [Metadata("flt.library.graphics.direct2d.matrix3x2.scale", "Scaling", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static SharpDX.Matrix3x2 Scaling( 
            SharpDX.Vector2 scaling )
        {
            return SharpDX.Matrix3x2.Scaling(scaling);
        }
        
        /// <summary>
        /// The angle goes straight to Matrix3x2.Rotation, which takes radians, so a quarter turn is
        /// about 1.5708 rather than 90.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.matrix3x2.rotate", "Rotation", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Out")]
        [Operator(false)]
        [Slicewise(false)]
        public static SharpDX.Matrix3x2 Rotation(
            float angle )
        {
            return SharpDX.Matrix3x2.Rotation(angle);
        }
        
        /// <summary>
        /// SharpDX multiplies row vectors on the left, so in input1 * input2 the transform input1
        /// is applied first. Example: Translate(10,0) * Scaling(2,2) moves the point (1,0) to
        /// (11,0) and then to (22,0).
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.matrix3x2.multiply", "*", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Output")]
        [Operator(false)]
        [Slicewise(false)]
        public static SharpDX.Matrix3x2 Multiply(
            SharpDX.Matrix3x2 input1,
            SharpDX.Matrix3x2 input2
        ){
            return input1 * input2;
        }
    }

    /// <summary>
    /// Path items
    /// </summary>
    #region PluginInfo

    #endregion PluginInfo
    [FunctionLibrary("Path items")]
    public static class Combine
    {
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// Each path item captures its parameters in a closure and only touches a sink when
        /// MakePathGeometry invokes it, so one delegate can feed many geometries. The line runs
        /// from the sink's current point to endPoint.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.pathitem.line", "LineTo", "Direct2D", SubCategory = "PathItem", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Output", Description="Plate of path elements")]
        [Operator(false)]
        [Slicewise(false)]
        public static PathItemDelegate Line(
            SharpDX.Vector2 endPoint
        ){
            
            return delegate(SharpDX.Direct2D1.GeometrySink gs)
            {
                gs.AddLine(endPoint);
            };
            
        }
        
        /// <summary>
        /// The curve starts at the sink's current point, which is the end of the previous item or
        /// the figure origin, bends toward control and ends at endPoint.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.pathitem.quadraticbezier", "QuadraticBezier", "Direct2D", SubCategory = "PathItem", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Output", Description="Plate of path elements")]
        [Operator(false)]
        [Slicewise(false)]
        public static PathItemDelegate QuadraticBezier(
            SharpDX.Vector2 control,
            SharpDX.Vector2 endPoint
        ){
            return delegate(SharpDX.Direct2D1.GeometrySink gs)
            {
                gs.AddQuadraticBezier(
                    new SharpDX.Direct2D1.QuadraticBezierSegment()
                    {
                        Point1 = control,
                        Point2 = endPoint
                    }
                );
            };
        }
        
        /// <summary>
        /// Point1 and Point2 are the two control points and Point3 is the end point; the curve
        /// starts at the sink's current point.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.pathitem.cubicbezier", "CubicBezier", "Direct2D", SubCategory = "PathItem", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Output", Description="Plate of path elements")]
        [Operator(false)]
        [Slicewise(false)]
        public static PathItemDelegate CubicBezier(
            SharpDX.Vector2 control1,
            SharpDX.Vector2 control2,
            SharpDX.Vector2 endPoint
        ){
            return delegate(SharpDX.Direct2D1.GeometrySink gs)
            {
                gs.AddBezier(
                    new SharpDX.Direct2D1.BezierSegment()
                    {
                        Point1 = control1,
                        Point2 = control2,
                        Point3 = endPoint
                    }
                );
            };
        }
        
        

        
    }
    
    /// <summary>
    /// Combine Layer
    /// </summary>
    #region PluginInfo
    #endregion PluginInfo
    [FunctionLibrary("Combine Layer")]
    public static class CombineLayer
    {
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// The returned delegate invokes each non-null input in array order, so later inputs draw
        /// over earlier ones. enabled and the array are captured when Group runs; when enabled is
        /// false none of the inputs are invoked.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.renderitem.group", "Group", "Direct2D", SubCategory = "RenderItem", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName="Output")]
        [Operator(false)]
        public static RenderDelegate Group(
            [Default(true)] bool enabled,
            params RenderDelegate[] input )
        {
            return delegate(ImmediateRenderer r)
            {
                if (enabled)
                {
                    for (int i = 0; i < input.Length; i++)
                    {
                        if (input[i] != null)
                        {
                            input[i](r);
                        }
                    }
                }
            };
        }

    }
    
    /// <summary>
    /// Range Layer
    /// </summary>
    #region PluginInfo
    #endregion PluginInfo
    [FunctionLibrary("Range Layer")]
    public static class RangeLayer
    {
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// Outputs one delegate that renders the whole input spread once per (from, count) pair,
        /// each pass inside a range pushed on the renderer. The pass count is the larger of the
        /// slice counts of from and count, and it is taken at render time. Example: from = [0, 4]
        /// and count = [2, 1] push Range&lt;int&gt;(0, 2) and then Range&lt;int&gt;(4, 5), so the
        /// input is rendered twice.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.renderitem.range", "Range", "Direct2D", SubCategory = "RenderItem", Author = "daldetro", HeaderKey = "")]
        [CollectionOperator]
        public static void Apply(
            ISpreadReader<RenderDelegate> input,
            [Default(0)] ISpreadReader<int> from,
            [Default(1)] ISpreadReader<int> count,
           
            ISpreadWriter<RenderDelegate> output)
        {
            // Exactly one output slice is produced whatever the input sizes, because all the
            // per-pair work happens inside the delegate.
            output.SliceCount = 1;
            output[0] = delegate(ImmediateRenderer r)
            {
                int sliceCount = new[] { from, count }.SpreadMax();
                for (int i = 0; i < sliceCount; i++)
                {
                    // Each PushRange is matched by a PopRange after RenderAll, so every pass
                    // starts from the same range stack depth.
                    r.PushRange(new Range<int>(from[i], from[i] + count[i]));
                    input.RenderAll(r);
                    r.PopRange();
                }
            };
        }

        /// <summary>
        /// Works like Range with count fixed at 1: each index i pushes Range&lt;int&gt;(i, i + 1).
        /// The pass count is index.SliceCount, so index = [3, 0] renders the input twice, first in
        /// range 3..4 and then in 0..1.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.renderitem.slice", "Slice", "Direct2D", SubCategory = "RenderItem", Author = "daldetro", HeaderKey = "")]
        [CollectionOperator]
        public static void Apply(
            ISpreadReader<RenderDelegate> input,
            [Default(0)] ISpreadReader<int> index,

            ISpreadWriter<RenderDelegate> output)
        {
            output.SliceCount = 1;
            output[0] = delegate(ImmediateRenderer r)
            {
                int sliceCount = index.SliceCount;
                for (int i = 0; i < sliceCount; i++)
                {
                    r.PushRange(new Range<int>(index[i], index[i] + 1));
                    input.RenderAll(r);
                    r.PopRange();
                }
            };
        }
    
    }

    /// <summary>
    /// Transforms
    /// </summary>
    #region PluginInfo

    #endregion PluginInfo
    [FunctionLibrary("Transforms")]
    public static class TransformItems
    {
        
        #region nodePlugIn
        #endregion nodePlugIn
        
        /// <summary>
        /// The returned delegate renders the whole input once per transform slice, each time inside
        /// a pushed transform. With relative false the mode is Absolute; with relative true,
        /// revertOrder chooses PreAbsolute over PostAbsolute.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.renderitem.transform", "Transform", "Direct2D", SubCategory = "RenderItem", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Output")]
        [Operator(false)]
        public static RenderDelegate Apply(
            Spread<RenderDelegate> input, 
            Spread<SharpDX.Matrix3x2> transform,
            bool relative,
            bool revertOrder
        )
        {
            return delegate (ImmediateRenderer renderer)
            {
                // Only the transform spread sets the number of passes; the size of input does not
                // change it.
                int sliceCount = new[] { transform }.SpreadMax();
                for (int i = 0; i < sliceCount; i++)
                {
                    var mode = TransformMode.Absolute;
                    if(relative)
                    {
                        mode = revertOrder ? TransformMode.PreAbsolute : TransformMode.PostAbsolute;
                    }
                    renderer.PushTransform(transform[i], mode);
                    input.RenderAll(renderer);
                    renderer.PopTransform();
                }
            };
        }
        
        /// <summary>
        /// Renders the input once per running product of the transform slices, optionally preceded
        /// by an identity pass. Example: with transform = [T, R], revertSelf false and
        /// includeInitial true, the passes use I, then T, then R * T, which makes three renders.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.renderitem.selftransform", "SelfTransform", "Direct2D", SubCategory = "RenderItem", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Output")]
        [Operator(false)]
        public static RenderDelegate SelfTransform(
            Spread<RenderDelegate> input,
            Spread<SharpDX.Matrix3x2> transform,
            bool revertSelf,
            bool revertOrder,
            bool includeInitial
        )
        {
            return delegate(ImmediateRenderer renderer)
            {
                int sliceCount = transform.SliceCount;

                var revertJustSelf = revertSelf;
                
                // Starting from identity makes the first product equal to transform[0] whichever
                // way it is multiplied.
                SharpDX.Matrix3x2 transformationSum = SharpDX.Matrix3x2.Identity;

                var transformValues = new List<SharpDX.Matrix3x2>();
                // The identity entry puts an untransformed pass in front, so the pass count
                // becomes sliceCount + 1.
                if(includeInitial)
                {
                    transformValues.Add(transformationSum);
                }
                for (int i = 0; i < sliceCount; i++)
                {
                    
                    // Matrix products do not commute. With row vectors, sum * transform[i] applies
                    // the new matrix after all the earlier ones, and transform[i] * sum applies it
                    // before them.
                    transformationSum = revertJustSelf ? transformationSum * transform[i] : transform[i] * transformationSum;
                    
                    transformValues.Add(transformationSum);

                }
                // All products are computed before any rendering. An empty transform spread with
                // includeInitial false leaves the list empty, so nothing is rendered.
                for (int i = 0; i < transformValues.Count; i++)
                {
                    
                    var mode = revertOrder ? TransformMode.PreAbsolute : TransformMode.PostAbsolute;
                
                    // Each entry pushes transformValues[i] with the mode set by revertOrder. The input
                    // is rendered once per entry between a matching push and pop.
                    renderer.PushTransform(transformValues[i], mode);
                    input.RenderAll(renderer);
                    renderer.PopTransform();
                    
                
                }
            };
        }
        

    }
    
    /// <summary>
    /// Brush
    /// </summary>
    #region PluginInfo

    #endregion PluginInfo
    [FunctionLibrary("Brush")]
    public static class SolidBrush
    {
    
        /// <summary>
        /// Each call of the returned factory creates a new SolidColorBrush with the captured color
        /// on the current RenderTarget of the renderer passed in. Brushes belong to the target that
        /// created them, so creation waits until render time. The drawers in ShapeDrawer dispose
        /// whatever AcquireBrush returns after each draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct2d.solidcolorbrush", "SolidColorBrush", "Direct2D", SubCategory = "", Author = "daldetro", HeaderKey = "")]
        [return: Metadata(DisplayName = "Out")]
        [Operator(false)]
        [Slicewise(false)]
        [IfAnyChanged]
        [Disposable]
        public static BrushFactoryDelegate MakeSolid( 
            SharpDX.Color4 color )
        {
            return delegate(ImmediateRenderer r)
            {
                return new SharpDX.Direct2D1.SolidColorBrush(r.RenderTarget, color);
            };
            
        }
        

        


    }
}
