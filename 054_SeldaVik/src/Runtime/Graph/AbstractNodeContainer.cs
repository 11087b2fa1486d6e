/*
 * Holds a node's parameters and lets the node re-declare them in a bulk update, so that anything
 * not re-declared disappears when the update ends. Construct wires in the context and pin factory
 * and then asks the subclass for the node instance. Between BeginBulkUpdate and EndBulkUpdate,
 * each CreateParameter, CreateEnumParameter or AttachProperty call records its parameter as
 * current, reusing a same-named parameter of the same type. EndBulkUpdate then drops every
 * parameter that was neither recorded nor marked as default, inside the pin factory's own bulk
 * update.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Model;

namespace SeldaVik.Runtime.Graph
{
    public abstract class AbstractNodeContainer<TPinFactory> : INodeContainer<TPinFactory>
        where TPinFactory : IPinFactory
    {
        public TPinFactory PinFactory { get; protected set; }
        public virtual IReadOnlyList<INodeParameter> Parameters => prms;

        protected Runtime.Serialization.StringParameterConverter StringConverter => sConv;
        protected IFlareContext context;
        /// <summary>
        /// Shared converter, used for the title and for attached members; parameters made by
        /// DoCreateParameter2 and CreateEnumParameter get a converter of their own instead.
        /// </summary>
        private Runtime.Serialization.StringParameterConverter sConv = new Runtime.Serialization.StringParameterConverter();

        protected INodeInstance instance;

        public INodeInstance Instance => instance;
        private NodeInstanceCreationArguments instanceArguments;

        public Guid UniqueId { get; private set; }

        public event EventHandler Renamed;
        public event EventHandler<INodeParameter> ParameterAdded;
        public event EventHandler<INodeParameter> ParameterRemoved;

        public INodeParameter<string> Title { get; protected set; }

        /// <summary>
        /// The first call creates the title parameter with "Label" metadata and subscribes to it,
        /// so Renamed is raised from Title's ValueChanged; later calls only assign the value.
        /// </summary>
        public void SetTitle(string title)
        {
            if (Title == null)
            {
                var p = new NodeParameter<string>(new PropertyMetadata("Label", 0), title, sConv);
                Title = p;
                Title.ValueChanged += Title_ValueChanged;
            }

            Title.Value = title;
        }

        private void Title_ValueChanged(object sender, EventArgs e)
        {
            Renamed?.Invoke(this, new EventArgs());
        }

        #region Lists for bulk-updates

        /// <summary>
        /// True only between BeginBulkUpdate and EndBulkUpdate; outside that window
        /// UpdateParameter2 never reuses anything, so each create call adds a new parameter even
        /// when the name already exists.
        /// </summary>
        private bool bulkupdate = false;
        private List<INodeParameter> addedlist = new List<INodeParameter>();
        private List<INodeParameter> currentlist = new List<INodeParameter>();
        /// <summary>
        /// Parameters given to MarkAsDefault survive every EndBulkUpdate even when not re-declared;
        /// nothing here clears this list.
        /// </summary>
        private List<INodeParameter> defaultlist = new List<INodeParameter>();
        private List<INodeParameter> immutables = new List<INodeParameter>();
        protected List<INodeParameter> prms = new List<INodeParameter>();

        public void MarkAsDefault(INodeParameter parameter)
        {                            
            defaultlist.Add(parameter);
        }        

        /// <summary>
        /// Context, PinFactory and UniqueId are assigned before CreateNodeInstance so the subclass
        /// can use them while building the instance; BeginBulkUpdate calls into PinFactory, so this
        /// or ConstructWithInstance must run first.
        /// </summary>
        public void Construct(Guid uniqueId, TPinFactory pinFactory, IFlareContext context, NodeInstanceCreationArguments args)
        {
            this.context = context;
            this.PinFactory = pinFactory;
            this.UniqueId = uniqueId;
            this.instance = CreateNodeInstance(uniqueId, args);
            this.instanceArguments = args;
        }

        /// <summary>
        /// Sets only the pin factory and an existing instance; context, UniqueId and the creation
        /// arguments stay unset.
        /// </summary>
        public void ConstructWithInstance(TPinFactory pinFactory, INodeInstance instance)
        {
            this.PinFactory = pinFactory;
            this.instance = instance;
        }

        public void BeginBulkUpdate()
        {
            currentlist.Clear();
            addedlist.Clear();
            bulkupdate = true;
            PinFactory.BeginBulkUpdate();
        }


        public virtual void EndBulkUpdate()
        {
            bulkupdate = false;
            
            // Parameters is copied first because RemoveParameter removes from prms, which would
            // otherwise change the collection while it is being enumerated.
            var toRemove = new List<INodeParameter>();

            foreach (var item in Parameters)
            {
                toRemove.Add(item);
            }

            foreach (var instance in toRemove)
            {
                // Example: with A, B and C present, only A re-declared and C marked as default,
                // only B is removed and reported through ParameterRemoved.
                if (!currentlist.Contains(instance) && !defaultlist.Contains(instance))
                {
                    RemoveParameter(instance.Name);
                }
            }

            PinFactory.EndBulkUpdate();
        }

        /// <summary>
        /// Finds a parameter to reuse during a bulk update. Same name and type: it is recorded as
        /// current and returned. Same name, other type: the old one is removed and null is returned
        /// so the caller builds a replacement, e.g. an int "Count" re-declared as float is
        /// replaced. Null always means the caller creates a new one.
        /// </summary>
        private INodeParameter<U> UpdateParameter2<U>(string name)
        {
            if (bulkupdate)
            {
                var parameterInstance = this.GetParameter(name);
                if (parameterInstance == null)
                {

                    return null;
                }
                else
                {
                    if (parameterInstance.ParameterType == typeof(U))
                    {
                        //add to the current-list, no change needed
                        currentlist.Add(parameterInstance);
                        return (INodeParameter<U>)parameterInstance;
                    }
                    else
                    {
                        RemoveParameter(name);
                        return null;
                    }
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Reuses what UpdateParameter2 found; otherwise creates the parameter and lists it in
        /// prms, the current list and the added list before raising ParameterAdded.
        /// </summary>
        internal INodeParameter<U> DoCreateParameter2<U>(PropertyMetadata propertyMetadata, U defaultValue)
        {
            var instance = UpdateParameter2<U>(propertyMetadata.Name);
            if (instance == null)
            {
                instance = new NodeParameter<U>(propertyMetadata, defaultValue, new Runtime.Serialization.StringParameterConverter());
                prms.Add(instance);
                currentlist.Add(instance);
                addedlist.Add(instance);
                ParameterAdded?.Invoke(this, instance);
            }

            return instance;
        }


        public INodeParameter<TType> CreateParameter<TType>(string name, TType defaultValue)
        {
            PropertyMetadata meta = new PropertyMetadata(name, 0);
            return DoCreateParameter2<TType>(meta, defaultValue);
        }

        public IEnumParameter CreateEnumParameter(string name)
        {
            // Reuse needs the existing parameter to report int as its type and to implement
            // IEnumParameter; otherwise a new enum parameter is created.
            var instance = UpdateParameter2<int>(name) as IEnumParameter;
            if (instance == null)
            {
                instance = new EnumParameter(new PropertyMetadata(name, 0), new Runtime.Serialization.StringParameterConverter());
                prms.Add(instance);
                currentlist.Add(instance);
                addedlist.Add(instance);
                ParameterAdded?.Invoke(this, instance);
            }

            return instance;
        }



        /// <summary>
        /// Exposes a member of another object as a parameter read and written through that object.
        /// Properties need a getter, and without a setter a null setter is passed on; only
        /// non-static fields are taken, and other member kinds are ignored. Attached members skip
        /// the reuse check, ParameterAdded and the added list, but are recorded as current so
        /// EndBulkUpdate keeps them.
        /// </summary>
        public void AttachProperty<TProperty>(object instance, System.Reflection.MemberInfo memberInfo, string name)
        {

            if (instance == null) throw new ArgumentNullException("instance");
            if (memberInfo == null) throw new ArgumentNullException("memberInfo");

            if (memberInfo is System.Reflection.PropertyInfo)
            {
                var propertyInfo = (System.Reflection.PropertyInfo)memberInfo;

                if (propertyInfo.GetGetMethod() != null)
                {
                    var setter = (propertyInfo.GetSetMethod() != null)
                        ? Core.Reflection.PropertyBuilderExtensionMethods.BuildSetter<TProperty>(propertyInfo, instance)
                        : null;

                    var getParam = new
                        DelegateNodeParameter<TProperty>(
                            new PropertyMetadata(name, 0),
                            Core.Reflection.PropertyBuilderExtensionMethods.BuildGetter<TProperty>(propertyInfo, instance),
                            setter,
                            sConv
                            );

                    getParam.Metadata.SetOptionalAttributes(memberInfo.GetCustomAttributes());

                    prms.Add(getParam);
                    currentlist.Add((INodeParameter)getParam);
                }
            }
            if (memberInfo is System.Reflection.FieldInfo)
            {
                var fieldInfo = (System.Reflection.FieldInfo)memberInfo;
                if (!fieldInfo.IsStatic)
                {
                    var getParam = new
                        DelegateNodeParameter<TProperty>(
                            new PropertyMetadata(name, 0),
                            Core.Reflection.PropertyBuilderExtensionMethods.BuildGetter<TProperty>(fieldInfo, instance),
                            Core.Reflection.PropertyBuilderExtensionMethods.BuildSetter<TProperty>(fieldInfo, instance),
                            sConv);

                    getParam.Metadata.SetOptionalAttributes(memberInfo.GetCustomAttributes());


                    prms.Add(getParam);
                    currentlist.Add((INodeParameter)getParam);
                }
            }
        }

        public void RemoveParameter(INodeParameter p)
        {
            if (p != null)
            {
                prms.Remove(p);
            }
            ParameterRemoved?.Invoke(this, p);
        }

        /// <summary>
        /// ParameterRemoved is raised even when no parameter has that name, with null as its
        /// argument in that case.
        /// </summary>
        public void RemoveParameter(string name)
        {
            var param = this.GetParameter(name);
            if (param != null)
            {
                prms.Remove(param);
            }
            ParameterRemoved?.Invoke(this, param);
        }

        public IFlareContext Context => context;



        #region PlusMinus
        /// <summary>
        /// Starts as PlusMinusParameter.Null; until MarkPlusMinus is called, IncrementPMParam and
        /// DecrementPMParam go to that object.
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
        #endregion

        /// <summary>
        /// Called from Construct after context, PinFactory and UniqueId are set.
        /// </summary>
        protected abstract INodeInstance CreateNodeInstance(Guid id, NodeInstanceCreationArguments args);
    }
}
