/*
 * Turns each public instance field of T into its own output by generating, at runtime, a static
 * method that takes a T plus one by-ref parameter per field and copies every field into it. The
 * method is compiled from an expression tree into a fresh dynamic assembly, found again by
 * reflection, and handed to an AutomatonFunctionOperatorNode together with the container. Evaluate
 * only forwards to that operator, so AssignContainer must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.Generic
{
	[AutomatonNode(Name = "Split", Category = "Generic", SubCategory = "Field", SystemName = "flt.automaton.generics.splitfield")]
	[OpenGeneric()]
	public class GenericSplitFieldNode<T> : IAutomatonNodeInstance
	{
		AutomatonFunctionOperatorNode op;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
            ParameterExpression input = Expression.Parameter(typeof(T), "input");
            List<ParameterExpression> Args = new List<ParameterExpression>();
            Args.Add(input);
            List<Expression> assignExpressions = new List<Expression>();
            foreach (FieldInfo fieldInfo in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // By-ref parameters give the generated method the shape Split(T input, ref F1 a,
                // ref F2 b, ...), so for a T with float fields X and Y the method writes input.X
                // and input.Y back through its second and third arguments.
                var arg_field = Expression.Parameter(fieldInfo.FieldType.MakeByRefType(), fieldInfo.Name);
                Args.Add(arg_field);
                assignExpressions.Add(Expression.Assign(arg_field, Expression.Field(input, fieldInfo)));
            }            
            Expression lambda = Expression.Block(typeof(void), assignExpressions.ToArray());            
            // A null input is not read, so the field outputs are left at their defaults.
            if (!typeof(T).IsValueType)
                lambda = Expression.IfThen(Expression.ReferenceNotEqual(input, Expression.Constant(null, typeof(T))), lambda);
            // A new GUID name on each call gives every node instance its own run-only assembly and
            // module, so reusing the type name Functions never collides.
            string name = Guid.NewGuid().ToString();
            var ab = System.AppDomain.CurrentDomain.DefineDynamicAssembly(new System.Reflection.AssemblyName(name), System.Reflection.Emit.AssemblyBuilderAccess.Run);
            var mb = ab.DefineDynamicModule(name);
            var tb = mb.DefineType("Functions", TypeAttributes.Public);
            // FamANDAssem OR Family sets the same bits as MethodAttributes.Public, which is why
            // the public lookup below finds this method.
            var codeMethod = tb.DefineMethod("Split", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static);
            Expression.Lambda(lambda, Args).CompileToMethod(codeMethod);
            var compiled = tb.CreateType();
            var asm = ab;            
            // The module holds one type whose only declared public static method is Split, and
            // inherited static members of object are not returned without FlattenHierarchy, so
            // index 0 is Split.
            var meth = asm.GetTypes()[0].GetMethods(BindingFlags.Static | BindingFlags.Public)[0];           
            op = new AutomatonFunctionOperatorNode();
            op.RefAsOutput = true;
            op.SetMethod(meth);
            op.AssignContainer(container);
		}

		public void Evaluate()
		{
			this.op.Evaluate();
		}
	}
}
