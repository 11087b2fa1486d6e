/*
 * Builds DirectWrite text formats and text layouts from a factory and a system font collection
 * supplied to the constructor. TextFormat produces a format that TextLayout then takes as input,
 * and the layout is the object the metrics functions elsewhere measure. Both methods share the
 * stored factory, and TextFormat also uses the stored font collection as its fallback.
 */
#region usings
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX.DirectWrite;
#endregion usings

namespace SeldaVik.Library.Collections
{
    [ServiceImporter]
    public class Constructors
    {
        /// <summary>
        /// Shared by both creation methods; the constructor rejects a null value, so it is never
        /// null here.
        /// </summary>
        private readonly Factory1 factory;
        /// <summary>
        /// Not null-checked, so it may be null, in which case TextFormat can receive a null
        /// collection when the caller also passes none.
        /// </summary>
        private readonly FontCollection systemFontCollection;

        public Constructors(
            Factory1 factory,
            FontCollection systemFontCollection
            )
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            this.factory = factory;
            this.systemFontCollection = systemFontCollection;
        }

        #region textformat

        [Metadata("flt.library.directwrite.createtexformat", "TextFormat", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged(), Disposable]     
        public TextFormat TextFormat(
            [StringType(Runtime.StringType.Font)]
            string fontFamily = "Arial", 
            float fontSize = 16f, 
            FontWeight fontWeight = FontWeight.Normal, 
            FontStyle fontStyle = FontStyle.Normal, 
            FontStretch fontStretch = FontStretch.Normal,
            FontCollection fontCollection = null
            
        )
        {
            // A null argument falls back to the collection given at construction, so callers
            // normally use system fonts without wiring a collection.
            fontCollection = fontCollection == null ? systemFontCollection : fontCollection;
            return new TextFormat(factory, fontFamily, fontCollection, fontWeight, fontStyle, fontStretch, fontSize);                                 
        }
        #endregion textformat

        #region textlayout 

        [Metadata("flt.library.directwrite.createtextlayout", "TextLayout", "DirectWrite", Author = "daldetro", Help = "")]
        [Slicewise(false), Operator(false), IfAnyChanged(), Disposable]     
        public TextLayout TextLayout(
            TextFormat textFormat, 
            [Default("Seldavik")]string text, 
            TextAlignment textAlignment = TextAlignment.Center, 
            ParagraphAlignment paragraphAlignment = ParagraphAlignment.Center,
            float maximumWidth = 500f, 
            float maximumHeight = 200f        
        )
        {
            // Without a format there is nothing to lay out, so the method returns null instead of
            // throwing.
            if (textFormat != null){
                // A null text becomes an empty string, so the layout constructor never receives
                // null text.
                text = text != null ? text : "";
                // maximumWidth and maximumHeight bound the layout box, and the alignments below
                // are applied within that box.
                var layout = new TextLayout(factory, text, textFormat, maximumWidth, maximumHeight);
                layout.TextAlignment = textAlignment;
                layout.ParagraphAlignment = paragraphAlignment;
                return layout;
            }
            return null;
        }

        #endregion textlayout       
    }
}
