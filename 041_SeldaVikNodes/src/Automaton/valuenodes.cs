/*
 * A set of automaton graph nodes, each turning sink pins and parameters into source-pin values.
 * Every node follows the same order of calls: AssignContainer creates its pins and parameters on
 * the container and keeps references to them, then each Evaluate reads those references and writes
 * the outputs, and Dispose does nothing. Float, Switch, Operator, Map, ScalePower and Slice
 * compute only from current inputs. The other nodes keep fields across evaluations, such as a
 * counter, toggle state, random generator, stopwatch, filter, last time or last input, so their
 * output depends on how often and when Evaluate runs.
 */
using System;
using System.Diagnostics;

using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Core;

using SharpDX;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name="Float",Category="Value",SystemName="flt.automaton.value")]
	public class ValueNode:IAutomatonNodeInstance
	{ 
		INodeParameter<float> b;
		GenericDataSourcePin<float> output;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			// The parameter starts at 0, and Evaluate copies whatever it holds to the output on
			// each pass.
			b=container.CreateParameter<float>("Value",0);
			output=container.CreateSource<float>("Output");
		}
		public void Evaluate()
		{
			output.Value=b.Value;
		}
		public void Dispose()
		{
		}
		#endregion
	}
	[AutomatonNode(Name="Switch",Category="Value",SystemName="flt.automaton.switch")]
	public class SwitchNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<int> sp;
		GenericDataSinkPin<float> input1;
		GenericDataSinkPin<float> input2;
		GenericDataSourcePin<float> output;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			sp=container.CreateSink<int>("Switch");
			input1=container.CreateSink<float>("Input 1");
			input2=container.CreateSink<float>("Input 2");
			output=container.CreateSource<float>("Output");
		}
		public void Evaluate()
		{
			// Only the parity of the Switch value matters: 3 gives 1 and picks Input 2, while -2
			// gives 2, then 0, and picks Input 1.
			var n=Convert.ToInt32(sp.Value);
			n=Math.Abs(n);
			n=n%2;
			output.Value=n==0 ? input1.Value : input2.Value;
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	
	[AutomatonNode(Name="Operator",Category="Value",SystemName="flt.automaton.op")]
	public class OpNode:IAutomatonNodeInstance
	{
		enum eOp
		{
			Add,
			Sub,
			Mul,
			Div
		}
				
		IEnumParameter mode;
		GenericDataSinkPin<float> input1;
		GenericDataSinkPin<float> input2;
		GenericDataSourcePin<float> output;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			mode=container.CreateEnumParameter("Operator");
			mode.SetEnum(new StaticEnum<eOp>());
			input1=container.CreateSink<float>("Input 1");
			input2=container.CreateSink<float>("Input 2");
			output=container.CreateSource<float>("Output");
		}
		public void Evaluate()
		{
			var n1=input1.Value;
			var n2=input2.Value;
			// There is no default branch, so a mode value outside the four cases leaves the output
			// at its previous value.
			switch((eOp)mode.Value)
			{
				case eOp.Add:
					output.Value=n1+n2;
				break;			
				case eOp.Sub:
					output.Value=n1-n2;
				break;			
				case eOp.Mul:
					output.Value=n1*n2;
				break;			
				case eOp.Div:
					// A zero divisor is replaced by 1, so 5 / 0 outputs 5 rather than infinity.
					output.Value=n1/(n2==0 ? 1 : n2);
				break;			
			}
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	[AutomatonNode(Name="LinarFilter",Category="Value",SystemName="flt.automaton.linfilter")]
	public class LinearFilterNode:IAutomatonNodeInstance
	{
		IAutomatonNodeContainer container;
		INodeParameter<float> delay;
		GenericDataSinkPin<float> input;
		GenericDataSourcePin<float> output;
		
		LinearFilter filter;
		float lasttime;
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container=container; 
			input=container.CreateSink<float>("Input");
			output=container.CreateSource<float>("Output");
			delay=container.CreateParameter<float>("Delay",1);
		}
		public void Evaluate()
		{
			// The filter is built lazily on the first evaluation from the current time, input and
			// delay, and that first pass does no Step.
			if(filter==null)
			{
				filter=new LinearFilter();
				filter.Create(container.Context.CurrentTime,input.Value,delay.Value);
			}
			else
			{
				filter.Update(container.Context.CurrentTime,input.Value,delay.Value);
				// The step is the time elapsed since the previous evaluation, which the lasttime
				// assignment below records; it is only meaningful once a first evaluation has set
				// lasttime.
				var step=container.Context.CurrentTime-lasttime;
				filter.Step(step);
			}
			lasttime=container.Context.CurrentTime;
			output.Value=filter.State.CurrentPosition;
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	[AutomatonNode(Name="+=",Category="Value",SystemName="flt.automaton.pe")]
	public class PlusEqualNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<bool> enabled;
		INodeParameter<bool> reset;
		GenericDataSinkPin<float> increment;
		GenericDataSourcePin<float> output;
		GenericDataSinkPin<bool> resetpin;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			enabled=container.CreateSink<bool>("Enabled",true);
			// The Reset parameter behaves as a toggle, and its change event zeroes the accumulated
			// output outside of Evaluate.
			reset=container.CreateParameter<bool>("Reset",false).SetBoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Toggle);
			reset.ValueChanged+=reset_ValueChanged;
			increment=container.CreateSink<float>("Increment");
			increment.SetDefault(0f);
			output=container.CreateSource<float>("Output");
			resetpin=container.CreateSink<bool>("Reset");
		}

		/// <summary>
		/// This fires on any change of the Reset parameter, in either direction, and clears the
		/// running sum.
		/// </summary>
		void reset_ValueChanged(object sender, EventArgs e)
		{
			output.Value=0;
		}

		public void Evaluate()
		{
			// The double negation means the increment is added only when Enabled is true.
			var b=!enabled.Value;
			if(!b)
			output.Value+=increment.Value;
			
			// The Reset pin is checked after the increment, so when both are true in the same
			// evaluation the output ends at 0.
			b=!resetpin.Value;
			if(!b)
			output.Value=0;
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	[AutomatonNode(Name="Map",Category="Value",SystemName="flt.automaton.valuemap")]
	public class ValueMapNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<float> input;
		GenericDataSourcePin<float> output;
		
		INodeParameter<float> pminin, pmaxin, pminout, pmaxout;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			input=container.CreateSink<float>("Input"); 
			output=container.CreateSource<float>("Output");
			
			pminin=container.CreateParameter<float>("Min In",0);
			pmaxin=container.CreateParameter<float>("Max In",1);
			pminout=container.CreateParameter<float>("Min Out",0);
			pmaxout=container.CreateParameter<float>("Max Out",1);
		}
		public void Evaluate()
		{
			var v=input.Value;		
			output.Value=ValueMap.MapClamp(v,pminin.Value,pmaxin.Value,pminout.Value,pmaxout.Value);	
		}
		public void Dispose()
		{
		}
		#endregion
	}
	[AutomatonNode(Name="Toggle",Category="Value",SystemName="flt.automaton.valuetoggle")]
	public class ValueToggleNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<bool> input;
		GenericDataSourcePin<bool> output;
		bool state;
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			output=container.CreateSource<bool>("Output"); 
			input=container.CreateSink<bool>("Input");
		}
		public void Evaluate()
		{
			// State flips on every evaluation in which the input is true, so an input held true
			// alternates the output on each pass.
			if(input.Value)
			{
				state=!state;
			}
			output.Value=state;
		}
		public void Dispose()
		{
		}
		#endregion
	}
	[AutomatonNode(Name="FrameIndex",Category="Value",SystemName="flt.automaton.frameindex")]
	public class FrameIndexNode:IAutomatonNodeInstance
	{
		/// <summary>
		/// Counts enabled evaluations, so the first enabled pass outputs 1; while disabled, the
		/// count and output both hold.
		/// </summary>
		int idx=0;
		INodeParameter<bool> enabled;
		
		GenericDataSourcePin<int> output;
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			enabled=container.PresetEnabledToggle(true); 
			output=container.CreateSource<int>("Output");
		}
		public void Evaluate()
		{
			if(enabled.Value)
			{
				idx++;
				output.Value=idx;
			}
		}
		public void Dispose()
		{
		}
		#endregion
	}
	[AutomatonNode(Name="Random",Category="Value",SystemName="flt.automaton.random")]
	public class RandomNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<bool> enabled;
		GenericDataSinkPin<int> seed;
		GenericDataSourcePin<float> output;
		INodeParameter<float> pscale;
		
		Random r=new Random();
		int lastseed;
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			output=container.CreateSource<float>("Output");
			enabled=container.CreateSink<bool>("Enabled");
			seed=container.CreateSink<int>("Seed");
			pscale=container.CreateParameter<float>("Scale",1);
			
			// The seed is read when the container is assigned, and the generator is reseeded
			// whenever the Seed pin changes.
			r=new Random(seed.Value);
			lastseed=seed.Value;
		}
		public void Evaluate()
		{
			// Reseeding only when the Seed pin changes keeps the sequence running from one seed
			// instead of restarting it on each evaluation.
			if(seed.Value!=lastseed)
			{
				lastseed=seed.Value;
				r=new Random(lastseed);
			}
			if(enabled.Value)
			{
				// NextDouble lies in [0, 1), so with Scale 2 the output lies in [0, 2); while
				// disabled, the output keeps its last value.
				var v=r.NextDouble();
				var m=Convert.ToSingle(v);
				m*=pscale.Value;
				output.Value=m;
			}
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	[AutomatonNode(Name="ScalePower",Category="Value",SystemName="flt.automaton.scalepower")]
	public class ScalePowerNode:IAutomatonNodeInstance
	{	
		GenericDataSinkPin<float> input;
		GenericDataSourcePin<float> output;
		INodeParameter<float> pscale;
		INodeParameter<float> ppower;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			input=container.CreateSink<float>("Input"); 
			output=container.CreateSource<float>("Output");
			
			pscale=container.CreateParameter<float>("Scale",1);
			// Power is held at zero or above. Math.Pow still gives NaN for a negative input with a
			// fractional power, for example -8 with power 0.5.
			ppower=container.CreateParameter<float>("Power",1).SetLimit(0,float.MaxValue);
		}
		public void Evaluate()
		{
			var v=input.Value;
			// For example, input 2 with power 3 and scale 0.5 gives 8 * 0.5 = 4.
			v=(float)(Math.Pow(v,ppower.Value));
			v*=pscale.Value;
			output.Value=v;			
		}
		public void Dispose()
		{
		}
		#endregion
	}
	

	[AutomatonNode(Name="Slice",Category="Value",SystemName="flt.automaton.splice")]
	public class SliceNode:IAutomatonNodeInstance
	{
		INodeParameter<int> index;
		GenericDataSourcePin<float> output;
		GenericDataSinkPin<float[]> input;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			index=container.CreateParameter<int>("Index",0);
			output=container.CreateSource<float>("Output");
			
			// The array-typed sink is built through PinFactory and cast to the generic sink type
			// that Evaluate reads.
			input=(GenericDataSinkPin<float[]>)container.PinFactory.CreateSink<float[]>("Input");
		}
		public void Evaluate()
		{
			if(input.Value!=null && input.Value.Length>0)
			{
				// The index wraps around the array: with length 4, index 5 gives 1, and index -1
				// gives -1, which is moved up to 3, the last element.
				var i=index.Value%input.Value.Length;
				if(i<0)
					i+=input.Value.Length;
				output.Value=input.Value[i];
			}
			else
			{
				// A null or empty array outputs 0.
				output.Value=0;
			}
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	
	[AutomatonNode(Name="StopWatch",Category="Value",SystemName="flt.automaton.stopwatch")]
	public class StopWatchNode:IAutomatonNodeInstance
	{
		Stopwatch sw=new Stopwatch();
		INodeParameter<bool> enabled;
		GenericDataSourcePin<float> output;
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			enabled=container.CreateParameter<bool>("Enabled",true);
			output=container.CreateSource<float>("Output"); 
			// The stopwatch starts at assignment and is never stopped, so time keeps running while
			// the node is disabled.
			sw.Start();
		}
		public void Evaluate()
		{
			// Disabling freezes the output, and re-enabling jumps straight to the full elapsed
			// time; for example, 1500 ms is output as 1.5 seconds.
			if(enabled.Value)
			{
				var ms=sw.ElapsedMilliseconds;
				var v=ms*0.001f;
				output.Value=v;	
			}		
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	[AutomatonNode(Name="TimerBang",Category="Value",SystemName="flt.automaton.timebang")]
	public class TimeBangNode:IAutomatonNodeInstance
	{
		GenericDataSourcePin<bool> output;
		GenericDataSinkPin<float> period;
		
		float lasttime=0f;
		float e;
		
		IFlareContext context;
		
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{
			context=container.Context;
			output=container.CreateSource<bool>("Output");
			period=container.CreateSink<float>("Period");
		}
		public void Evaluate()
		{	
			// With Period unconnected the node does nothing: time is not accumulated and the
			// output keeps its last value.
			if(!period.IsConnected)
				return;
			
			var p=period.Value;
			// Because lasttime starts at 0, the first step equals the full current time, which can
			// fire on the first evaluation.
			var step=context.CurrentTime-lasttime;
			e+=step;
			
			// The output is true only on the evaluation where accumulated time passes the period.
			// The accumulator then restarts at 0, discarding any time beyond the period.
			if(e>p)
			{
				e=0f;
				output.Value=true;
			}
			else
			{
				output.Value=false;
			}
			lasttime=context.CurrentTime;
		}
		public void Dispose()
		{
		}
		#endregion
	}
	
	[AutomatonNode(Name="UpDown",Category="Value",SystemName="flt.automaton.updown")]
	public class UpDownNode:IAutomatonNodeInstance
	{
		GenericDataSinkPin<bool> input;
		GenericDataSourcePin<bool> up;
		GenericDataSourcePin<bool> down;
		bool lastvalue=false;
		#region INodeInstance<IAutomatonNodeContainer> implementation
		public void AssignContainer(IAutomatonNodeContainer container)
		{ 
			up=container.CreateSource<bool>("Up");
			down=container.CreateSource<bool>("Down");
			input=container.CreateSink<bool>("Input");
		}
		public void Evaluate()
		{
			var v=input.Value;
			// This detects edges: Up is true only on the pass where the input goes from false to
			// true, and Down only where it goes from true to false.
			if(v)
			{
				up.Value=!lastvalue;
				down.Value=false;
			}
			else
			{
				up.Value=false;
				down.Value=lastvalue;
			}
			lastvalue=v;
		}
		public void Dispose()
		{
		}
		#endregion
	}
}
