// Stand-in for SharpDX.Direct3D11 (see README.md): the managed side of the Effects11 calls of the
// flt.dx11.dll stand-in (flt_fx11_* in native/flt_dx11.c), which the program's effect wrapper
// (SeldaVik.Graphics.Direct3D11.Effects.EffectInstance) makes on native effect, technique, pass and
// variable pointers. There is no Effects11 here: an effect is the Effect stand-in made from the
// bytecode the D3DCompiler stand-in kept, and those pointers are the stand-in objects' own. Each
// entry point answers from the effect's kept source (techniques, passes, variables, annotations);
// a variable set keeps its value; applying a pass sets nothing more. The first device registers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    /// <summary>
    /// Native code reaches effect, technique, pass and variable objects only through pointers this
    /// class records, and these differ from Effects11 where a caller can tell: an index out of
    /// range yields a null pointer rather than an invalid object whose calls fail; a set on an
    /// annotation succeeds, though Effects11 treats annotations as read-only; and one release ends
    /// the effect and every pointer handed out for it, with no reference count.
    /// </summary>
    internal static class FltFx11StandIn
    {
        private delegate int CreateEffect(IntPtr data, int length, int flags, IntPtr device, out IntPtr effect);
        private delegate void Release(IntPtr pointer);
        private delegate int Count(IntPtr pointer);
        private delegate IntPtr ByIndex(IntPtr pointer, int index);
        private delegate IntPtr Text(IntPtr pointer);
        private delegate void Apply(IntPtr pass, IntPtr context);
        private delegate int GetInt(IntPtr variable, out int result);
        private delegate int GetUInt(IntPtr variable, out uint result);
        private delegate int GetFloat(IntPtr variable, out float result);
        private delegate int GetPointer(IntPtr variable, out IntPtr result);
        private delegate int WithPointer(IntPtr variable, IntPtr value);
        private delegate int SetInt(IntPtr variable, int value);
        private delegate int SetUInt(IntPtr variable, uint value);
        private delegate int SetFloat(IntPtr variable, float value);
        private delegate void CopyTo(IntPtr pass, IntPtr data);

        [DllImport("flt.dx11.dll")]
        private static extern void flt_fx11_standin_register(IntPtr[] callbacks, int count);

        private sealed class PassEntry
        {
            public EffectPass Pass;
            public EffectPassSource Source;
            public EffectVariable[] Annotations;
        }

        private sealed class EffectEntry
        {
            public Effect Effect;
            public readonly List<IntPtr> Pointers = new List<IntPtr>();
        }

        // Held for the life of the process: native code keeps their pointers. One a native entry
        // point, in the order of its table.
        private static readonly Delegate[] callbacks =
        {
            (CreateEffect)OnCreateEffect, (Release)OnReleaseEffect,
            (Count)(e => Find<EffectEntry>(e)?.Effect.Description.TechniqueCount ?? 0),
            (Count)(e => Find<EffectEntry>(e)?.Effect.Description.GlobalVariableCount ?? 0),
            (Count)(t => Find<EffectTechnique>(t)?.Description.PassCount ?? 0),
            (ByIndex)((e, i) => Pointer(Find<EffectEntry>(e), i, x => x.Effect.Description.GlobalVariableCount, x => x.Effect.GetVariableByIndex(i))),
            (ByIndex)((e, i) => Pointer(Find<EffectEntry>(e), i, x => x.Effect.Description.TechniqueCount, x => x.Effect.GetTechniqueByIndex(i))),
            (ByIndex)((t, i) => Pointer(Find<EffectTechnique>(t), i, x => x.Description.PassCount, x => x.GetPassByIndex(i))),
            (Count)(p => Find<PassEntry>(p)?.Annotations.Length ?? 0),
            (ByIndex)((p, i) => Pointer(Find<PassEntry>(p), i, x => x.Annotations.Length, x => x.Annotations[i])),
            (Text)(v => Ansi(Find<EffectVariable>(v)?.Description.Name)),
            (Text)(t => Ansi(Find<EffectTechnique>(t)?.Description.Name)),
            (Text)(p => Ansi(Find<PassEntry>(p)?.Source.Name)),
            (Text)(v => Ansi(Find<EffectVariable>(v)?.Description.Semantic)),
            (Text)(v => Ansi(Find<EffectVariable>(v)?.TypeInfo.Description.TypeName)),
            (Count)(v => Annotations(v).Length),
            (ByIndex)((v, i) => i >= 0 && i < Annotations(v).Length ? Keep(Annotations(v)[i]) : IntPtr.Zero),
            (Apply)((p, c) => { }),
            (GetInt)OnGetBool, (GetInt)OnGetInt, (GetUInt)OnGetUInt, (GetFloat)OnGetFloat, (GetPointer)OnGetString,
            (WithPointer)OnGetFloatVector, (WithPointer)OnGetMatrix,
            (SetInt)((v, x) => Set(v, e => e.AsScalar(), s => s.Set(x != 0))),
            (SetInt)((v, x) => Set(v, e => e.AsScalar(), s => s.Set(x))),
            (SetUInt)((v, x) => Set(v, e => e.AsScalar(), s => s.Set(x))),
            (SetFloat)((v, x) => Set(v, e => e.AsScalar(), s => s.Set(x))),
            (WithPointer)OnSetFloatVector,
            (WithPointer)((v, m) => Set(v, e => e.AsMatrix(), s => s.SetMatrix(Marshal.PtrToStructure<Matrix>(m)))),
            (WithPointer)OnSetSampler,
            (WithPointer)((v, r) => Set(v, e => e.AsShaderResource(), s => s.SetResource(StandInObject.Resolve<ShaderResourceView>(r)))),
            (WithPointer)((v, u) => Set(v, e => e.AsUnorderedAccessView(), s => s.Set(StandInObject.Resolve<UnorderedAccessView>(u)))),
            (Count)(p => Signature(p)?.Length ?? 0),
            (CopyTo)((p, d) => { var s = Signature(p); if (s != null) Marshal.Copy(s, 0, d, s.Length); }),
            (Count)(p => Find<PassEntry>(p)?.Source.Shaders.Any(s => s.Stage == "Compute") == true ? 1 : 0),
        };

        // The stand-in objects handed out hold only weak handles, so what native code may still
        // name is kept here until its effect is released.
        private static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<IntPtr, EffectVariable[]> variableAnnotations = new Dictionary<IntPtr, EffectVariable[]>();
        private static readonly Dictionary<string, IntPtr> strings = new Dictionary<string, IntPtr>();
        private static readonly object sync = new object();
        private static EffectEntry creating;

        public static void Register()
        {
            flt_fx11_standin_register(callbacks.Select(Marshal.GetFunctionPointerForDelegate).ToArray(), callbacks.Length);
        }

        private static int OnCreateEffect(IntPtr data, int length, int flags, IntPtr devicePointer, out IntPtr effectPointer)
        {
            effectPointer = IntPtr.Zero;
            var device = StandInObject.Resolve<Device>(devicePointer);
            if (device == null || length <= 0) return Result.InvalidArg.Code;
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            Effect effect;
            try
            {
                effect = new Effect(device, bytes, (SharpDX.D3DCompiler.EffectFlags)flags);
            }
            catch (SharpDXException e)
            {
                return e.ResultCode.Code;
            }
            catch (Exception)
            {
                // An exception can't cross the native frames: an effect that can't be read fails
                // as Effects11 fails it.
                return Result.Fail.Code;
            }
            var declarations = EffectSource.Parse(effect.Source);
            lock (sync)
            {
                creating = new EffectEntry { Effect = effect };
                effectPointer = Keep(creating);
                for (int t = 0; t < declarations.Techniques.Count; t++)
                {
                    var technique = effect.GetTechniqueByIndex(t);
                    Keep(technique);
                    for (int p = 0; p < declarations.Techniques[t].Passes.Count; p++)
                    {
                        var source = declarations.Techniques[t].Passes[p];
                        var pass = technique.GetPassByIndex(p);
                        objects[pass.NativePointer] = new PassEntry { Pass = pass, Source = source, Annotations = source.Annotations.Select(a => EffectVariable.Annotation(effect, a)).ToArray() };
                        creating.Pointers.Add(pass.NativePointer);
                    }
                }
                creating = null;
            }
            return Result.Ok.Code;
        }

        /// <summary>
        /// A second release of the same pointer finds no entry and returns, whereas Effects11 ends
        /// an effect only once each AddRef has been matched; here the first call also drops the
        /// technique, pass and variable pointers, so Find gives null for each of them afterwards.
        /// </summary>
        private static void OnReleaseEffect(IntPtr effectPointer)
        {
            lock (sync)
            {
                var entry = Find<EffectEntry>(effectPointer);
                if (entry == null) return;
                foreach (var pointer in entry.Pointers)
                {
                    objects.Remove(pointer);
                    variableAnnotations.Remove(pointer);
                }
                objects.Remove(effectPointer);
                GCHandle.FromIntPtr(effectPointer).Free();
            }
        }

        private static T Find<T>(IntPtr pointer) where T : class
        {
            lock (sync)
            {
                return pointer != IntPtr.Zero && objects.TryGetValue(pointer, out var value) ? value as T : null;
            }
        }

        /// <summary>The pointer native code gets for an object, kept alive with the effect it belongs to.</summary>
        private static IntPtr Keep(object value)
        {
            var pointer = value is EffectEntry ? GCHandle.ToIntPtr(GCHandle.Alloc(value, GCHandleType.Weak)) : ((StandInObject)value).NativePointer;
            lock (sync)
            {
                if (!objects.ContainsKey(pointer))
                {
                    objects[pointer] = value;
                    OwnerOf(value)?.Pointers.Add(pointer);
                }
            }
            return pointer;
        }

        private static EffectEntry OwnerOf(object value)
        {
            var effect = (value as EffectVariable)?.Effect ?? (value as EffectTechnique)?.Effect;
            return creating ?? objects.Values.OfType<EffectEntry>().FirstOrDefault(e => e.Effect == effect);
        }

        private static IntPtr Pointer<TOwner>(TOwner owner, int index, Func<TOwner, int> count, Func<TOwner, object> item) where TOwner : class
        {
            // For example, technique index 2 of an effect that has two techniques, or any negative
            // index, gives IntPtr.Zero to the native caller.
            if (owner == null || index < 0 || index >= count(owner)) return IntPtr.Zero;
            var value = item(owner);
            if (value is EffectPass pass) return pass.NativePointer;
            return Keep(value);
        }

        private static EffectVariable[] Annotations(IntPtr variablePointer)
        {
            lock (sync)
            {
                if (variableAnnotations.TryGetValue(variablePointer, out var annotations)) return annotations;
                var variable = Find<EffectVariable>(variablePointer);
                annotations = variable?.Source == null ? new EffectVariable[0] : variable.Source.Annotations.Select(a => EffectVariable.Annotation(variable.Effect, a)).ToArray();
                variableAnnotations[variablePointer] = annotations;
                return annotations;
            }
        }

        /// <summary>Native strings live as long as the process: the program reads them at once, but may keep the pointer.</summary>
        private static IntPtr Ansi(string value)
        {
            if (value == null) return IntPtr.Zero;
            lock (sync)
            {
                if (!strings.TryGetValue(value, out var pointer))
                    strings[value] = pointer = Marshal.StringToHGlobalAnsi(value);
                return pointer;
            }
        }

        /// <summary>
        /// Annotations come through this same path: variable annotations cached by Annotations and
        /// pass annotations kept in their PassEntry are ordinary EffectVariable objects, so Set
        /// writes their value and reports success, and later gets of that annotation read the
        /// written value back.
        /// </summary>
        private static int Set<TForm>(IntPtr variablePointer, Func<EffectVariable, TForm> form, Action<TForm> set) where TForm : EffectVariable
        {
            var variable = Find<EffectVariable>(variablePointer);
            if (variable == null) return Result.Fail.Code;
            var typed = form(variable);
            if (!typed.IsValid) return Result.Fail.Code;
            set(typed);
            return Result.Ok.Code;
        }

        private static EffectScalarVariable Scalar(IntPtr variablePointer)
        {
            var scalar = Find<EffectVariable>(variablePointer)?.AsScalar();
            return scalar != null && scalar.IsValid ? scalar : null;
        }

        private static int OnGetBool(IntPtr variable, out int result)
        {
            var scalar = Scalar(variable);
            result = scalar != null && scalar.GetBool() ? 1 : 0;
            return scalar != null ? Result.Ok.Code : Result.Fail.Code;
        }

        private static int OnGetInt(IntPtr variable, out int result)
        {
            var scalar = Scalar(variable);
            result = scalar?.GetInt() ?? 0;
            return scalar != null ? Result.Ok.Code : Result.Fail.Code;
        }

        private static int OnGetUInt(IntPtr variable, out uint result)
        {
            var scalar = Scalar(variable);
            result = unchecked((uint)(scalar?.GetInt() ?? 0));
            return scalar != null ? Result.Ok.Code : Result.Fail.Code;
        }

        private static int OnGetFloat(IntPtr variable, out float result)
        {
            var scalar = Scalar(variable);
            result = scalar?.GetFloat() ?? 0;
            return scalar != null ? Result.Ok.Code : Result.Fail.Code;
        }

        private static int OnGetString(IntPtr variablePointer, out IntPtr result)
        {
            var text = Find<EffectVariable>(variablePointer)?.AsString();
            result = text != null && text.IsValid ? Ansi(text.GetString()) : IntPtr.Zero;
            return text != null && text.IsValid ? Result.Ok.Code : Result.Fail.Code;
        }

        /// <summary>Writes as many floats as the vector declares: the caller's buffer may be only that wide.</summary>
        private static int OnGetFloatVector(IntPtr variablePointer, IntPtr result)
        {
            var vector = Find<EffectVariable>(variablePointer)?.AsVector();
            if (vector == null || !vector.IsValid) return Result.Fail.Code;
            var value = vector.GetFloatVector();
            var components = new[] { value.X, value.Y, value.Z, value.W };
            Marshal.Copy(components, 0, result, Math.Min(4, Math.Max(1, vector.TypeInfo.Description.Columns)));
            return Result.Ok.Code;
        }

        /// <summary>Reads as many floats as the vector declares: the caller may pass a narrower vector.</summary>
        private static int OnSetFloatVector(IntPtr variablePointer, IntPtr value)
        {
            var vector = Find<EffectVariable>(variablePointer)?.AsVector();
            if (vector == null || !vector.IsValid) return Result.Fail.Code;
            var components = new float[4];
            Marshal.Copy(value, components, 0, Math.Min(4, Math.Max(1, vector.TypeInfo.Description.Columns)));
            vector.Set(new Vector4(components[0], components[1], components[2], components[3]));
            return Result.Ok.Code;
        }

        private static int OnGetMatrix(IntPtr variablePointer, IntPtr result)
        {
            var matrix = Find<EffectVariable>(variablePointer)?.AsMatrix();
            if (matrix == null || !matrix.IsValid) return Result.Fail.Code;
            Marshal.StructureToPtr(matrix.GetMatrix(), result, false);
            return Result.Ok.Code;
        }

        private static int OnSetSampler(IntPtr variablePointer, IntPtr sampler)
        {
            var variable = Find<EffectVariable>(variablePointer);
            if (variable == null || variable.Kind != EffectValueKind.Sampler) return Result.Fail.Code;
            variable.PutObject(0, StandInObject.Resolve<SamplerState>(sampler));
            return Result.Ok.Code;
        }

        private static byte[] Signature(IntPtr passPointer)
        {
            return Find<PassEntry>(passPointer)?.Pass.Description.Signature?.Data;
        }
    }
}
