/*
 * Turns one reflected shader library function into node inputs and the HLSL snippets a host needs
 * to call it. Construct stores the library prefix, include code and function, sizes the metadata
 * array and builds declarations for the function's parameters. AssignContainer then creates
 * optional handlers and, outside embedded mode, one container parameter per input, taken from the
 * first constant buffer or from the function parameters depending on UseCBuffer. In embedded mode
 * the inputs are rebuilt from saved FunctionMetadata through SetMetadata instead. Apply pushes
 * each input's current value into an effect by variable name, then runs the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;

using SharpDX;
using SharpDX.D3DCompiler;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using ConstantBuffer = SharpDX.D3DCompiler.ConstantBuffer;

using SeldaVik.API;

using SeldaVik.API.Graph;
using SeldaVik.API.DX11;

using Newtonsoft.Json;
using SeldaVik.Runtime;


namespace SeldaVik.Core.DX11.Library
{
    /// <summary>
    /// The builders in this document override only UseCBuffer, which picks where inputs come from:
    /// true reads the variables of the function's first constant buffer, false reads the function's
    /// own parameters.
    /// </summary>
    public abstract class LibraryCodeBuilder : IShaderLibraryCode
    {
        /// <summary>
        /// Library name, used as the prefix of generated variable names, so parameter amount in
        /// library lib becomes lib_amount.
        /// </summary>
        private string ns;
        private string basecode;
        private FunctionReflection function;
        private FunctionMetadata functionMetadata;
        /// <summary>
        /// HLSL declarations produced by Build, one per function parameter, exposed as
        /// HiddenCbufferCode.
        /// </summary>
        private string cbhidden;
        private ISceneGraphNodeContainer container;

         /// <summary>
         /// Factories that AssignContainer asks whether they apply to the function; each one that
         /// does adds one handler.
         /// </summary>
         private readonly IEnumerable<IOptionalHandler> optionalhandlers;

        protected abstract bool UseCBuffer { get;}

        public FunctionMetadata FunctionMetadata
        {
            get { return functionMetadata; }
        }

        private List<IParameter> prms = new List<IParameter>();
        /// <summary>
        /// One closure per input, each copying its container parameter's value into the effect
        /// variable of that input; filled by CreateAction or CreateFromMetaData and run in order by
        /// Apply.
        /// </summary>
        private List<Action<EffectInstance>> applyactions = new  List<Action<EffectInstance>>();
        /// <summary>
        /// Run by Apply after the input actions; their bool results are not used.
        /// </summary>
        private List<Func<EffectInstance, bool>> handlers = new List<Func<EffectInstance, bool>>();


        public LibraryCodeBuilder(IEnumerable<IOptionalHandler> optionalhandlers)
        {
            this.optionalhandlers = optionalhandlers;
        }

        /// <summary>
        /// For a float parameter amount in library lib this yields "float lib_amount;".
        /// </summary>
        private string GetParameterDeclaration(FunctionParameterReflection p)
        {
            string decl = string.Format("{0} {1}_{2};", ShaderLibraryHelper.DataType(p), ns, p.Description.Name);
            return decl;
        }

        /// <summary>
        /// Must produce the same name as GetParameterDeclaration, so the calls built by
        /// FunctionCall refer to variables that Build declared.
        /// </summary>
        private string GetParameterName(FunctionParameterReflection p)
        {
            return ns + "_" + p.Description.Name;
        }

        /// <summary>
        /// Handlers are created in every app mode. Inputs are created here only outside embedded
        /// mode and only once Construct has set a function, because CreateAction writes into the
        /// metadata array that Construct allocated; in embedded mode they come from SetMetadata
        /// instead.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            foreach (var c in optionalhandlers)
            {
                if(c.CanCreate(function))
                {
                    handlers.Add(c.Create(container));
                }
            }

            if(container.Context.AppMode != AppMode.Embedded)
            {
                if (function != null)
                {
                    if (UseCBuffer)
                    {
                        if (function.Description.ConstantBuffers > 0)
                        {
                            // Only buffer 0 is read; the variable index i becomes the metadata
                            // slot, so a function without constant buffers gets no inputs on this
                            // path.
                            ConstantBuffer cb = function.GetConstantBufferByIndex(0);
                            ShaderLibraryHelper.ForEachVariable(cb,
                                (int i, ShaderReflectionVariable p) =>
                                {
                                    CreateAction(i, p);
                                });
                        }
                    }
                    else
                    {
                        ShaderLibraryHelper.ForEachParameter(function,
                            (int i, FunctionParameterReflection p) =>
                            {
                                CreateAction(i, p);
                            });
                    }
                }
            }

        }


        public event EventHandler Changed;
        /// <summary>
        /// A constant buffer variable uses its own name as both input name and variable name, and
        /// passes its default value pointer, so a declared default becomes the input's initial
        /// value.
        /// </summary>
        void CreateAction(int idx, ShaderReflectionVariable p)
        {
            CreateAction(idx, p.Description.Name, p.Description.Name, ShaderLibraryHelper.DataType(p), p.Description.DefaultValue);
        }

        /// <summary>
        /// Function parameters have no default, so they start at zero, or at (0,0,0,1) for float4,
        /// and are bound through the prefixed ns_name variable.
        /// </summary>
        void CreateAction(int idx, FunctionParameterReflection p)
        {
 
            CreateAction(idx, p.Description.Name, GetParameterName(p), ShaderLibraryHelper.DataType(p), IntPtr.Zero);
        }
        /// <summary>
        /// Writes metadata entry idx, creates a typed container parameter, and adds its apply
        /// action. idx must lie inside the array Construct sized, which for the same UseCBuffer
        /// choice has one slot per cbuffer variable or per parameter. A type outside the six cases
        /// still gets a metadata entry, but no parameter, action or DefaultValue.
        /// </summary>
        unsafe void CreateAction(int idx, string name, string pn, string type, IntPtr defaultvalue)
        {
            functionMetadata.Parameters[idx] = new ParameterMetadata()
            {
                DataType = type,
                Name = name,
                VariableName = pn
            };


            switch (type)
            {
                case "bool":

                    // The default pointer is read as a native int, and any value above zero means
                    // true; DefaultValue keeps that int, such as "1", which CreateFromMetaData
                    // parses back.
                    int bval = defaultvalue!= IntPtr.Zero ? ((int*)defaultvalue)[0] : 0;
                    var bp = container.CreateParameter(name, bval>0);

                    applyactions.Add((e) => e.SetByName(pn, bp.Value));
                    functionMetadata.Parameters[idx].DefaultValue = bval.ToString();

                    break;
                case "int":
                    int nval = defaultvalue != IntPtr.Zero ? ((int*)defaultvalue)[0] : 0;
                    var ip = this.container.CreateParameter(name, (int)nval);

                    applyactions.Add((e) => e.SetByName(pn, ip.Value));
                    functionMetadata.Parameters[idx].DefaultValue = nval.ToString();

                    break;
                case "float":
                    float fval = defaultvalue != IntPtr.Zero ? ((float*)defaultvalue)[0] : 0.0f;
                    var fp = container.CreateParameter(name, fval);

                    applyactions.Add((e) => e.SetByName(pn, fp.Value));
                    functionMetadata.Parameters[idx].DefaultValue = fval.ToString(CultureInfo.InvariantCulture);

                    break;
                case "float2":
                    Vector2 f2val = defaultvalue != IntPtr.Zero ? ((Vector2*)defaultvalue)[0] : new Vector2(0.0f);
                    var fp2 = container.CreateParameter(name, f2val);

                    applyactions.Add((e) => e.SetByName(pn, fp2.Value));
                    // Components are joined with ';', so (0.5, 2) becomes "0.5;2", the form that
                    // ParseStringArray splits.
                    functionMetadata.Parameters[idx].DefaultValue = f2val.X.ToString(CultureInfo.InvariantCulture) + ";" + f2val.Y.ToString(CultureInfo.InvariantCulture);

                    break;
                case "float3":
                    Vector3 f3val = defaultvalue != IntPtr.Zero ? ((Vector3*)defaultvalue)[0] : new Vector3(0.0f);
                    var fp3 = container.CreateParameter(name, f3val);

                    applyactions.Add((e) => e.SetByName(pn, fp3.Value));
                    functionMetadata.Parameters[idx].DefaultValue = f3val.X.ToString(CultureInfo.InvariantCulture) + ";" + f3val.Y.ToString(CultureInfo.InvariantCulture) + ";" + f3val.Z.ToString(CultureInfo.InvariantCulture);

                    break;
                case "float4":
                    // Without a default, a float4 starts at (0,0,0,1) rather than at all zeros.
                    Vector4 f4val = defaultvalue != IntPtr.Zero ? ((Vector4*)defaultvalue)[0] : Vector4.UnitW;
                    var fp4 = container.CreateParameter(name, f4val);

                    applyactions.Add((e) => e.SetByName(pn, fp4.Value));
                    // Values are written with the invariant culture, and the runtime parses with
                    // the invariant culture too, so saved values do not depend on the machine
                    // culture.
                    functionMetadata.Parameters[idx].DefaultValue = f4val.X.ToString(CultureInfo.InvariantCulture) + ";" + f4val.Y.ToString(CultureInfo.InvariantCulture) + ";" + f4val.Z.ToString(CultureInfo.InvariantCulture) + ";" + f4val.W.ToString(CultureInfo.InvariantCulture);

                    break;
            }
        }

        /// <summary>
        /// Replaces the metadata; in embedded mode it also builds the inputs from it, so the
        /// container must be assigned before this is called.
        /// </summary>
        public void SetMetadata(FunctionMetadata fm)
        {
            this.functionMetadata = fm;

            if (container.Context.AppMode == AppMode.Embedded)
            {
                CreateFromMetaData();
            }
        }

        /// <summary>
        /// Rebuilds inputs from saved metadata without shader reflection, binding through
        /// VariableName and starting from the saved DefaultValue strings; entries of other types
        /// are skipped.
        /// </summary>
        private void CreateFromMetaData()
        {
            foreach(var p in functionMetadata.Parameters)
            {
                string type = p.DataType;
                string iname = p.VariableName;
                string name = p.Name;
                string defaultval = p.DefaultValue;

                switch (type)
                {
                    case "bool":
                        // bool and int defaults are parsed as plain integers, which matches the
                        // int strings that CreateAction writes.
                        int bval = int.Parse(p.DefaultValue);
                        var bp = container.CreateParameter(name, bval > 0);

                        applyactions.Add((e) => e.SetByName(iname, bp.Value));

                        break;
                    case "int":
                        int nval = int.Parse(p.DefaultValue);
                        var ip = this.container.CreateParameter(name, (int)nval);
                        applyactions.Add((e) => e.SetByName(iname, ip.Value));

                        break;
                    case "float":
                        float fval = float.Parse(p.DefaultValue, CultureInfo.InvariantCulture);
                        var fp = container.CreateParameter(name, fval);

                        applyactions.Add((e) => e.SetByName(iname, fp.Value));

                        break;
                    case "float2":
                        Vector2 f2val = new Vector2(ParseStringArray(p.DefaultValue));
                        var fp2 = container.CreateParameter(name, f2val);

                        applyactions.Add((e) => e.SetByName(iname, fp2.Value));

                        break;
                    case "float3":
                        Vector3 f3val = new Vector3(ParseStringArray(p.DefaultValue));
                        var fp3 = container.CreateParameter(name, f3val);

                        applyactions.Add((e) => e.SetByName(iname, fp3.Value));

                        break;
                    case "float4":
                        Vector4 f4val = new Vector4(ParseStringArray(p.DefaultValue));
                        var fp4 = container.CreateParameter(name, f4val);

                        applyactions.Add((e) => e.SetByName(iname, fp4.Value));
                        break;
                }

            }
        }

        /// <summary>
        /// Splits on ';' and parses each part with the invariant culture, so "1;2;3" gives [1, 2,
        /// 3] for the Vector3 constructor.
        /// </summary>
        private float[] ParseStringArray(string s)
        {
            string[] parts = s.Split(";".ToCharArray());
            return parts.Select(si => float.Parse(si, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// Declares every function parameter, whatever UseCBuffer is set to.
        /// </summary>
        private void Build()
        {
            StringBuilder sbcb = new StringBuilder();
            ShaderLibraryHelper.ForEachParameter(function,
                (int i, FunctionParameterReflection p) =>
                {
                    sbcb.AppendLine(GetParameterDeclaration(p));
                }
                );

            cbhidden = sbcb.ToString();
        }

        /// <summary>
        /// Counts only the first constant buffer; a function with none gives 0.
        /// </summary>
        private int GetCBCount(FunctionReflection fr)
        {
            if(fr.Description.ConstantBuffers> 0)
            {
                return fr.GetConstantBufferByIndex(0).Description.VariableCount;
            }

            return 0;
        }

        /// <summary>
        /// Must run before any inputs are created, because it sizes Parameters to the input count,
        /// which is cbuffer variables when UseCBuffer is true and function parameters otherwise.
        /// Existing apply actions are not cleared here.
        /// </summary>
        public void Construct(string ns, string basecode, FunctionReflection f)
        {
            this.ns = ns;
            this.basecode = basecode;
            this.function = f;

            int cnt = UseCBuffer?GetCBCount(f):function.Description.FunctionParameterCount;

            this.functionMetadata = new FunctionMetadata()
            {
                FunctionName = f.Description.Name,
                LibraryName = ns,
                Parameters = new ParameterMetadata[cnt]
            };

            Build();
        }

        /// <summary>
        /// Construct replaces the function and makes a fresh metadata array, then inputs are
        /// recreated from the new function into that metadata.
        /// </summary>
        public void Rebuild(string ns, string basecode, FunctionReflection f)
        {
            // Old input actions are dropped first so that the recreated ones do not add to them;
            // handlers are kept as they are.
            applyactions.Clear();
            prms.Clear();

            Construct(ns, basecode, f);

            // The cbuffer is read only when one exists; without UseCBuffer the function's
            // parameters are used.
            if (UseCBuffer && function.Description.ConstantBuffers > 0)
            {
                ConstantBuffer cb = function.GetConstantBufferByIndex (0);
                ShaderLibraryHelper.ForEachVariable(cb,
                    (int i, ShaderReflectionVariable p) =>
                    {
                        CreateAction(i, p);
                    });
            }
            else if (!UseCBuffer)
            {
                ShaderLibraryHelper.ForEachParameter(function,
                    (int i, FunctionParameterReflection p) =>
                    {
                        CreateAction(i, p);
                    });
            }

            // Listeners are notified only after the new inputs and metadata exist.
            if(Changed!=null)
            {
                Changed(this, new EventArgs());
            }
        }

        public string IncludeCode { get { return this.basecode; } }
        public string HiddenCbufferCode { get { return this.cbhidden; } }

        /// <summary>
        /// True once Construct or SetMetadata has supplied metadata.
        /// </summary>
        public bool IsValid => this.functionMetadata!=null;

        public string FunctionName
        {
            get { return function.Description.Name; }
        }
        
        /// <summary>
        /// The first argument is initial, followed by the prefixed parameter names. Function Bend
        /// with parameters a and b in library lib and initial "p" gives "Bend(p,lib_a,lib_b);", and
        /// with no parameters it gives "Bend(p);".
        /// </summary>
        public string FunctionCall(string initial)
        {
            string pcall = "";
            ShaderLibraryHelper.ForEachParameterLast(function,
                (p, last) =>
                {
                    pcall += GetParameterName(p) + (last ? "" : ",");
                }
                );

            // The leading comma separates the list from initial and is added only when the list is
            // not empty.
            pcall = pcall == "" ? pcall : "," + pcall;
            return string.Format("{0}({1}{2});", function.Description.Name, initial, pcall);
        }

        /// <summary>
        /// Same call without a leading argument: the comma added to a non-empty list is trimmed
        /// again, giving "Bend(lib_a,lib_b);" or "Bend();".
        /// </summary>
        public string FunctionCall() 
        {
            string pcall = "";
            ShaderLibraryHelper.ForEachParameterLast(function,
                (p, last) =>
                {
                     pcall += GetParameterName(p) + (last ? "" : ",");
                }
                );

            pcall = pcall == "" ? pcall : "," + pcall;
            return string.Format("{0}({1});", function.Description.Name, pcall.TrimStart(','));
        }

        /// <summary>
        /// Values are read from the container parameters at call time, so each Apply pushes the
        /// latest input values.
        /// </summary>
        public void Apply(EffectInstance effect)
        {
            applyactions.ForEach(a => a.Invoke(effect));
            handlers.ForEach(h => h.Invoke(effect));
        }

        /// <summary>
        /// A binder that applies this function's inputs and handlers to the effect instance it is
        /// made for, so a host can merge it with the binders of its other functions.
        /// </summary>
        public FunctionBinder CreateBinder(EffectInstance effect)
        {
            // The binder ignores its own effect and argument, applies to the effect captured here
            // and always returns true.
            return new FunctionBinder(new IBinder[] { }, new Func<EffectInstance, object, bool>[] { (e, args) => { Apply(effect); return true; } });
        }
    }
}
