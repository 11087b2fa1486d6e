/*
 * Turns a MethodInfo into an output pin whose value is a parameterless function. AssignMethod
 * creates one input per method parameter from the container and compiles a call to the method over
 * those inputs into a Func of the return type. It then stores that delegate in the RawValue of a
 * new "Output" pin.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace SeldaVik.Runtime.Graph
{
	public class AutomatonSelfDelegateNode : IAutomatonNodeInstance, IMethodAssigner
	{
		protected IAutomatonNodeContainer container;
		private MethodInfo methodInfo;

		public void SetMethod(object objectInstance, System.Reflection.MethodInfo methodInfo)
		{
			// The objectInstance argument is not kept; only the method is recorded.
			this.methodInfo = methodInfo;
		}

		public void Evaluate()
		{
		}

		public MethodInfo MethodInfo => methodInfo;


		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container = container;

			// If SetMethod ran first, the pins are built here; calling SetMethod after the
			// container is assigned builds nothing.
			if (methodInfo != null)
			{
				AssignMethod(methodInfo);
			}
		}

		public void AssignMethod(MethodInfo function)
		{
			var inputs = new List<Expression>();
			IDataSourcePinInstance outputsource = null;

			var parameters = function.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				inputs.Add(container.CreateInputFromParameter(parameters[i]));
			}

			// This Expression.Call overload takes no instance, so it requires a static method;
			// otherwise Expression throws ArgumentException.
			var methodcall = Expression.Call(function, inputs);
			var methodlamda = Expression.Lambda(methodcall);
			var compiled = methodlamda.Compile();
			var genericDel = typeof(Func<>).MakeGenericType(function.ReturnType);
			outputsource = container.CreateCustomOutput("Output", genericDel);

			// Assigning through a compiled expression sets RawValue without knowing the pin's
			// concrete type; for an int return, it stores a Func<int> that runs the method on
			// every call.
			var assign = Expression.Assign(Expression.PropertyOrField(Expression.Constant(outputsource), "RawValue"), Expression.Convert(Expression.Constant(compiled), genericDel));
			var assignLambda = Expression.Lambda(assign);
			var fcompiled = assignLambda.Compile();
			fcompiled.DynamicInvoke();
		}
	}
}
