/*
 * Exposes each readable public instance property of T as a separate output pin fed from a single
 * input. AssignContainer creates the input sink and one data source per property with a getter,
 * then compiles a delegate that reads every such property from a T and stores its boxed value into
 * the matching source's RawValue. Evaluate reads the input and runs that delegate, skipping null
 * values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.Generic
{
	[AutomatonNode(Name = "Split", Category = "Generic", SubCategory = "Property", SystemName = "flt.automaton.generics.splitproperty")]
	[OpenGeneric()]
	public class GenericSplitPropertyNode<T> : IAutomatonNodeInstance
	{
		IDataSink<T> sink;
		Action<T> evaluateMethod;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
            this.sink = container.CreateSink<T>("Input");

            List<IDataSourcePinInstance> outputs = new List<IDataSourcePinInstance>();
            // Properties without a getter get no pin; the second loop applies the same filter so
            // its counter lines up with this list.
            foreach (PropertyInfo fieldInfo in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                if (fieldInfo.GetMethod != null)
                {
                    var br = container.PinFactory.CreateDataSource(fieldInfo.PropertyType, fieldInfo.Name);
                    outputs.Add(br);
                }
            }

            var arg_input = System.Linq.Expressions.Expression.Parameter(typeof(T), "input");
            var assignExpressions = new List<System.Linq.Expressions.Expression>();
            int counter = 0;
            foreach (PropertyInfo fieldInfo in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (fieldInfo.GetMethod != null)
                {
                	// The pin object is embedded as a constant in the tree, so the compiled
                	// delegate writes straight into it, and the Convert boxes value-type
                	// properties so they can be assigned to RawValue.
                	System.Linq.Expressions.BinaryExpression code = System.Linq.Expressions.Expression.Assign(System.Linq.Expressions.Expression.PropertyOrField(System.Linq.Expressions.Expression.Constant(outputs[counter]), "RawValue"),
                		System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.PropertyOrField(arg_input, fieldInfo.Name), typeof(object)));
                    assignExpressions.Add(code);
                    counter++;
                }       
            }
            System.Linq.Expressions.BlockExpression codeblock = System.Linq.Expressions.Expression.Block(typeof(void), assignExpressions.ToArray());          
            evaluateMethod = System.Linq.Expressions.Expression.Lambda<Action<T>>(codeblock, new System.Linq.Expressions.ParameterExpression[] { arg_input }).Compile();
		}

		public void Evaluate()
		{
			T value = this.sink.Value;
			// On null input the outputs keep whatever they held after the last evaluation; for a
			// value-type T this test never succeeds.
			if (value == null)
				return;
			this.evaluateMethod(value);
		}
	}
}
