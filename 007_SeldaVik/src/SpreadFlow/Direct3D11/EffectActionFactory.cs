/*
 * Turns every global variable of a compiled Direct3D 11 effect into a binding that writes a value
 * into that variable when the effect is used. ProcessEffect walks the variables in index order and
 * tries three matchers in turn: per-object actions keyed by semantic (world matrices, draw index,
 * bounds), per-render actions keyed by semantic (view and projection matrices, target size, back
 * buffer, counts), and graph-facing inputs for variables that have no semantic, created through
 * the container as data sinks or parameters. A variable that none of them accepts is recorded as
 * an orphan, and the whole list goes to EffectActionAggregator. Each returned delegate captures
 * its typed effect variable, so the lookup and type checks run once and later calls only set
 * values.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Input;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SeldaVik.SpreadFlow.Direct3D11
{
    /// <summary>
    /// Stateless: every binding produced here lives only inside the delegates it returns, so the
    /// same effect can be processed again to get a fresh set of bindings.
    /// </summary>
    public static class EffectActionFactory
    {
        /// <summary>
        /// The order of the matchers decides the category. For example, a float4x4 with semantic
        /// WORLD becomes a local action, one with VIEW a global action, one with no semantic an
        /// input pin, and one with an unknown semantic such as FOO reaches TryGetInputResult, gets
        /// null and ends up as an orphan.
        /// </summary>
        public static EffectActionAggregatorResult ProcessEffect(RenderDevice device, IRootNodeContainer container, EffectInstance effect)
        {
            // One result per variable that is not skipped, in the effect's variable order; the
            // aggregator receives them in this order.
            List<EffectActionResult> results = new List<EffectActionResult>();
            // Names of constant buffers whose member variables are to be skipped; the check below
            // only reads this list.
            List<string> cbnames = new List<string>();
            // Iterates effect globals by index, so every global variable, including those inside
            // constant buffers, is visited once.
            for(int i = 0; i < effect.Effect.Description.GlobalVariableCount; i++)
            {
                var effectVar = effect.Effect.GetVariableByIndex(i);

                // The IsValid check guards against variables outside any constant buffer, whose
                // parent handle is not usable; only after that is the buffer name compared.
                if (effectVar.ParentConstantBuffer != null && effectVar.ParentConstantBuffer.IsValid && cbnames.Contains(effectVar.ParentConstantBuffer.Description.Name))
                    continue;

                // Local actions are tried first because they need per-object settings (world
                // transform, draw index, geometry) in addition to the render settings.
                var local = TryGetLocalAction(effectVar);
                if(local != null)
                {
                    results.Add(EffectActionResult.Local(local));
                    continue;
                }
                var global = TryGetGlobalAction(effectVar);
                if (global != null)
                {
                    results.Add(EffectActionResult.Global(global));
                    continue;
                }
                // Only reached for variables no semantic matcher accepted; the tuple pairs a
                // slice-count source with a per-slice setter.
                var input = TryGetInputResult(device, container, effectVar);
                if (input != null)
                {
                    results.Add(EffectActionResult.InputPin(input.Item1, input.Item2));
                    continue;
                }
                // Orphans keep the raw variable so the aggregator can still report or handle it.
                results.Add(EffectActionResult.Orphan(effectVar));
            }
            return EffectActionAggregator.Aggregate(results);
        }
        /// <summary>
        /// Returns a per-render action for a recognised semantic and type, or null. Matching is by
        /// exact, case-sensitive string comparison of both the HLSL type name and the semantic.
        /// </summary>
        private static Action<DX11RenderSettings> TryGetGlobalAction(EffectVariable effectVar)
        {
            // Requires float4x4 specifically, so a matrix of another shape with one of these
            // semantics falls through to the later checks and returns null.
            if (effectVar.AsMatrix() != null && effectVar.TypeInfo.Description.TypeName == "float4x4")
            {
                var matVar = effectVar.AsMatrix();
                // Each case captures matVar and recomputes the derived matrix on every call, so
                // changes to the render settings between calls are picked up.
                switch (effectVar.Description.Semantic)
                {
                    case "VIEW":
                        return (gs) =>
                        {
                            matVar.SetMatrix(gs.View);
                        };
                    // The projection semantics all read NormalizedProjection, not a raw projection
                    // field.
                    case "PROJECTION":
                        return (gs) =>
                        {
                            matVar.SetMatrix(gs.NormalizedProjection);
                        };
                    case "VIEWPROJECTION":
                        return (gs) =>
                        {
                            matVar.SetMatrix(gs.ViewProjection);
                        };
                    case "VIEWINVERSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(gs.View));
                        };
                    case "PROJECTIONINVERSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(gs.NormalizedProjection));
                        };
                    case "VIEWPROJECTIONINVERSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(gs.ViewProjection));
                        };
                    case "VIEWTRANSPOSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Transpose(gs.View));
                        };
                    case "PROJECTIONTRANSPOSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Transpose(gs.NormalizedProjection));
                        };
                    case "VIEWPROJECTIONTRANSPOSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Transpose(gs.ViewProjection));
                        };
                    case "PROJECTIONINVERSETRANSPOSE":
                        // The inverse of the transpose equals the transpose of the inverse, so
                        // this matches the usual inverse-transpose matrix of the projection.
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(Matrix.Transpose(gs.NormalizedProjection)));
                        };
                    case "VIEWINVERSETRANSPOSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(Matrix.Transpose(gs.View)));
                        };
                    case "VIEWPROJECTIONINVERSETRANSPOSE":
                        return (gs) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(Matrix.Transpose(gs.ViewProjection)));
                        };
                    default:
                        break;
                }
            }
            // A UAV with semantic BACKBUFFER is bound to the current render target's unordered
            // view.
            if(effectVar.AsUnorderedAccessView() != null)
            {
                var uavVar = effectVar.AsUnorderedAccessView();
                if(uavVar.Description.Semantic == "BACKBUFFER")
                {
                    return (gS) =>
                    {
                        // With no back buffer the variable is left unchanged rather than cleared.
                        if (gS.BackBuffer != null)
                            uavVar.Set(gS.BackBuffer.UnorderedView, gS.ResetCounter ? gS.CounterValue : -1);
                    };
                }
            }
            if(effectVar.AsScalar() != null) 
            {
                var scVar = effectVar.AsScalar();
                var typeName = scVar.TypeInfo.Description.TypeName;
                // The same semantic can appear with int or float type; the type name chooses the
                // overload of Set, for example a draw count of 8 is written as 8 or 8.0f.
                if(typeName == "int" && scVar.Description.Semantic == "DRAWCOUNT")
                {
                    return (gS) =>
                    {
                        scVar.Set(gS.DrawCallCount);
                    };
                }
                else if (typeName == "float" && scVar.Description.Semantic == "DRAWCOUNT")
                {
                    return (gS) =>
                    {
                        scVar.Set((float)gS.DrawCallCount);
                    };
                }
                else if (typeName == "float" && scVar.Description.Semantic == "INVDRAWCOUNT")
                {
                    return (gS) =>
                    {
                        // With a draw count of 4 this writes 0.25; a count of 0 gives a float
                        // division result of infinity instead of an exception.
                        scVar.Set(1.0f/(float)gS.DrawCallCount);
                    };
                }
                else if (typeName == "int" && scVar.Description.Semantic == "VIEWPORTCOUNT")
                {
                    return (gS) =>
                    {
                        scVar.Set(gS.ViewportCount);
                    };
                }
                else if (typeName == "int" && scVar.Description.Semantic == "VIEWPORTINDEX")
                {
                    return (gS) =>
                    {
                        scVar.Set(gS.ViewportIndex);
                    };
                }
                else if (typeName == "int" && scVar.Description.Semantic == "ELEMENTCOUNT")
                {
                    return (gS) =>
                    {
                        scVar.Set(gS.RenderWidth);
                    };
                }
                else if (typeName == "float" && scVar.Description.Semantic == "ELEMENTCOUNT")
                {
                    return (gS) =>
                    {
                        scVar.Set(gS.RenderWidth);
                    };
                }
            }
            // Vector semantics depend on width: TARGETSIZE maps to (w, h) for float2, (w, h, d)
            // for float3 and (w, h, 1/w, 1/h) for float4.
            if (effectVar.AsVector() != null)
            {
                var vecVar = effectVar.AsVector();
                var typeName = vecVar.TypeInfo.Description.TypeName;
                if(typeName == "float2" && vecVar.Description.Semantic == "TARGETSIZE")
                {
                    return (gS) =>
                    {
                        vecVar.Set(new SharpDX.Vector2(gS.RenderWidth, gS.RenderHeight));
                    };
                }
                else if (typeName == "float2" && vecVar.Description.Semantic == "INVTARGETSIZE")
                {
                    return (gS) =>
                    {
                        vecVar.Set(new SharpDX.Vector2(1.0f/gS.RenderWidth, 1.0f/gS.RenderHeight));
                    };
                }
                else if (typeName == "float4" && vecVar.Description.Semantic == "TARGETSIZE")
                {
                    return (gS) =>
                    {
                        // For a 1920 x 1080 target this writes (1920, 1080, about 0.00052, about
                        // 0.00093).
                        vecVar.Set(new SharpDX.Vector4(gS.RenderWidth, gS.RenderHeight, 1.0f / gS.RenderWidth, 1.0f / gS.RenderHeight));
                    };
                }
                else if (typeName == "float3" && vecVar.Description.Semantic == "TARGETSIZE")
                {
                    return (gS) =>
                    {
                        vecVar.Set(new SharpDX.Vector3(gS.RenderWidth, gS.RenderHeight, gS.RenderDepth));
                    };
                }
                else if (typeName == "float3" && vecVar.Description.Semantic == "INVTARGETSIZE")
                {
                    return (gS) =>
                    {
                        vecVar.Set(new SharpDX.Vector3(1.0f/gS.RenderWidth, 1.0f/gS.RenderHeight, 1.0f / gS.RenderDepth));
                    };
                }
                else if (typeName == "float3" && vecVar.Description.Semantic == "CAMERAPOSITION")
                {
                    return (gs) =>
                    {
                        // The translation of the inverse view matrix is the camera's position in
                        // world space.
                        vecVar.Set(SharpDX.Matrix.Invert(gs.View).TranslationVector);
                    };
                }
            }
            // A recognised type with an unknown or missing semantic also ends here.
            return null;
        }
        /// <summary>
        /// Returns a per-object action taking the object settings and the render settings, or null
        /// when the semantic and type do not match.
        /// </summary>
        private static Action<DX11ObjectRenderSettings, DX11RenderSettings> TryGetLocalAction(EffectVariable effectVar)
        {
            var typeName = effectVar.TypeInfo.Description.TypeName;
            if(effectVar.AsMatrix() != null && typeName == "float4x4")
            {
                var matVar = effectVar.AsMatrix();

                // This switch has no default; an unmatched semantic leaves the switch and, because
                // the type is float4x4, fails the later int and float3 checks and returns null.
                switch (effectVar.Description.Semantic)
                {
                    case "WORLD":
                        return (oS, gS) =>
                        {
                            matVar.SetMatrix(ref oS.WorldTransform);
                        };
                    case "WORLDTRANSPOSE":
                        return (oS, gS) =>
                        {
                            matVar.SetMatrix(Matrix.Transpose(oS.WorldTransform));
                        };
                    case "WORLDINVERSETRANSPOSE":
                        return (oS, gS) =>
                        {
                            // Transposing the inverse world matrix gives the matrix used to
                            // transform normals.
                            matVar.SetMatrix(Matrix.Transpose(Matrix.Invert(oS.WorldTransform)));
                        };
                    case "WORLDINVERSE":
                        return (oS, gS) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(oS.WorldTransform));
                        };
                    case "WORLDVIEW":
                        return (oS, gS) =>
                        {
                            // Row-vector order: world is applied first, then view, matching how
                            // SharpDX multiplies matrices.
                            matVar.SetMatrix(oS.WorldTransform * gS.View);
                        };
                    case "WORLDVIEWINVERSE":
                        return (oS, gS) =>
                        {
                            matVar.SetMatrix(Matrix.Invert(oS.WorldTransform * gS.View));
                        };
                    case "WORLDVIEWPROJECTION":
                        return (oS, gS) =>
                        {
                            matVar.SetMatrix(oS.WorldTransform * gS.ViewProjection);
                        };
                }

            }
            // The type is checked by name before AsScalar, so only an int variable can get the
            // DRAWINDEX action.
            if(typeName == "int")
            {
                var intVar = effectVar.AsScalar();
                switch (effectVar.Description.Semantic)
                {
                    case "DRAWINDEX":
                        return (oS, gS) =>
                        {
                            intVar.Set(oS.DrawCallIndex);
                        };
                    default:
                        break;
                }
            }
            if (typeName == "float3")
            {
                var vecVar = effectVar.AsVector();
                switch (effectVar.Description.Semantic)
                {
                    case "BOUNDINGMIN":
                        return (oS, gS) =>
                        {
                            // Geometry without a bounding box writes a zero vector rather than
                            // leaving the previous object's value in place.
                            vecVar.Set(oS.Geometry.HasBoundingBox ? oS.Geometry.BoundingBox.Minimum : Vector3.Zero);
                        };
                    case "BOUNDINGMAX":
                        return (oS, gS) =>
                        {
                            vecVar.Set(oS.Geometry.HasBoundingBox ? oS.Geometry.BoundingBox.Maximum : Vector3.Zero);
                        };
                    case "BOUNDINGSCALE":
                        return (oS, gS) =>
                        {
                            // Box size per axis; for minimum (-1, 0, -2) and maximum (1, 2, 2)
                            // this writes (2, 2, 4).
                            vecVar.Set(oS.Geometry.HasBoundingBox ? oS.Geometry.BoundingBox.Maximum - oS.Geometry.BoundingBox.Minimum : Vector3.Zero);
                        };
                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a graph input for a variable without a semantic and returns a function giving
        /// its slice count and a setter that writes slice i into the variable, or null for an
        /// unsupported type.
        /// </summary>
        private static Tuple<Func<ISliceCount>, Action<int>> TryGetInputResult(RenderDevice device, IRootNodeContainer container, EffectVariable effectVar)
        {
            // Variables with any semantic never become inputs, which keeps semantic bindings from
            // also appearing as pins.
            if(!String.IsNullOrEmpty(effectVar.Description.Semantic))
            {
                return null;
            }

            var annuiname = effectVar.GetAnnotationByName("uiname");
            var annasparam = effectVar.GetAnnotationByName("asparam");
            // The pin is named after the variable unless a string uiname annotation gives another
            // name.
            var name = effectVar.Description.Name;
            if(annuiname != null && annuiname.AsString() != null)
            {
                name = annuiname.AsString().GetString();
            }
            // By default the input is a spread-valued data sink; an asparam annotation that reads
            // true switches to a single-value parameter instead.
            bool outparam = true;
            if(annasparam != null && annasparam.AsScalar() != null)
            {
                outparam = !annasparam.AsScalar().GetBool();
            }

            //Matrices
            if (effectVar.TypeInfo.Description.TypeName == "float4x4") 
            {
                // Matrix inputs start with the identity matrix, not the value stored in the
                // effect, and ignore asparam.
                var mat44 = container.CreateDataSink(name, SeldaVik.Core.Collections.Spread<SharpDX.Matrix>.SingleItem(SharpDX.Matrix.Identity));
                var mat44Var = effectVar.AsMatrix();
                // Both lambdas read mat44.Value on every call, so a spread assigned to the sink
                // later is seen by the count and by the setter.
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>{
                    return mat44.Value;
                },(i)=>{
                    mat44Var.SetMatrix(mat44.Value[i]);
                });
            }
            else if (effectVar.TypeInfo.Description.TypeName == "bool")
            {
                var blVar = effectVar.AsScalar();
                if (outparam)
                {
                    // Data sinks are seeded with the variable's current value from the effect, so
                    // the shader's declared default becomes the initial pin value.
                    var bl = container.CreateDataSink(name, Spread<bool>.SingleItem(blVar.GetBool()));
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return bl.Value;
                        }, (i) =>
                        {
                            blVar.Set(bl.Value[i]);
                        });
                }
                else
                {
                    var bl = container.CreateParameter<float>(name, blVar.GetFloat());
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            // Parameters always report one slice, so the index passed to the
                            // setter is ignored and the same value is written for every slice.
                            return new SingleSlice();
                        }, (i) =>
                        {
                            blVar.Set(bl.Value);
                        });
                }
            }
            else if (effectVar.TypeInfo.Description.TypeName == "float")
            {
                var flVar = effectVar.AsScalar();
                if (outparam)
                {
                    var fl = container.CreateDataSink(name, Spread<float>.SingleItem(flVar.GetFloat()));
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return fl.Value;
                        }, (i) =>
                        {
                            flVar.Set(fl.Value[i]);
                        });
                }
                else
                {
                    var fl = container.CreateParameter<float>(name, flVar.GetFloat());
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return new SingleSlice();
                        }, (i) =>
                        {
                            flVar.Set(fl.Value);
                        });
                }
            }
            else if (effectVar.TypeInfo.Description.TypeName == "int")
            {
                var ilVar = effectVar.AsScalar();
                if (outparam)
                {
                    var il = container.CreateDataSink(name, Spread<int>.SingleItem(ilVar.GetInt()));
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return il.Value;
                        }, (i) =>
                        {
                            ilVar.Set(il.Value[i]);
                        });
                }
                else
                {
                    // In parameter mode this int input is created as a float parameter, read with
                    // GetFloat, and written back through Set with the float value.
                    var il = container.CreateParameter<float>(name, ilVar.GetFloat());
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return new SingleSlice();
                        }, (i) =>
                        {
                            ilVar.Set(il.Value);
                        });
                }
            }
            else if (effectVar.TypeInfo.Description.TypeName == "float2")
            {
                var v2Var = effectVar.AsVector();
                var v = v2Var.GetFloatVector();
                if (outparam)
                {
                    var vec2 = new Spread<Vector2>();
                    // Only the first two components of the four-component vector read from the
                    // effect are used as the default.
                    vec2.SetScalar(new Vector2(v.X, v.Y));
                    var vec2Var = container.CreateDataSink(name, vec2);
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return vec2Var.Value;
                        }, (i) =>
                        {
                            v2Var.Set(vec2Var.Value[i]);
                        });
                }
                else
                {
                    // The parameter type is inferred from the Vector2 argument.
                    var vec2Var = container.CreateParameter(name, new Vector2(v.X, v.Y));    
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return new SingleSlice();
                        }, (i) =>
                        {
                            v2Var.Set(vec2Var.Value);
                        });
                }
            }
            else if (effectVar.TypeInfo.Description.TypeName == "float3")
            {
                var v3Var = effectVar.AsVector();
                var v = v3Var.GetFloatVector();
                if (outparam)
                {
                    var vec3 = new Spread<Vector3>();
                    // The default keeps X, Y and Z and drops W from the vector read from the
                    // effect.
                    vec3.SetScalar(new Vector3(v.X, v.Y,v.Z));
                    var vec3Var = container.CreateDataSink(name, vec3);
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return vec3Var.Value;
                        }, (i) =>
                        {
                            v3Var.Set(vec3Var.Value[i]);
                        });
                }
                else
                {
                    var vec3Var = container.CreateParameter(name, new Vector3(v.X, v.Y, v.Z));
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return new SingleSlice();
                        }, (i) =>
                        {
                            v3Var.Set(vec3Var.Value);
                        });
                }
            }
            else if (effectVar.TypeInfo.Description.TypeName == "float4")
            {
                var v4Var = effectVar.AsVector();
                // Float4 inputs ignore asparam and are always data sinks; a color annotation that
                // is valid and true makes the pin carry Color4 instead of Vector4.
                var isColorAnnotation = v4Var.GetAnnotationByName("color");
                if (isColorAnnotation != null && isColorAnnotation.IsValid && isColorAnnotation.AsScalar().IsValid && isColorAnnotation.AsScalar().GetBool())
                {
                    // Vector components map in order to the red, green, blue and alpha channels of
                    // the color default.
                    var v = v4Var.GetFloatVector();
                    var c = new SharpDX.Color4(v.X, v.Y, v.Z, v.W);
                    var colVar = container.CreateDataSink(name, Spread<SharpDX.Color4>.SingleItem(c));
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                                return colVar.Value;
                            }, (i) =>
                            {
                                v4Var.Set(colVar.Value[i]);
                            });
                }
                else
                {
                    var v = v4Var.GetFloatVector();
                    // Without the color annotation the full four-component vector read from the
                    // effect is the default.
                    var vecVar = container.CreateDataSink(name, Spread<SharpDX.Vector4>.SingleItem(v));
                    return new Tuple<Func<ISliceCount>, Action<int>>(
                        () =>
                        {
                            return vecVar.Value;
                        }, (i) =>
                        {
                            v4Var.Set(vecVar.Value[i]);
                        });
                }
            }
            //Texture
            else if (effectVar.TypeInfo.Description.TypeName == "Texture1D")
            {
                var t1Var = effectVar.AsShaderResource();
                // Texture pins default to the type's default item, so the first bind clears the
                // slot until something is connected.
                var tex1Var = container.CreateDataSink(name, Spread<IDxTexture1D>.SingleItemDefault());
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return tex1Var.Value;
                    }, (i) =>
                    {
                        // A null slice binds a null shader view, which unbinds the resource slot
                        // instead of throwing.
                        t1Var.SetResource(tex1Var.Value[i] != null ? tex1Var.Value[i].ShaderView : null);
                    });
            }
            else if (effectVar.TypeInfo.Description.TypeName == "Texture1DArray")
            {
                var t1aVar = effectVar.AsShaderResource();
                // Texture1DArray shares the one-dimensional texture interface with Texture1D; only
                // the HLSL type name differs.
                var tex1aVar = container.CreateDataSink(name, SeldaVik.Core.Collections.Spread<FeralTic.DX11.IDxTexture1D>.SingleItemDefault());
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return tex1aVar.Value;
                    }, (i) =>
                    {
                        t1aVar.SetResource(tex1aVar.Value[i] != null ? tex1aVar.Value[i].ShaderView : null);
                    });
            }
            else if (effectVar.TypeInfo.Description.TypeName == "Texture2D")
            {
                var t2Var = effectVar.AsShaderResource();
                // Texture2D is the one texture type with a non-empty default: the device's white
                // texture.
                var tex2Var = container.CreateDataSink(name, Spread<IDxTexture2D>.SingleItem(device.DefaultTextures.WhiteTexture));
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return tex2Var.Value;
                    }, (i) =>
                    {
                        t2Var.SetResource(tex2Var.Value[i] != null ? tex2Var.Value[i].ShaderView : null);
                    });
            }
            else if (effectVar.TypeInfo.Description.TypeName == "Texture2DArray" ||
                     effectVar.TypeInfo.Description.TypeName == "TextureCube")
            {
                var t2aVar = effectVar.AsShaderResource();
                var tex2aVar = container.CreateDataSink(name, Spread<IDxTexture2D>.SingleItemDefault());
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return tex2aVar.Value;
                    }, (i) =>
                    {
                        t2aVar.SetResource(tex2aVar.Value[i] != null ? tex2aVar.Value[i].ShaderView : null);
                    });
            }
            else if (effectVar.TypeInfo.Description.TypeName == "Texture3D")
            {
                var t3Var = effectVar.AsShaderResource();
                var tex3Var = container.CreateDataSink(name, Spread<IDxTexture3D>.SingleItemDefault());
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return tex3Var.Value;
                    }, (i) =>
                    {
                        t3Var.SetResource(tex3Var.Value[i] != null ? tex3Var.Value[i].ShaderView : null);
                    });
            }
            //Buffers
            else if (effectVar.TypeInfo.Description.TypeName == "StructuredBuffer")
            {
                // Structured buffers are bound read-only through their shader view, not as
                // unordered access.
                var sbVar = effectVar.AsShaderResource();
                var sbPinVar = container.CreateDataSink(name, Spread<DX11StructuredBuffer>.SingleItemDefault());
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return sbPinVar.Value;
                    }, (i) =>
                    {
                        sbVar.SetResource(sbPinVar.Value[i] != null ? sbPinVar.Value[i].ShaderView : null);
                    });
            }
            else if (effectVar.TypeInfo.Description.TypeName == "ByteAddressBuffer")
            {
                // Raw buffers follow the same pattern as structured buffers, including binding a
                // null view for an empty slice.
                var rbVar = effectVar.AsShaderResource();
                var rbPin = container.CreateDataSink(name, Spread<DX11RawBuffer>.SingleItemDefault());
                return new Tuple<Func<ISliceCount>, Action<int>>(
                    () =>
                    {
                        return rbPin.Value;
                    }, (i) =>
                    {
                        rbVar.SetResource(rbPin.Value[i] != null ? rbPin.Value[i].ShaderView : null);
                    });
            }

            // Any other type name, for example a sampler or a float3x3, is not handled here and
            // becomes an orphan in ProcessEffect.
            return null;
        }

        /// <summary>
        /// Slice-count source for parameter-backed inputs: they hold one value, so they always
        /// contribute exactly one slice.
        /// </summary>
        private class SingleSlice : ISliceCount
        {
            public int SliceCount
            {
                get { return 1; }
            }
        }

    }
}
