/*
 * Emits one particle per UTF-16 character of a text string, placed where DirectWrite lays that
 * character out. The layout is rebuilt only when a property that raises PropertyChanged changes.
 * The positions and character codes go into two dynamic structured buffers that are reused while
 * the length stays the same. Every DoEmit then binds those buffers, the colour and the transform
 * to a compute effect, dispatches one thread per character and reports the character count as a
 * static emission.
 */
using System;
using EvveTo.Particles;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D;
using System.ComponentModel.Composition;
using FeralTic.DX11.Resources;
using SharpDX.D3DCompiler;
using SharpDX.DirectWrite;
using SharpDX.Direct2D1;

using DWFactory = SharpDX.DirectWrite.Factory;
using D2Factory = SharpDX.Direct2D1.Factory;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;
namespace SeldaVik.Nodes.DX11
{
    public class TextSpriteEmitter : AbstractParticleEmitter<TextSpriteEmitter.Props>
    {
        /// <summary>
        /// Created and released together and always the same length as the text, so checking
        /// positionBuffer stands for both.
        /// </summary>
        DX11StructuredBuffer
            positionBuffer,
            spriteIndexBuffer;

        /// <summary>
        /// Starts true so the first DoEmit builds the buffers; PropertyChanged sets it again.
        /// </summary>
        bool
            rebuildText = true;

        public TextSpriteEmitter()
        {
            Properties = new Props();
        }

        protected override string ShaderName
        {
            get { return "TextSpriteEmitter"; }
        }

        /// <summary>
        /// Only Text, MaxWidth, FontSize and the two spacing values raise PropertyChanged. Color
        /// and Transform are plain properties, so they never force a layout rebuild.
        /// </summary>
        protected override void OnInitialize()
        {
            Properties.PropertyChanged += new EventHandler(PropertyChanged);
        }

        void PropertyChanged(object sender, EventArgs e)
        {
            rebuildText = true;
        }

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            bool
                hasBColor = emitterContext.HasAttribute(ParticleAttribute.BCOLOR);
            // Without the HASBEEN attribute, or with empty text, nothing is emitted and DidNotRun
            // is returned.
            if (!emitterContext.HasAttribute(ParticleAttribute.HASBEEN) || Properties.Text.Length==0)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            // Counts UTF-16 code units, so a surrogate pair produces two particles.
            int elementcount = Properties.Text.Length;

            if (rebuildText)
            {
                // Buffers are freed only when the length changes; a same-length edit rewrites the
                // existing buffers.
                if (
                    positionBuffer != null &&
                    positionBuffer.ElementCount != elementcount)
                {
                    positionBuffer.Dispose();
                    spriteIndexBuffer.Dispose();

                    positionBuffer = null;
                    spriteIndexBuffer = null;
                }


                TextFormat
                    textFormat = new TextFormat(
                        device.DWriteFactory, "Arial", Properties.FontSize);
                // No wrapping, so text breaks lines only where it contains explicit line breaks.
                // The 5000 height bounds the layout box.
                textFormat.WordWrapping = WordWrapping.NoWrap;

                TextLayout
                    textLayout = new TextLayout(
                        device.DWriteFactory, Properties.Text, textFormat, Properties.MaxWidth, 5000);

                textLayout.ParagraphAlignment = ParagraphAlignment.Near;
                textLayout.TextAlignment = TextAlignment.Leading;


                // Runs on the first build and after a length change freed the old buffers.
                if (positionBuffer == null)
                {
                    positionBuffer = FeralTic.DX11.Resources.DX11StructuredBuffer.CreateDynamic<Vector3>(device, elementcount);
                    spriteIndexBuffer = FeralTic.DX11.Resources.DX11StructuredBuffer.CreateDynamic<int>(device, elementcount);
                }


                Vector3 []
                    posArray = new Vector3[elementcount];
                int []
                    spriteArray = new int [elementcount];

                char []
                    chrList = Properties.Text.ToCharArray();

                for (int i = 0; i < elementcount; i++)
                {
                    float
                        xx, yy;
                    // With the trailing-hit flag set, DirectWrite returns the trailing edge of
                    // character i. For "Hello" at index 0 that is the x just after the "H"; z
                    // stays 0.
                    textLayout.HitTestTextPosition(i, true,out xx, out yy);
                    posArray[i] = new Vector3(xx, yy, 0);
                    // Stores the character's UTF-16 code as an int, one per particle, to match the
                    // position at the same index.
                    spriteArray[i] = chrList[i];

                }


                positionBuffer.WriteData(context, posArray);
                spriteIndexBuffer.WriteData(context, spriteArray);

                // The layout objects are needed only to compute positions and are released on
                // every rebuild.
                textLayout.Dispose();
                textFormat.Dispose();
                rebuildText = false;
            }

            // Position, Color and HASBEEN are always written; BCOLOR is added only when the
            // emitter context has it.
            ParticleAttribute
                setAttributes = ParticleAttribute.Position | ParticleAttribute.Color | ParticleAttribute
                .HASBEEN;

            if (hasBColor)
            {
                // EmitColor is chosen when BCOLOR exists and the colour is set for that technique;
                // EMITCOLOR is set again below for both techniques.
                ShaderInstance.SelectTechnique("EmitColor");
                ShaderInstance.SetBySemantic("EMITCOLOR", Properties.Color);
                setAttributes |= ParticleAttribute.BCOLOR;
            }
            else
            {
                ShaderInstance.SelectTechnique("Emit");
            }

            // The count buffer and write bindings go onto the effect before its parameters are set
            // and the pass is applied.
            emitterContext.ApplyCountBuffer(ShaderInstance);
            emitterContext.BindForWrite(ShaderInstance, setAttributes);

            ShaderInstance.SetBySemantic("EMITTERCOUNT", elementcount);
            ShaderInstance.SetBySemantic("EMITTRANSFORM", Properties.Transform);
            ShaderInstance.SetBySemantic("EMITCOLOR", Properties.Color);
            ShaderInstance.SetBySemantic("EMITPOSITIONBUFFER", positionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("EMITCHARACTERIDBUFFER", spriteIndexBuffer.ShaderView);

            ShaderInstance.ApplyPass(context, 0);
            // One thread per character in groups of 64, after which compute bindings are cleaned
            // up.
            context.DispatchX(elementcount, 64);
            context.CleanUpCS();

            // Reports exactly as many emitted particles as the text has UTF-16 characters.
            return ParticleEmitterResult.Static((uint)elementcount);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Both buffers are disposed together under the positionBuffer check, because they are
            // always created as a pair.
            if (positionBuffer != null)
            {
                positionBuffer.Dispose();
                spriteIndexBuffer.Dispose();
            }

            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in OnInitialize.
            Properties.PropertyChanged -= new EventHandler(PropertyChanged);
        }

        /// <summary>
        /// Emitter settings. Setters with backing fields raise PropertyChanged only when the value
        /// really changes, which limits layout rebuilds to real edits.
        /// </summary>
        public class Props : ParticleEmitterProperties
        {
            string text;
            int maxWidth;
            int fontSize;
            float spacingx;
            float spacingy;


            /// <summary>
            /// Defaults: text "Hello", width 500, font size 32, white colour, identity transform,
            /// and spacing 0.001 and -0.001.
            /// </summary>
            public Props()
            {
                text = "Hello";
                maxWidth = 500;
                fontSize = 32;
                Color = Color4.White;
                Transform = Matrix.Identity;
                spacingx = 0.001f;
                spacingy = -0.001f;
            }

            public string Text
            {
                get
                {
                    return text;
                }
                set
                {
                    if (text != value)
                    {
                        text = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public int MaxWidth
            {
                get
                {
                    return maxWidth;
                }
                set
                {
                    if (maxWidth != value)
                    {
                        maxWidth = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public int FontSize
            {
                get
                {
                    return fontSize;
                }
                set
                {
                    if (fontSize != value)
                    {
                        fontSize = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public float SpacingX
            {
                get
                {
                    return spacingx;
                }
                set
                {
                    if (spacingx != value)
                    {
                        spacingx = value;
                        RaisePropertyChanged();
                    }
                }
            }
            
            public float SpacingY
            {
                get
                {
                    return spacingy;
                }
                set
                {
                    if (spacingy != value)
                    {
                        spacingy = value;
                        RaisePropertyChanged();
                    }
                }
            }
            public Color4 Color
            {
                get;
                set;
            }

            /// <summary>
            /// Overwritten on each UpdateProperties call by the node, from the connected transform.
            /// </summary>
            [Ignore]
            public Matrix Transform
            {
                get;
                set;
            }

            void RaisePropertyChanged()
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new EventArgs());
                }
            }

            public event EventHandler PropertyChanged;
        }

    }
}
