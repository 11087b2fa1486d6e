/*
 * Reads measurements from DirectWrite text layouts: overall and overhang bounds, the narrowest
 * width the text can wrap to, caret coordinates for a text position, the text position under a
 * point, and per-cluster metrics. Each single-layout function returns a neutral result for a null
 * layout, which is an empty rectangle, zero, Vector2.Zero, or false with -1. ClusterMetrics works
 * on whole spreads, flattening the clusters of all input layouts into shared output spreads. Its
 * rectanglesCount output has one entry per input slice, so a consumer can split the flattened
 * outputs back per layout.
 */
#region usings
using System;
using System.Collections.Generic;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
#endregion usings

namespace SeldaVik.Library.DirectWrite
{
    [FunctionLibrary("TextLayout Metrics")]
    public static class TextLayouts
    {
        #region textmetrics

        [Metadata("flt.library.directwrite.layoutmetrics", "LayoutMetrics", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged]
        public static void TextLayoutMetrics(
            TextLayout textLayout, 
            out RectangleF boundingRectangle, 
            out int lineCount)
        {
            if (textLayout != null){
                var metrics = textLayout.Metrics;
                // Layout metrics already give left, top, width and height, so they map straight
                // onto the rectangle.
                boundingRectangle = new RectangleF(metrics.Left, metrics.Top, metrics.Width, metrics.Height);
                lineCount = metrics.LineCount;
            }else{
                boundingRectangle = RectangleF.Empty;
                lineCount = 0;
            }             
        }

        [Metadata("flt.library.directwrite.minimumwidth", "MinimumWidth", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged]
        public static float MinimumWidth(TextLayout textLayout)   
        {
            if (textLayout != null)
                return textLayout.DetermineMinWidth();            
            return 0;
        }

        [Metadata("flt.library.directwrite.overhangmetrics", "LayoutMetrics", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged]
        public static void OverhangMetrics(
            TextLayout textLayout,            
            out RectangleF boundingRectangle)
        {
            if (textLayout != null){
                var metrics = textLayout.OverhangMetrics;
                // Overhang metrics give four edges, so width and height are differences; for
                // example, Left -2 and Right 10 give a width of 12.
                boundingRectangle = new RectangleF(metrics.Left, metrics.Top, metrics.Right - metrics.Left, metrics.Bottom - metrics.Top);                
            }else{
                boundingRectangle = RectangleF.Empty;                
            }                
        }

        [Metadata("flt.library.directwrite.caretposition", "CaretPosition", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged]
        public static Vector2 CaretPosition(
            TextLayout textLayout, 
            int Index, 
            bool Trailing)
        {
            if (textLayout != null){
                float PointX;
                float PointY;
                // Trailing picks the trailing instead of the leading edge of the character at
                // Index; the hit-test metrics that the call also returns are discarded, and only
                // the point is kept.
                textLayout.HitTestTextPosition(Index, Trailing, out PointX, out PointY);
                return new Vector2(PointX, PointY);
            }                
            return Vector2.Zero;
        }

        [Metadata("flt.library.directwrite.hitpoint", "HitPoint", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged]
        public static void HitPoint(
            TextLayout textLayout,
            Vector2 Position,
            out bool Hit,
            out int Index)            
        {
            if (textLayout != null){
                RawBool IsTrailingHit;
                RawBool IsInside;
                // The trailing-hit flag is discarded; Index is still set from the result when the
                // point lies outside the text, so check Hit before trusting it.
                var result = textLayout.HitTestPoint(Position.X, Position.Y, out IsTrailingHit, out IsInside);
                Hit = IsInside;
                Index = result.TextPosition;            
            }else{
                Hit = false;
                // -1 separates a missing layout from a real text position, which starts at 0.
                Index = -1;   
            } 
        }

        [Metadata("flt.library.directwrite.clustermetrics", "ClusterMetrics", "DirectWrite", HeaderKey = "", Author = "daldetro", SubCategory = "2d")]
        [CollectionOperator()]
        public static void ClusterMetrics(
            IDiffSpreadReader<TextLayout> input,          
            ISpreadWriter<Vector2> rectangles,
            ISpreadWriter<int> charIndex,
            ISpreadWriter<int> length,
            ISpreadWriter<bool> isCharacter,
            ISpreadWriter<int> rectanglesCount
        )
        {
            // Nothing is recomputed unless some input slice changed, so the outputs keep their
            // previous contents otherwise.
            if (SpreadUtilities.AnyChanged(input)){
                var rectangleList = new List<Vector2>();
                var isCharacterList = new List<bool>();
                var charIndexList = new List<int>();
                var lengthList = new List<int>();
                // Only this output is sized to the inputs; the other four are flat lists over all
                // layouts.
                rectanglesCount.SliceCount = input.SliceCount;
                for (int i = 0; i < input.SliceCount; i++){
                    if (input[i] != null){
                        var result = input[i].GetClusterMetrics();
                        rectanglesCount[i] = result.Length;
                        // start is a running sum of cluster widths over the whole layout, not
                        // reset at line breaks; widths 5, 3 and 7 give starts 0, 5 and 8.
                        var start = 0f;
                        // charStart sums cluster lengths to give each cluster's first text
                        // position; lengths 1, 2 and 1 give 0, 1 and 3.
                        var charStart = 0;
                        
                        for (int j = 0; j < result.Length; j++){
                            var element = result[j];
                            lengthList.Add(element.Length);
                            // The vector holds (start, width) and not a point.
                            rectangleList.Add(new Vector2(start,element.Width));
                            // Whitespace, soft-hyphen and newline clusters are marked false, and
                            // every other cluster true.
                            isCharacterList.Add(!element.IsWhitespace && !element.IsSoftHyphen && !element.IsNewline);
                            charIndexList.Add(charStart);
                            start += element.Width;
                            charStart += element.Length;                            
                        }                                                
                    }else{
                        // A null layout adds no clusters but still gets a count of 0, so the
                        // counts stay aligned with the input slices.
                        rectanglesCount[i] = 0;
                    }
                }
                // All four flat outputs are filled from lists built in the same loop, so they have
                // equal length and matching order.
                charIndex.AssignFrom(charIndexList);
                rectangles.AssignFrom(rectangleList);         
                length.AssignFrom(lengthList);               
                isCharacter.AssignFrom(isCharacterList);               
            } 
        }
        #endregion textmetrics
    }
}
