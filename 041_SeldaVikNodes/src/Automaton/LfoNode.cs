/*
 * Registers three input and two output pins on the container it is given, then on each evaluation
 * zeroes both outputs on the first call or while Reset is true, and stores the container's current
 * time; AssignContainer must run before Evaluate.
 */
using System;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using SharpDX;
using SeldaVik.Core;

namespace SeldaVik.Nodes.Automaton
{
	/// <summary>
	/// LFO
	/// </summary>
	[AutomatonNode(Name="LFO", Category="Animation", SystemName="flt.automaton.lfo")]
	public class LfoNode :  IAutomatonNodeInstance
	{	
		#region Container setup

		private IAutomatonNodeContainer container;

		private GenericDataSinkPin<float> period;
		private GenericDataSinkPin<bool> reverse;
		private GenericDataSinkPin<bool> reset;
		
		private GenericDataSourcePin<float> output;
		private GenericDataSourcePin<int> cycles;

		bool first = true;
		
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container = container;
			
			//--> declare dynamic pins
			period = container.CreateSink<float>("Period");
			// Period reads as 1 when nothing drives it.
			period.SetDefault(1.0f);
			reverse = container.CreateSink<bool>("Reverse");
			reset = container.CreateSink<bool>("Reset");
			
			output = container.CreateSource<float>("Output");
			cycles = container.CreateSource<int>("Cycles");
		}
		#endregion container setup
		
		
		private float lasttime = 0.0f;

		public void Evaluate()
		{
			// The first flag ensures the outputs start at zero even if Reset is false.
			if (first || reset.Value)
			{
				first = false;
				output.Value = 0.0f;
				cycles.Value = 0;
			}
			
			// This is recorded on every call, including resetting ones.
			lasttime = container.Context.CurrentTime;
		}
		
		#region IDisposable Member

		public void Dispose()
		{

		}
		#endregion
	}
}
