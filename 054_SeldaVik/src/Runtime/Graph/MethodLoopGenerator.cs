/*
 * Turns a reflected method into a compiled Action that calls it once per slice across
 * spread-valued pins. BuildStatelessOperator and BuildStatefulOperator each run BuildPins to
 * create the input, output and return pins, and record the argument expressions for each slice in
 * a MethodLoopBuildContext. They optionally register a disposal step, then hand the context to
 * CompleteCompilation, which wraps the call in an expression-tree loop and compiles it. On each
 * run the Action asks the calling node for the slice count, resizes the output and return spreads
 * to it, loads their buffers into locals, runs the post-init steps, and loops the index from zero
 * up to that count.
 */
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SeldaVik.Runtime.Graph
{
	public static class MethodLoopGenerator
	{
		/// <summary>
		/// Adapter that lets a Spread&lt;T&gt; of disposable items be disposed as one IDisposable.
		/// The spread arrives as object because Activator creates this type from a type known only
		/// at run time, and the cast throws if the object is not a Spread&lt;T&gt;.
		/// </summary>
		class Disposable<T> : IDisposable
			where T : IDisposable
		{
			private readonly Spread<T> spread;
			public Disposable(object spread)
			{
				this.spread = (Spread<T>)spread;
			}
			public void Dispose()
			{
				spread.DisposeAllSpreadItems();
			}
		}
		/// <summary>
		/// Inputs supplied by the caller: the node and method that yield the slice count, and the
		/// method to loop over. A stateless call also needs a service instance; a stateful call
		/// needs the state array, its element type and a resize method.
		/// </summary>
		public class MethodLoopBuildInfo
		{
			public object callingNode;
			public MethodInfo spreadMaxCall;
			public MethodInfo methodCall;
			public object ServiceInstance;
			public Type stateType;
			public object stateArray;
			public MethodInfo resizeStateMethod;
			public object resizeStateArgument;
		}

		/// <summary>
		/// Working state shared by BuildPins, the build entry points and CompleteCompilation.
		/// Entries at the same index in the parallel lists describe the same pin, and
		/// functionCallArguments keeps the method's parameter order.
		/// </summary>
		private class MethodLoopBuildContext
		{
			public Expression methodCallExpression;

			/// <summary>
			/// Loop index and slice count; every per-slice argument expression reads them, and they
			/// are assigned only inside the compiled block.
			/// </summary>
			public ParameterExpression iter = Expression.Variable(typeof(int), "i");

			public ParameterExpression spMax = Expression.Variable(typeof(int), "spreadMax");

			public List<IDataSinkPinInstance> inputPins = new List<IDataSinkPinInstance>();
			public List<IDataSourcePinInstance> outputs = new List<IDataSourcePinInstance>();
			public IDataSourcePinInstance returnValue = null;
			public List<Expression> inputPropertyAccess = new List<Expression>();
			public List<ParameterExpression> inputVariables = new List<ParameterExpression>();
			public List<Expression> outputBufferPropertyAccess = new List<Expression>();
			public List<ParameterExpression> outputBufferVariables = new List<ParameterExpression>();
			public List<Expression> functionCallArguments = new List<Expression>();

			/// <summary>
			/// Set only when the method returns a value; otherwise they stay null and no result is
			/// stored.
			/// </summary>
			public ParameterExpression returnArrayVariable = null;
			public Expression returnAssignIndex = null;
			public Expression returnBufferPropertyAccess = null;

			public List<Expression> postInitExpressions = new List<Expression>();
		}

		public sealed class MethodLoopBuildResult
		{
			public IDataSinkPinInstance[] InputPins;
			public IDataSourcePinInstance[] OutputPins;
			public IDataSourcePinInstance ReturnPin;
		}

		/// <summary>
		/// Creates one pin for each parameter the factory binds to data, plus one for a non-void
		/// return. For each it records the expression that picks the value for slice i.
		/// </summary>
		private static void BuildPins(MethodInfo methodCall, IDataPinFactory pinFactory, IFlareContext flareContext, MethodLoopBuildContext buildContext, MethodLoopBuildInfo buildInfo)
		{
			if (buildInfo.methodCall.ReturnType != typeof(void))
			{
				// The return pin holds Spread<R> for return type R. Creating its value here gives
				// the compiled code a Value whose Buffer it can read and fill, with element i
				// receiving the call's result.
				buildContext.returnValue = pinFactory.CreateReturnParameter(buildInfo.methodCall, t => typeof(Spread<>).MakeGenericType(t));
				buildContext.returnValue.RawValue = Activator.CreateInstance(buildContext.returnValue.DataType);

				buildContext.returnArrayVariable = Expression.Variable(buildInfo.methodCall.ReturnType.MakeArrayType(), "Buffer_Return");
				var returnValuePropertyAccess = Expression.Property(Expression.Constant(buildContext.returnValue), "Value");
				buildContext.returnBufferPropertyAccess = Expression.Property(returnValuePropertyAccess, "Buffer");
				buildContext.returnAssignIndex = Expression.ArrayAccess(buildContext.returnArrayVariable, buildContext.iter);
			}

			var parameters = buildInfo.methodCall.GetParameters();

			for (int i = 0; i < parameters.Length; i++)
			{
				var parameter = parameters[i];
				if (parameter.IsOut == false)
				{
					IDataSinkPinInstance inputPin;
					// The factory either yields a pin, or returns an expression that is used as
					// the argument as-is, with no pin.
					Expression inputInit = pinFactory.CreateInputFromParameter(flareContext, parameter, out inputPin, t => typeof(Spread<>).MakeGenericType(t));
					if (inputPin != null)
					{
						var inputPropertyAccess = Expression.Property(Expression.Constant(inputPin), "Value");

						var spreadVariable = Expression.Variable(inputPin.DataType, "Spread_" + inputPin.Name);
						// Reads slice i from the spread local, which is loaded from the pin's
						// Value at the start of each run.
						var getSpreadExpression = SpreadExpressionExtensions.SpreadGetterExpression(parameter.ParameterType, spreadVariable, buildContext.iter);

						buildContext.inputVariables.Add(spreadVariable);
						buildContext.inputPropertyAccess.Add(inputPropertyAccess);
						buildContext.inputPins.Add(inputPin);
						buildContext.functionCallArguments.Add(getSpreadExpression);
					}
					else
					{
						buildContext.functionCallArguments.Add(inputInit);
					}
				}
				else
				{
					// Out parameters have by-ref types, so GetElementType yields the plain type:
					// an out int becomes a Spread<int> pin and an int[] buffer local.
					var outputPin = pinFactory.CreateOutputFromParameter(parameter, t => typeof(Spread<>).MakeGenericType(t.GetElementType()), false);
					outputPin.RawValue = Activator.CreateInstance(outputPin.DataType);

					var outputPropertyAccess = Expression.Property(Expression.Constant(outputPin), "Value");
					var outputBufferPropertyAccess = Expression.Property(outputPropertyAccess, "Buffer");

					var outputBufferVariable = Expression.Variable(parameter.ParameterType.GetElementType().MakeArrayType(), "Buffer_" + outputPin.Name);
					// Passing the array element as the out argument makes the call write its
					// result straight into slot i of the output buffer.
					var getSpreadExpression = Expression.ArrayAccess(outputBufferVariable, buildContext.iter);

					buildContext.outputs.Add(outputPin);
					buildContext.outputBufferPropertyAccess.Add(outputBufferPropertyAccess);
					buildContext.outputBufferVariables.Add(outputBufferVariable);
					buildContext.functionCallArguments.Add(getSpreadExpression);
				}
			}
		}
		/// <summary>
		/// Returns true, with a Disposable wrapper around the return spread, only when the method
		/// carries DisposableAttribute, returns a value, and that value's type implements
		/// IDisposable. In every other case disposeTask is null.
		/// </summary>
		private static bool RequireDisposable(MethodInfo methodCall, MethodLoopBuildContext buildContext, out IDisposable disposeTask)
		{
			disposeTask = null;

			if (methodCall.GetCustomAttribute<DisposableAttribute>() != null)
			{
				if (buildContext.returnValue != null)
				{
					if (typeof(IDisposable).IsAssignableFrom(buildContext.returnValue.DataType.GetGenericArguments()[0]))
					{
						var type = buildContext.returnValue.DataType.GetGenericArguments()[0];
						var disposableOutput = buildContext.returnValue;
						disposeTask = (IDisposable)Activator.CreateInstance(typeof(Disposable<>).MakeGenericType(type), buildContext.returnValue.RawValue);
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Gives 0 when any input is null or has no slices; otherwise it gives the largest slice
		/// count, never below 1, and with no inputs it is 1. Counts 3 and 5 give 5, while 3 and 0
		/// give 0.
		/// </summary>
		private static int CalculateSpreadMax(List<IDataSinkPinInstance> inputPinsArray)
		{
			int max = 1;
			for (int i = 0; i < inputPinsArray.Count; i++)
			{
				var countable = (ISliceCount)inputPinsArray[i].RawValue;

				if (countable == null || countable.SliceCount == 0)
					return 0;

				max = Math.Max(max, countable.SliceCount);
			}
			return max;
		}




		/// <summary>
		/// Assembles and compiles the block for one run: the slice count, resizing and buffer
		/// loads, the post-init steps, then the loop.
		/// </summary>
		private static Action CompleteCompilation(MethodLoopBuildInfo buildInfo, MethodLoopBuildContext buildContext)
		{
			//////////////////////
			///Assembling the parts

			var initVariables = buildContext.outputBufferVariables.ToList();
			var unreturningInitVariables = initVariables.ConcatNotNull(new[] {
				buildContext.spMax,
				buildContext.iter,
				buildContext.returnArrayVariable
			});


			List<Expression> maxCounters = new List<Expression>();

			for (int i = 0; i < buildContext.inputPins.Count; i++)
			{
				maxCounters.Add(buildContext.inputPins[i].SliceCountPropertyExpression());
			}



			var initBuildingBlock = unreturningInitVariables
										.ToArray();





			// The input spread locals join the output buffer locals as the variables of the outer
			// block.
			initVariables.AddRange(buildContext.inputVariables);
			var initVariablesCollection = initVariables;



			// The slice count comes from the calling node's spreadMaxCall on every run, not from
			// CalculateSpreadMax.
			var spreadMaxCall = Expression.Call(Expression.Constant(buildInfo.callingNode), buildInfo.spreadMaxCall);


			var countCollectBlock = Expression.Assign(buildContext.spMax, spreadMaxCall);


			var initCollectionBlock = new List<Expression>();

			if (buildContext.returnValue != null)
			{
				// Resizing comes before the buffer load so that the local array refers to the
				// buffer sized for the new slice count.
				initCollectionBlock.Add(buildContext.returnValue.SetSliceCountExpression(buildContext.spMax));
				var wtfAssign = Expression.Assign(buildContext.returnArrayVariable, buildContext.returnBufferPropertyAccess);
				initCollectionBlock.Add(wtfAssign);
			}


			for (int i = 0; i < buildContext.inputVariables.Count; i++)
			{
				var wtfAssign = Expression.Assign(buildContext.inputVariables[i], buildContext.inputPropertyAccess[i]);
				initCollectionBlock.Add(wtfAssign);
			}

			for (int i = 0; i < buildContext.outputs.Count; i++)
			{
				var setSliceCountMethod = buildContext.outputs[i].SetSliceCountExpression(buildContext.spMax);
				initCollectionBlock.Add(setSliceCountMethod);
				var wtfAssign = Expression.Assign(buildContext.outputBufferVariables[i], buildContext.outputBufferPropertyAccess[i]);
				initCollectionBlock.Add(wtfAssign);
			}

			// Post-init steps, such as disposing old results or resizing state, run after all
			// spreads are resized and before the first call.
			initCollectionBlock.AddRange(buildContext.postInitExpressions);



			if (buildContext.returnValue != null)
			{
				// For non-void methods the call becomes an assignment into element i of the return
				// buffer.
				var acc = Expression.Assign(buildContext.returnAssignIndex, buildContext.methodCallExpression);
				buildContext.methodCallExpression = acc;
			}



			var loopContents = Expression.Block(
									buildContext.methodCallExpression,
									Expression.PostIncrementAssign(buildContext.iter)
								);


			var outLabel = Expression.Label();



			// Equivalent to for (i = 0; i < spreadMax; i++) call. With spreadMax 3 the method runs
			// for i = 0, 1 and 2; with 0 it never runs, though the outputs are still resized to
			// zero slices.
			var methodExpBlock = Expression.Block(
											initVariablesCollection,
											countCollectBlock,
											Expression.Block(initCollectionBlock),
											Expression.Assign(buildContext.iter, Expression.Constant(0)),
											Expression.Loop(
												Expression.IfThenElse(
													Expression.LessThan(
														buildContext.iter,
														buildContext.spMax
													),
													Expression.Block(
														loopContents
													),
													Expression.Break(outLabel)
												)),
											Expression.Label(outLabel)
											);


			var action = Expression.Lambda<Action>(
				methodExpBlock
				).Compile();
			return action;
		}

		/// <summary>
		/// Builds the loop for a method called statically, or on ServiceInstance when one is set.
		/// disposeTask is the same wrapper whose Dispose the loop calls on each run, and it is also
		/// handed back to the caller.
		/// </summary>
		public static Action BuildStatelessOperator(IDataPinFactory pinFactory, IFlareContext flareContext, MethodLoopBuildInfo buildInfo, out MethodLoopBuildResult buildResult, out IDisposable disposeTask)
		{
			var buildContext = new MethodLoopBuildContext();

			BuildPins(buildInfo.methodCall, pinFactory, flareContext, buildContext, buildInfo);
			if (RequireDisposable(buildInfo.methodCall, buildContext, out disposeTask))
			{
				buildContext.postInitExpressions.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", Type.EmptyTypes));
			}


			if (buildInfo.ServiceInstance != null)
				buildContext.methodCallExpression = Expression.Call(Expression.Constant(buildInfo.ServiceInstance), buildInfo.methodCall, buildContext.functionCallArguments.ToArray());
			else
				buildContext.methodCallExpression = Expression.Call(buildInfo.methodCall, buildContext.functionCallArguments.ToArray());


			var action = CompleteCompilation(buildInfo, buildContext);

			buildResult = new MethodLoopBuildResult
			{
				InputPins = buildContext.inputPins.ToArray(),
				OutputPins = buildContext.outputs.ToArray(),
				ReturnPin = buildContext.returnValue
			};
			return action;
		}

		/// <summary>
		/// Builds the loop for an instance method called on element i of stateArray, so each slice
		/// has its own state object.
		/// </summary>
		public static Action BuildStatefulOperator(IDataPinFactory pinFactory, IFlareContext flareContext, MethodLoopBuildInfo buildInfo, out MethodLoopBuildResult buildResult, out IDisposable disposeTask)
		{
			var buildContext = new MethodLoopBuildContext();

			BuildPins(buildInfo.methodCall, pinFactory, flareContext, buildContext, buildInfo);
			if (RequireDisposable(buildInfo.methodCall, buildContext, out disposeTask))
			{
				buildContext.postInitExpressions.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", Type.EmptyTypes));
			}

			var state = SpreadExpressionExtensions.SpreadGetterExpression(buildInfo.stateType, Expression.Constant(buildInfo.stateArray), buildContext.iter);
			buildContext.methodCallExpression = Expression.Call(state, buildInfo.methodCall, buildContext.functionCallArguments.ToArray());

			// The resize call is queued after any disposal step, so the state array gets spreadMax
			// entries before the loop indexes it. The extra argument is passed only when one is
			// set.
			if (buildInfo.resizeStateArgument != null)
				buildContext.postInitExpressions.Add(
					Expression.Call(buildInfo.resizeStateMethod,
						Expression.Constant(buildInfo.stateArray),
						buildContext.spMax,
						Expression.Constant(buildInfo.resizeStateArgument)));
			else
				buildContext.postInitExpressions.Add(
					Expression.Call(buildInfo.resizeStateMethod,
						Expression.Constant(buildInfo.stateArray),
						buildContext.spMax));

			var action = CompleteCompilation(buildInfo, buildContext);
			buildResult = new MethodLoopBuildResult
			{
				InputPins = buildContext.inputPins.ToArray(),
				OutputPins = buildContext.outputs.ToArray(),
				ReturnPin = buildContext.returnValue
			};
			return action;
		}

		/// <summary>
		/// Wraps a body in the same counting pattern CompleteCompilation uses: it runs
		/// initExpression and sets iterExpression to zero. It then runs the body and increments the
		/// index while the index is below maxExpression. The index variable must be declared in an
		/// enclosing block for the tree to compile.
		/// </summary>
		public static Expression BuildLoop(Expression initExpression, Expression loopBlockExpression, Expression iterExpression, Expression maxExpression)
		{
			var loopBody = Expression.Block(loopBlockExpression, Expression.PostIncrementAssign(iterExpression));

			var outLabel = Expression.Label();

			return Expression.Block(initExpression,
				Expression.Assign(iterExpression, Expression.Constant(0)),
				Expression.Loop(
					Expression.IfThenElse(
						Expression.LessThan(iterExpression, maxExpression),
						Expression.Block(loopBody),
						Expression.Break(outLabel)
					)),
				Expression.Label(outLabel));
		}
	}
}
