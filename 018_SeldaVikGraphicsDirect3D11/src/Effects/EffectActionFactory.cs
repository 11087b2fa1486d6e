/*
 * Turns the input variables of a compiled effect into graph pins plus update delegates. The two
 * public methods walk every variable by index and hand each one to a private matcher. The matcher
 * reads the variable's HLSL type name, its current value and its annotations. It then creates a
 * data sink or parameter on the container, using that value as the default, and returns a closure
 * that copies the pin's current value into the effect variable. Pins are created during the
 * Process call, while the returned delegates do nothing until invoked; each invocation reads the
 * pin value at that moment. The spread versions build pins holding Spread values and return
 * closures that take an element index.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.API;
using SeldaVik.Runtime;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;

using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
namespace SeldaVik.Graphics.Direct3D11.Effects
{
    /// <summary>
    /// Holds no state of its own: everything lives in the pins created on the container and in the
    /// closures the methods return, each of which captures one pin and one EffectVariable.
    /// </summary>
    public static class EffectActionFactory
    {
        /// <summary>
        /// Builds one parameterless update action per effect variable the matcher accepts. Rejected
        /// variables contribute nothing, so the list can be shorter than VariableCount and its
        /// positions do not line up with variable indices. For example, with variables 0 to 3 where
        /// variable 1 has a semantic, the list has three entries, for variables 0, 2 and 3.
        /// </summary>
        public static List<System.Action> ProcessStandardPinActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
		{
            List<Action> actions = new List<Action>();
            // Variables are visited in ascending index order, so pins are created on the container
            // in that order and actions appear in the list in that same order.
            int varCount = effect.VariableCount;
            for (int i = 0; i < varCount; i++)
            {
                EffectVariable effectVar = effect.GetVariableByIndex(i);

                // Creating the pin on the container happens inside this call as a side effect;
                // only the update closure comes back.
                var inputAct = TryGetInputResult(graphicsDevice, container, effectVar);
                // Null means the variable carries a semantic or has a type name the matcher does
                // not handle.
                if (inputAct != null)
                {
                    actions.Add(inputAct);
                }
            }
            return actions;
        }

        /// <summary>
        /// Same walk as ProcessStandardPinActions, but each action takes an element index k that
        /// its closure uses to pick element k of a spread pin. The caller decides which k to pass.
        /// For variables annotated asparam the pin is a scalar parameter, so the index is ignored
        /// and every k sets the same value.
        /// </summary>
        public static List<Action<int>> ProcessStandardPinActionsSpread(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
        {
            List<Action<int>> actions = new List<Action<int>>();
            int varCount = effect.VariableCount;
            for (int i = 0; i < varCount; i++)
            {
                EffectVariable effectVar = effect.GetVariableByIndex(i);

                // As in the scalar walk, a null result leaves the variable without a pin or
                // action.
                var inputAct = TryGetInputResultAsSpread(graphicsDevice, container, effectVar);
                if (inputAct != null)
                {
                    actions.Add(inputAct);
                }
            }
            return actions;
        }

        /// <summary>
        /// Matches one effect variable to a pin by its type name and returns the closure that
        /// pushes that pin's value into the variable, or null. Where a getter exists, the pin
        /// default comes from the variable's current value, so a float declared with an initial
        /// value in the effect starts its pin at that value. Matrices start at identity, and
        /// resource pins start empty or at the device's white texture.
        /// </summary>
        private static Action TryGetInputResult(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectVariable effectVar)
        {
            // These sinks are declared up front and assigned inside their case; each returned
            // lambda captures only the one assigned in its own case.
            IDataSink<Matrix> mat44;
            IDataSink<Texture1dReadView> tex1Var;
            IDataSink<Texture2dReadView> tex2Var;
            IDataSink<Texture3dReadView> tex3Var;

            IDataSink<StructuredBufferReadView> sbPinVar;
            IDataSink<RawBufferReadView> rbPin;
            IDataSink<SharpDX.Direct3D11.SamplerState> smpPin;

            // Variables carrying a semantic get no pin and no action from this matcher.
            if (!string.IsNullOrEmpty(effectVar.Semantic))
            {
                return null;
            }

            // The pin name starts as the variable name and is passed by ref, so the uiname
            // annotation can replace it.
            string name = effectVar.Name;
            effectVar.TryGetStringAnnotationByName("uiname", ref name);

            // asparam starts false, so a variable becomes a data sink unless annotated
            // asparam=true; the value cases that check asData then call CreateParameter instead.
            bool asParam = false;
            effectVar.TryGetBoolAnnotationByName("asparam", ref asParam);
            bool asData = !asParam;

            string typeName = effectVar.TypeName;
            switch (typeName)
            {
                // Matrices never consult asData or the variable's own value: they always get a
                // data sink that starts at identity.
                case "float4x4":
                    {
                        mat44 = container.CreateDataSink(name, Matrix.Identity);
                        // The closure reads mat44.Value when invoked, not when created, so later
                        // changes to the pin reach the effect on the next call.
                        return () =>
                        {
                            effectVar.TrySetMatrix(mat44.Value);
                        };
                    }
                case "bool":
                    {
                        bool initVal = false;
                        // The pin's default is whatever TryGetBool writes into initVal, which is
                        // the effect's declared value when it can be read.
                        effectVar.TryGetBool(out initVal);
                        if (asData)
                        {
                            var boolPin = container.CreateDataSink<bool>(name, initVal);
                            return () =>
                            {
                                effectVar.TrySetBool(boolPin.Value);
                            };
                        }
                        else
                        {
                            // Parameter branch: same setter, but the pin comes from
                            // CreateParameter rather than CreateDataSink.
                            var boolPin = container.CreateParameter<bool>(name, initVal);
                            return () =>
                            {
                                effectVar.TrySetBool(boolPin.Value);
                            };
                        }
                    }
                case "float":
                    {
                        float initVal = 0;
                        // The float default is taken from the effect the same way as for bool.
                        effectVar.TryGetFloat(out initVal);

                        if (asData)
                        {
                            var floatPin = container.CreateDataSink<float>(name, initVal);
                            return () =>
                            {
                                effectVar.TrySetFloat(floatPin.Value);
                            };
                        }
                        else
                        {
                            var floatPin = container.CreateParameter<float>(name, initVal);
                            return () =>
                            {
                                effectVar.TrySetFloat(floatPin.Value);
                            };
                        }
                    }
                case "int":
                    {
                        int initVal = 0;
                        // Integer variables follow the same data-or-parameter split as bool and
                        // float.
                        effectVar.TryGetInt(out initVal);
                        if (asData)
                        {
                            var intPin = container.CreateDataSink<int>(name, initVal);
                            return () =>
                            {
                                effectVar.TrySetInt(intPin.Value);
                            };
                        }
                        else
                        {
                            var intPin = container.CreateParameter<int>(name, initVal);
                            return () =>
                            {
                                effectVar.TrySetInt(intPin.Value);
                            };
                        }
                    }
                case "uint":
                    {
                        // The scalar uint case reads through the int getter and casts. In C#'s
                        // default unchecked context the cast keeps the bit pattern, so a stored -1
                        // becomes a default of 4294967295.
                        uint initVal = 0U;
                        int initInt = 0;
                        effectVar.TryGetInt(out initInt);
                        initVal = (uint)initInt;
                        if (asData)
                        {

                            var uintPin = container.CreateDataSink<uint>(name, initVal);
                            return () =>
                            {
                                // Casting back to int keeps the same 32 bits, so a pin value of
                                // 4294967295 is written as -1, matching the uint's bit pattern.
                                effectVar.TrySetInt((int)uintPin.Value);
                            };
                        }
                        else
                        {
                            var uintPin = container.CreateParameter<uint>(name, initVal);
                            return () =>
                            {
                                // The parameter branch round-trips through int in the same way.
                                effectVar.TrySetInt((int)uintPin.Value);
                            };
                        }
                    }
                case "float2":
                    {
                        Vector2 initVal = Vector2.Zero;
                        // The declared float2 value is read and then copied component by component
                        // into the pin default.
                        effectVar.TryGetVector2(out initVal);
                        if (asData)
                        {
                            var vec2Var = container.CreateDataSink<Vector2>(name, new Vector2(initVal.X, initVal.Y));
                            return () =>
                            {
                                effectVar.TrySetVector2(vec2Var.Value);
                            };
                        }
                        else
                        {
                            var vec2Var = container.CreateParameter<Vector2>(name, new Vector2(initVal.X, initVal.Y));
                            return () =>
                            {
                                effectVar.TrySetVector2(vec2Var.Value);
                            };
                        }
                    }
                case "float3":
                    {
                        Vector3 initVal = Vector3.Zero;
                        effectVar.TryGetVector3(out initVal);

                        // Both annotations are read before the data/parameter split, but they only
                        // matter on the data path: an asparam float3 always becomes a plain
                        // Vector3 parameter, even when marked color.
                        bool isColor = false;
                        effectVar.TryGetBoolAnnotationByName("color", ref isColor);

                        bool premul = false;
                        effectVar.TryGetBoolAnnotationByName("premul", ref premul);

                        if (asData)
                        {
                            // A color-annotated float3 gets a Color4 pin, while the effect still
                            // receives only three components.
                            if (isColor)
                            {
                                if (premul)
                                {
                                    // Alpha is forced to 1 in the default, so while the pin is
                                    // unchanged the premultiplied RGB equals the effect's declared
                                    // RGB.
                                    Color4 initCol = new Color4(initVal.X, initVal.Y, initVal.Z, 1.0f);
                                    var colVar = container.CreateDataSink<Color4>(name, initCol);
                                    return () =>
                                    {
                                        Color4 c = colVar.Value;
                                        // RGB is scaled by alpha and alpha itself is dropped; for
                                        // example, (1, 0.5, 0.2) with alpha 0.5 is written as
                                        // (0.5, 0.25, 0.1).
                                        effectVar.TrySetVector3(new Vector3(c.Red * c.Alpha, c.Green * c.Alpha, c.Blue * c.Alpha));
                                    };
                                }
                                else
                                {
                                    Color4 initCol = new Color4(initVal.X, initVal.Y, initVal.Z, 1.0f);
                                    var colVar = container.CreateDataSink<Color4>(name, initCol);
                                    return () =>
                                    {
                                        // ToVector3 takes Red, Green and Blue unscaled and
                                        // discards alpha.
                                        effectVar.TrySetVector3(colVar.Value.ToVector3());
                                    };
                                }
                            }
                            // Reached only when the color annotation is false; the value passes
                            // straight through as a Vector3.
                            var vecVar = container.CreateDataSink<Vector3>(name, new Vector3(initVal.X, initVal.Y, initVal.Z));
                            return () =>
                            {
                                effectVar.TrySetVector3(vecVar.Value);
                            };
                        }
                        else
                        {

                            // The parameter path always uses Vector3, whatever the color and
                            // premul annotations say.
                            var vec3Var = container.CreateParameter<Vector3>(name, new Vector3(initVal.X, initVal.Y, initVal.Z));
                            return () =>
                            {
                                effectVar.TrySetVector3(vec3Var.Value);
                            };
                        }
                    }
                case "float4":
                    {
                        Vector4 initVal = Vector4.Zero;
                        effectVar.TryGetVector4(out initVal);

                        // Unlike the other value cases, float4 never looks at asData, so an
                        // asparam float4 still gets a data sink.
                        bool isColor = false;
                        effectVar.TryGetBoolAnnotationByName("color", ref isColor);

                        bool premul = false;
                        effectVar.TryGetBoolAnnotationByName("premul", ref premul);

                        if (isColor)
                        {
                            if (premul)
                            {
                                // The default keeps the effect's declared W as its alpha.
                                Color4 initCol = new Color4(initVal.X, initVal.Y, initVal.Z, initVal.W);
                                var colVar = container.CreateDataSink<Color4>(name, initCol);
                                return () =>
                                {
                                    // Color4.Premultiply scales RGB by alpha and keeps alpha, so
                                    // (1, 0.5, 0.2, 0.5) is written as (0.5, 0.25, 0.1, 0.5). The
                                    // cast then maps Red, Green, Blue and Alpha onto X, Y, Z and
                                    // W.
                                    effectVar.TrySetVector4((Vector4)Color4.Premultiply(colVar.Value));
                                };
                            }
                            else
                            {
                                Color4 initCol = new Color4(initVal.X, initVal.Y, initVal.Z, initVal.W);
                                var colVar = container.CreateDataSink<Color4>(name, initCol);
                                return () =>
                                {
                                    // Without premul, the color components pass through unchanged
                                    // as X, Y, Z, W.
                                    effectVar.TrySetVector4((Vector4)colVar.Value);
                                };
                            }
                        }
                        // A float4 without the color annotation goes straight through as a Vector4
                        // data sink.
                        var vecVar = container.CreateDataSink<Vector4>(name, initVal);
                        return () =>
                        {
                            effectVar.TrySetVector4(vecVar.Value);
                        };
                    }
                case "Texture1D":
                case "Texture1DArray":
                    {
                        // 1D textures start with a null view.
                        tex1Var = container.CreateDataSink<Texture1dReadView>(name, null);
                        return () =>
                        {
                            // When the sink holds null, the null-conditional chain yields null and
                            // IntPtr.Zero is passed instead, so an unconnected pin sets a zero
                            // resource pointer rather than throwing.
                            effectVar.TrySetShaderResource(tex1Var.Value?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "Texture2D":
                case "Texture2DArray":
                case "TextureCube":
                    {
                        // 2D, 2D-array and cube textures share one Texture2dReadView sink that
                        // defaults to the device's white texture, so an unconnected pin of these
                        // types passes that texture's view pointer.
                        tex2Var = container.CreateDataSink<Texture2dReadView>(name, graphicsDevice.DefaultTextures.WhiteTexture);
                        return () =>
                        {
                            effectVar.TrySetShaderResource(tex2Var.Value?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "Texture3D":
                    {
                        // 3D textures, like 1D ones, start with a null view and pass IntPtr.Zero
                        // until a view arrives.
                        tex3Var = container.CreateDataSink<Texture3dReadView>(name, null);
                        return () =>
                        {
                            effectVar.TrySetShaderResource(tex3Var.Value?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "StructuredBuffer":
                    {
                        // Structured buffers bind through the same shader-resource setter as
                        // textures, using the view's native pointer.
                        sbPinVar = container.CreateDataSink<StructuredBufferReadView>(name, null);
                        return () =>
                        {
                            effectVar.TrySetShaderResource(sbPinVar.Value?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "ByteAddressBuffer":
                    {

                        // Byte-address buffers are fed by a RawBufferReadView sink and also start
                        // null.
                        rbPin = container.CreateDataSink<RawBufferReadView>(name, null);
                        return () =>
                        {
                            effectVar.TrySetShaderResource(rbPin.Value?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "SamplerState":
                    {
                        // Samplers are passed by the SamplerState's own native pointer, with no
                        // view in between; a null sink value passes IntPtr.Zero through
                        // TrySetSampler.
                        smpPin = container.CreateDataSink<SharpDX.Direct3D11.SamplerState>(name, null);
                        return () =>
                        {
                            effectVar.TrySetSampler(smpPin.Value?.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
            }
            // Any other type name, such as float3x3 or a struct, leaves the variable without a
            // pin.
            return null;
        }

        /// <summary>
        /// Mirrors TryGetInputResult, but data sinks hold a Spread and each closure indexes it with
        /// k. Defaults are single-element spreads built from the variable's value, while parameters
        /// stay scalar. Some choices differ from the scalar matcher. uint uses the unsigned
        /// accessors directly. Texture2DArray and TextureCube get their own sink that starts from
        /// SingleItemDefault rather than the white texture.
        /// </summary>
        private static Action<int> TryGetInputResultAsSpread(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectVariable effectVar)
        {

            IDataSink<Spread<Matrix>> mat44;
            IDataSink<Spread<SharpDX.Direct3D11.SamplerState>> smpPin;
            IDataSink<Spread<Texture1dReadView>> tex1Var;
            // tex2Var serves only Texture2D; tex2aVar serves the Texture2DArray and TextureCube
            // case, which has a different default.
            IDataSink<Spread<Texture2dReadView>> tex2Var, tex2aVar;
            IDataSink<Spread<Texture3dReadView>> tex3Var;
            IDataSink<Spread<StructuredBufferReadView>> sbPinVar;
            IDataSink<Spread<RawBufferReadView>> rbPin;

            // Variables with a semantic are skipped here just as in the scalar matcher.
            if (!string.IsNullOrEmpty(effectVar.Semantic))
            {
                return null;
            }

            string name = effectVar.Name;
            effectVar.TryGetStringAnnotationByName("uiname", ref name);

            bool asParam = false;
            effectVar.TryGetBoolAnnotationByName("asparam", ref asParam);
            bool asData = !asParam;

            string typeName = effectVar.TypeName;
            switch (typeName)
            {
                case "float4x4":
                    {
                        // A single identity matrix is the default; as in the scalar path, matrices
                        // ignore asData.
                        Spread<Matrix> initVal = Spread<Matrix>.SingleItem(Matrix.Identity);
                        mat44 = container.CreateDataSink<Spread<Matrix>>(name, initVal);
                        return k =>
                        {
                            // k goes straight to the spread's indexer, with no range check in this
                            // code.
                            effectVar.TrySetMatrix(mat44.Value[k]);
                        };
                    }
                case "bool":
                    {
                        bool initVal0 = false;
                        effectVar.TryGetBool(out initVal0);
                        if (asData)
                        {
                            // The declared bool becomes the only element of the default spread.
                            Spread<bool> initVal = Spread<bool>.SingleItem(initVal0);
                            var boolPin = container.CreateDataSink<Spread<bool>>(name, initVal);
                            return k =>
                            {
                                effectVar.TrySetBool(boolPin.Value[k]);
                            };
                        }
                        else
                        {
                            // The parameter variant is a scalar, so every k writes the same value.
                            var boolPin = container.CreateParameter<bool>(name, initVal0);
                            return k =>
                            {
                                effectVar.TrySetBool(boolPin.Value);
                            };
                        }
                    }
                case "float":
                    {
                        float initVal0 = 0;
                        effectVar.TryGetFloat(out initVal0);
                        if (asData)
                        {

                            Spread<float> initVal = Spread<float>.SingleItem(initVal0);
                            // Float data pins hold a spread whose first element is the effect's
                            // declared value.
                            var floatPin = container.CreateDataSink<Spread<float>>(name, initVal);
                            return k =>
                            {
                                effectVar.TrySetFloat(floatPin.Value[k]);
                            };
                        }
                        else
                        {
                            // As with bool, the float parameter ignores k.
                            var floatPin = container.CreateParameter<float>(name, initVal0);
                            return k =>
                            {
                                effectVar.TrySetFloat(floatPin.Value);
                            };
                        }
                    }
                case "int":
                    {
                        int initVal0 = 0;
                        effectVar.TryGetInt(out initVal0);
                        if (asData)
                        {
                            Spread<int> initVal = Spread<int>.SingleItem(initVal0);
                            var intPin = container.CreateDataSink<Spread<int>>(name, initVal);
                            return k =>
                            {
                                effectVar.TrySetInt(intPin.Value[k]);
                            };
                        }
                        else
                        {
                            // The int parameter also ignores k and writes its single value for
                            // every element.
                            var intPin = container.CreateParameter<int>(name, initVal0);
                            return k =>
                            {
                                effectVar.TrySetInt(intPin.Value);
                            };
                        }
                    }
                case "uint":
                    {
                        uint initVal0 = 0;
                        // Unlike the scalar matcher, uint is read and written through the unsigned
                        // accessors, with no int round trip or cast.
                        effectVar.TryGetUInt(out initVal0);
                        if (asData)
                        {
                            Spread<uint> initVal = Spread<uint>.SingleItem(initVal0);
                            var uintPin = container.CreateDataSink<Spread<uint>>(name, initVal);
                            return k =>
                            {
                                effectVar.TrySetUInt(uintPin.Value[k]);
                            };
                        }
                        else
                        {
                            var uintPin = container.CreateParameter<uint>(name, initVal0);
                            return k =>
                            {
                                // The uint parameter ignores k like the other scalar parameters.
                                effectVar.TrySetUInt(uintPin.Value);
                            };
                        }
                    }
                case "float2":
                    {
                        Vector2 initVal0 = Vector2.Zero;
                        effectVar.TryGetVector2(out initVal0);
                        if (asData)
                        {
                            // The default spread is built empty, and SetScalar then stores the
                            // declared value in it.
                            Spread<Vector2> initVal = new Spread<Vector2>() { };
                            initVal.SetScalar(new Vector2(initVal0.X, initVal0.Y));
                            var vec2Var = container.CreateDataSink<Spread<Vector2>>(name, initVal);
                            return k =>
                            {
                                effectVar.TrySetVector2(vec2Var.Value[k]);
                            };
                        }
                        else
                        {
                            // As a parameter, float2 stays a single Vector2 shared by all k.
                            var vec2Var = container.CreateParameter<Vector2>(name, new Vector2(initVal0.X, initVal0.Y));
                            return k =>
                            {
                                effectVar.TrySetVector2(vec2Var.Value);
                            };
                        }
                    }
                case "float3":
                    {
                        Vector3 initVal0;
                        effectVar.TryGetVector3(out initVal0);

                        bool isColor = false;
                        // Unlike the scalar matcher, premul is read only inside the color branch,
                        // but each annotation combination leads to the same kind of write.
                        effectVar.TryGetBoolAnnotationByName("color", ref isColor);

                        if (asData)
                        {
                            if (isColor)
                            {
                                bool premul = false;
                                effectVar.TryGetBoolAnnotationByName("premul", ref premul);
                                if (premul)
                                {
                                    // Alpha is forced to 1 in the default element, so until the
                                    // pin changes, the premultiplied RGB equals the declared RGB.
                                    Color4 initCol0 = new Color4(initVal0.X, initVal0.Y, initVal0.Z, 1.0f);
                                    Spread<Color4> initCol = Spread<Color4>.SingleItem(initCol0);
                                    var colVar = container.CreateDataSink<Spread<Color4>>(name, initCol);
                                    return k =>
                                    {
                                        // This path writes the RGB of the premultiplied color as a
                                        // three-component vector, like the other float3 paths.
                                        effectVar.TrySetVector3(Color4.Premultiply(colVar.Value[k]).ToVector3());
                                    };
                                }
                                else
                                {
                                    // Non-premultiplied colors pass their RGB unscaled, dropping
                                    // alpha per element.
                                    Color4 initCol0 = new Color4(initVal0.X, initVal0.Y, initVal0.Z, 1.0f);
                                    Spread<Color4> initCol = Spread<Color4>.SingleItem(initCol0);
                                    var colVar = container.CreateDataSink<Spread<Color4>>(name, initCol);
                                    return k =>
                                    {
                                        effectVar.TrySetVector3(colVar.Value[k].ToVector3());
                                    };
                                }
                            }
                            else
                            {
                                // Plain float3 data uses the same empty-spread-then-SetScalar
                                // construction as float2.
                                Spread<Vector3> initVal = new Spread<Vector3>() { };
                                initVal.SetScalar(new Vector3(initVal0.X, initVal0.Y, initVal0.Z));
                                var vec3Var = container.CreateDataSink<Spread<Vector3>>(name, initVal);
                                return k =>
                                {
                                    effectVar.TrySetVector3(vec3Var.Value[k]);
                                };
                            }
                        }
                        else
                        {

                            // The float3 parameter is a scalar Vector3, so color annotations have
                            // no effect and k is ignored.
                            var vec3Var = container.CreateParameter<Vector3>(name, new Vector3(initVal0.X, initVal0.Y, initVal0.Z));
                            return k =>
                            {
                                effectVar.TrySetVector3(vec3Var.Value);
                            };
                        }


                    }
                case "float4":
                    {
                        Vector4 initVal0;
                        // As in the scalar matcher, float4 does not consult asData, so it always
                        // becomes a spread data sink.
                        effectVar.TryGetVector4(out initVal0);

                        bool isColor = false;
                        effectVar.TryGetBoolAnnotationByName("color", ref isColor);

                        if (isColor)
                        {
                            bool premul = false;
                            effectVar.TryGetBoolAnnotationByName("premul", ref premul);
                            if (premul)
                            {
                                // The default element keeps the declared W as alpha.
                                Color4 initCol0 = new Color4(initVal0.X, initVal0.Y, initVal0.Z, initVal0.W);
                                Spread<Color4> initCol = Spread<Color4>.SingleItem(initCol0);
                                var colVar = container.CreateDataSink<Spread<Color4>>(name, initCol);
                                return k =>
                                {
                                    // Each element is premultiplied on its own; if element k is
                                    // (0.8, 0.4, 0, 0.25), the write is (0.2, 0.1, 0, 0.25).
                                    effectVar.TrySetVector4((Vector4)Color4.Premultiply(colVar.Value[k]));
                                };
                            }
                            else
                            {
                                Color4 initCol0 = new Color4(initVal0.X, initVal0.Y, initVal0.Z, initVal0.W);
                                Spread<Color4> initCol = Spread<Color4>.SingleItem(initCol0);
                                var colVar = container.CreateDataSink<Spread<Color4>>(name, initCol);
                                return k =>
                                {
                                    // Without premul, element k's Red, Green, Blue and Alpha go to
                                    // X, Y, Z and W unchanged.
                                    effectVar.TrySetVector4((Vector4)colVar.Value[k]);
                                };
                            }
                        }
                        else
                        {
                            // Non-color float4 data starts as a one-element spread of the declared
                            // value.
                            Spread<Vector4> initVal = Spread<Vector4>.SingleItem(initVal0);
                            var vecVar = container.CreateDataSink<Spread<Vector4>>(name, initVal);
                            return k =>
                            {
                                effectVar.TrySetVector4(vecVar.Value[k]);
                            };
                        }
                    }
                case "SamplerState":
                    {
                        // The default is a one-element spread holding null, so index 0 passes
                        // IntPtr.Zero until a sampler is supplied.
                        smpPin = container.CreateDataSink<Spread<SharpDX.Direct3D11.SamplerState>>(name, Spread<SharpDX.Direct3D11.SamplerState>.SingleItem(null));
                        return k =>
                        {
                            // A null element at k passes IntPtr.Zero rather than throwing.
                            effectVar.TrySetSampler(smpPin.Value[k]?.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "Texture1D":
                case "Texture1DArray":
                    {
                        // 1D and 1D-array textures share one spread sink whose default comes from
                        // SingleItemDefault.
                        tex1Var = container.CreateDataSink<Spread<Texture1dReadView>>(name, Spread<Texture1dReadView>.SingleItemDefault());
                        return k =>
                        {
                            // Each element is resolved separately, so a spread mixing views and
                            // nulls passes real pointers for some k and IntPtr.Zero for others.
                            effectVar.TrySetShaderResource(tex1Var.Value[k]?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "Texture2D":
                    {
                        // Only plain Texture2D defaults to the white texture in spread form.
                        tex2Var = container.CreateDataSink<Spread<Texture2dReadView>>(name, Spread<Texture2dReadView>.SingleItem(graphicsDevice.DefaultTextures.WhiteTexture));
                        return k =>
                        {
                            effectVar.TrySetShaderResource(tex2Var.Value[k]?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "Texture2DArray":
                case "TextureCube":
                    {
                        // Texture2DArray and TextureCube share the Texture2dReadView element type
                        // with Texture2D but not its default: unlike the scalar matcher, they
                        // start from SingleItemDefault rather than the white texture.
                        tex2aVar = container.CreateDataSink<Spread<Texture2dReadView>>(name, Spread<Texture2dReadView>.SingleItemDefault());
                        return k =>
                        {
                            effectVar.TrySetShaderResource(tex2aVar.Value[k]?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "Texture3D":
                    {
                        // 3D textures use their own spread sink with a SingleItemDefault start.
                        tex3Var = container.CreateDataSink<Spread<Texture3dReadView>>(name, Spread<Texture3dReadView>.SingleItemDefault());
                        return k =>
                        {
                            effectVar.TrySetShaderResource(tex3Var.Value[k]?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "StructuredBuffer":
                    {
                        // Structured buffers bind per element through the same shader-resource
                        // setter as textures.
                        sbPinVar = container.CreateDataSink<Spread<StructuredBufferReadView>>(name, Spread<StructuredBufferReadView>.SingleItemDefault());
                        return k =>
                        {
                            effectVar.TrySetShaderResource(sbPinVar.Value[k]?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
                case "ByteAddressBuffer":
                    {
                        // Byte-address buffers follow the same per-element pattern, using
                        // RawBufferReadView.
                        rbPin = container.CreateDataSink<Spread<RawBufferReadView>>(name, Spread<RawBufferReadView>.SingleItemDefault());
                        return k =>
                        {
                            effectVar.TrySetShaderResource(rbPin.Value[k]?.View.NativePointer ?? System.IntPtr.Zero);
                        };
                    }
            }
            // Any other type name leaves the variable without a spread pin or action.
            return null;
        }
    }
}
