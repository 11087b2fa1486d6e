/*
 * Holds a node's parameters by name, lets a subclass create or reuse them, and drops the ones a
 * bulk update did not declare again. Construct must run first: it stores the context and pin
 * factory, builds the parameter registry and asks the subclass for the node instance. Between
 * BeginBulkUpdate and EndBulkUpdate, DoCreateParameter reuses an existing parameter of the same
 * name and type or makes a new one. EndBulkUpdate then removes every parameter that was neither
 * touched nor marked as default. Listeners follow these changes through ParameterAdded and
 * ParameterRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Engine.Parameters;
using System.Reflection;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Runtime.Graph.Model;

namespace SeldaVik.API
{
	public abstract class AbstractNodeContainer<TPinFactory> : INodeContainer<TPinFactory>
		where TPinFactory : IPinFactory
	{
		#region fields & pins
		public TPinFactory PinFactory { get; protected set; }

		private ParameterRegistry<TPinFactory> registry;

		private StringParameterConverter sConv = new StringParameterConverter();

		private bool bulkupdate = false;

		/// <summary>
		/// Parameters newly created by DoCreateParameter since the last BeginBulkUpdate;
		/// CreateParameter applies its default value only to names found here.
		/// </summary>
		private List<INodeParameter> addedlist = new List<INodeParameter>();

		/// <summary>
		/// Parameters created or reused in the current bulk update; EndBulkUpdate keeps these and
		/// removes the rest unless they are marked default.
		/// </summary>
		private List<INodeParameter> currentlist = new List<INodeParameter>();

		/// <summary>
		/// Parameters passed to MarkAsDefault; EndBulkUpdate never removes them, even when a bulk
		/// update did not touch them.
		/// </summary>
		private List<INodeParameter> defaultlist = new List<INodeParameter>();

		private List<INodeParameter> immutables = new List<INodeParameter>();

		protected List<INodeParameter> prms = new List<INodeParameter>();
		#endregion fields & pins

		private NodeInstanceCreationArguments instanceArguments;

		#region node implementation

		public virtual IReadOnlyList<INodeParameter> Parameters
		{
			get { return prms; }
		}

		public event EventHandler<INodeParameter> ParameterAdded;
		public event EventHandler<INodeParameter> ParameterRemoved;

		public Guid UniqueId { get; private set; }

		protected IFlareContext context;

		protected INodeInstance instance;

		#endregion node implementation

		#region constructors

		protected AbstractNodeContainer()
		{
		}


		/// <summary>
		/// Must run before any parameter is created, because the registry used by CreateParameter
		/// is built here; the registry already exists when CreateNodeInstance runs.
		/// </summary>
		public void Construct(Guid uniqueId, TPinFactory pinFactory, IFlareContext context, NodeInstanceCreationArguments args)
		{
			this.context = context;
			PinFactory = pinFactory;

			registry = new ParameterRegistry<TPinFactory>(this);
			instance = CreateNodeInstance(args);
			instanceArguments = args;

			UniqueId = uniqueId;
		}

		/// <summary>
		/// Sets only the pin factory and instance, so registry, context and UniqueId stay unset on
		/// a container prepared this way.
		/// </summary>
		public void ConstructWithInstance(TPinFactory pinFactory, INodeInstance instance)
		{
			PinFactory = pinFactory;
			this.instance = instance;
		}

		/// <summary>
		/// node decides what it wants to create
		/// </summary>
		protected abstract INodeInstance CreateNodeInstance(NodeInstanceCreationArguments args);

		#endregion constructors

		#region cool stuff

		public event EventHandler Renamed;

		protected StringParameterConverter StringConverter
		{
			get { return sConv; }
		}

		public INodeParameter<string> Title { get; protected set; }

		/// <summary>
		/// The title parameter is created on the first call only, named "Label", and is not added
		/// to Parameters. Later calls just set its value, which raises Renamed through
		/// Title_ValueChanged.
		/// </summary>
		public void SetTitle(string title)
		{
			if (Title == null)
			{
				var titleparam = new StringParameter(sConv);
				titleparam.Name = "Label";
				Title = (INodeParameter<string>)titleparam;
				(Title).ValueChanged += Title_ValueChanged;
			}

			Title.Value = title;
		}

		private void Title_ValueChanged(object sender, EventArgs e)
		{
			if (Renamed != null)
				Renamed(this, new EventArgs());
		}

		public INodeInstance Instance
		{
			get { return instance; }
		}

		public void MarkAsDefault(INodeParameter parameter)
		{
			defaultlist.Add(parameter);
		}

		/// <summary>
		/// Clears the touched and newly-added lists for the new update; PinFactory must already be
		/// set, since the call is forwarded to it.
		/// </summary>
		public void BeginBulkUpdate()
		{
			currentlist.Clear();
			addedlist.Clear();

			bulkupdate = true;
			PinFactory.BeginBulkUpdate();
		}

		public void EndBulkUpdate()
		{
			bulkupdate = false;

			// Iterates over a copy because RemoveParameter removes from prms, and removing from a
			// List while enumerating it throws.
			var currentcopy = new List<INodeParameter>();
			foreach (var pin in Parameters)
				currentcopy.Add(pin);

			foreach (var pin in currentcopy)
				if (currentlist.Contains(pin) == false && // not touched in update
					defaultlist.Contains(pin) == false) // not default
					this.RemoveParameter(pin.Name);

			PinFactory.EndBulkUpdate();
		}

		/// <summary>
		/// Outside a bulk update this returns null, so the caller creates a new parameter even if
		/// one with that name exists. Inside one, an existing parameter of type U is reused and
		/// marked touched, while one of another type is removed. A name that changed from an int to
		/// a string parameter therefore gets a fresh parameter.
		/// </summary>
		private U UpdateParameter<U>(string name)
			where U : AbstractParameter
		{
			if (bulkupdate)
			{
				var p = this.GetParameter(name);
				if (p != null)
				{
					if (p is U)
					{
						currentlist.Add(p);
						return (U)p;
					}
					else
					{
						this.RemoveParameter(name);
					}
				}
			}

			return null;
		}

		internal U DoCreateParameter<U>(string name, StringParameterConverter sConv)
			where U : AbstractParameter
		{
			var p = UpdateParameter<U>(name);

			if (p == null)
			{
				// U must have a public constructor that takes a StringParameterConverter, because
				// Activator.CreateInstance calls that constructor here.
				p = (U)Activator.CreateInstance(typeof(U), sConv);
				p.Name = name;
				prms.Add((INodeParameter)p);
				currentlist.Add((INodeParameter)p);
				addedlist.Add((INodeParameter)p);

				if (ParameterAdded != null)
					ParameterAdded(this, (INodeParameter)p);
			}

			return p;
		}

		public INodeParameter<TType> CreateParameter<TType>(string name, TType defaultvalue)
		{
			//1. check if type can be created by registry
			if (registry.CanCreate<TType>())
			{
				var p = registry.Create<TType>(name);

				// Only a parameter created since the last BeginBulkUpdate receives defaultvalue; a
				// parameter reused during a bulk update keeps its current value.
				var pexists = addedlist.Where(p0 => p0.Name == name).FirstOrDefault() != null;
				if (pexists)
					p.Value = defaultvalue;

				return p;
			}
			//2. otherwise use GenericParameter
			else
			{
				var p = DoCreateParameter<GenericParameter<TType>>(name, sConv);

				var pexists = addedlist.Where(p0 => p0.Name == name).FirstOrDefault() != null;
				if (pexists)
					p.Value = defaultvalue;

				return p;
			}
		}

		/// <summary>
		/// Wraps a property or an instance field of another object as a parameter, using built
		/// getter and setter delegates. A property without a getter and a static field are skipped.
		/// A property without a setter is still added but marked NonExposable. Unlike
		/// DoCreateParameter, this adds to currentlist only, not to addedlist, and raises no
		/// ParameterAdded.
		/// </summary>
		public void AttachProperty<TProperty>(object instance, MemberInfo memberInfo, string name)
		{
			if (instance == null) throw new ArgumentNullException("instance");
			if (memberInfo == null) throw new ArgumentNullException("memberInfo");

			if (memberInfo is PropertyInfo)
			{
				var pinfo = (PropertyInfo)memberInfo;

				if (pinfo.GetGetMethod() != null)
				{                    
					var setter = pinfo.GetSetMethod() != null ? pinfo.BuildSetter<TProperty>(instance) : null;
					var pParameter = new PropertyParameter<TProperty>(sConv, pinfo.BuildGetter<TProperty>(instance), setter);
					pParameter.Name = name;
					if (setter == null)
						pParameter.NonExposable = true;

					prms.Add(pParameter);
					currentlist.Add(pParameter);
				}
			}
			if (memberInfo is FieldInfo)
			{
				var pinfo = (FieldInfo)memberInfo;
				if (!pinfo.IsStatic)
				{
					var pP = new PropertyParameter<TProperty>(sConv, pinfo.BuildGetter<TProperty>(instance), pinfo.BuildSetter<TProperty>(instance));
					pP.Name = name;

					prms.Add(pP);
					currentlist.Add(pP);
				}
			}
		}

		/// <summary>
		/// An unknown name removes nothing, yet ParameterRemoved is still raised, with a null
		/// parameter.
		/// </summary>
		public void RemoveParameter(string name)
		{
			var p = this.GetParameter(name);
			if (p != null)
			{
				prms.Remove(p);
			}

			if (ParameterRemoved != null)
				ParameterRemoved(this, p);
		}

		public IFlareContext Context
		{
			get { return context; }
		}

		/// <summary>
		/// Stays PlusMinusParameter.Null until MarkPlusMinus wraps an int parameter;
		/// IncrementPMParam and DecrementPMParam only forward to it.
		/// </summary>
		private PlusMinusParameter plusMinusParameter = PlusMinusParameter.Null;

		public void MarkPlusMinus(INodeParameter<int> parameter)
		{
			plusMinusParameter = new PlusMinusParameter(parameter);
		}

		public void IncrementPMParam()
		{
			plusMinusParameter.Increment();
		}

		public void DecrementPMParam()
		{
			plusMinusParameter.Decrement();
		}
		#endregion cool stuff
	}
}
