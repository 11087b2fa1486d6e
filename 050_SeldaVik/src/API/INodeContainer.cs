using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SeldaVik.API
{
    // **Container** provides an interface to create *control-points* on the *node-inspector* for the runtime nodes.

    // Each *node-instance* gets an *instance-ID* at the runtime and an *instance* of *INodeContainer* is given to the *node-instance* when 
    // it wants to create a *control-point* for user inputs.

    // *INodeInstance* objects uses the provided *INodeContainer* instance to create *control-points*, and renders them under the *node-inspector*.
    // User inputs will be evaluated and provided to the *INodeInstance* object during runtime.

    /// <summary>
    /// Provides an interface to add controls to the attached Node inspector instance in the editor. 
    /// </summary>
    public interface INodeContainer
    {
        /// <summary>
        /// Gives control points access to the shared evaluation context.
        /// </summary>
        IFlareContext Context { get; }

        #region Bulk Updates

        /// <summary>
        /// Signifies that all newly created controls will be part of a bulk update which might rearrange the control's layout in the container. 
        /// Parameter value changes will not be called on implementor containers during a bulk update. Added parameters will accumulate 
        /// in the hidden parameterlist until the bulk update is completed. Manager node instancees can utilize this function.
        /// </summary>
        void BeginBulkUpdate();

        /// <summary>
        /// Signifies that all newly created controls will be part of a bulk update which might rearrange the control's arrangement in the container. 
        /// Parameter value changes will not be called during a bulk update. Added parameters will accumulate in the parameterlist. 
        /// </summary>

        void EndBulkUpdate();

        #endregion

        #region Renaming Volatile Text on-the-fly

        /// <summary>
        /// Unique ID used to uniquely identify a NodeInstance in a two-way communication channel between server-client instances of the framework
        /// It will be used after adding some text-field which edits a non-persistent string within the graph. There's a serialization
        /// mechanism to identify a node's container and set it's persistent strings (like title bar). Second parameter is will be the name of the 
        /// parameter to modify and the third property is the final value.
        /// </summary>
        INodeParameter<string> Title { get; }
        /// <summary>
        /// Renamed is raised so listeners can react to title changes.
        /// </summary>
        void SetTitle(string title);
        event EventHandler Renamed;
        #endregion
        
        #region Parameter Management

        /// <summary>
        /// This event will be fired from manager nodes when a new parameter is added in the collection.
        /// </summary>
        event EventHandler<INodeParameter> ParameterAdded;

        /// <summary>
        /// This event will be fired from manager nodes when a parameter is removed in the collection.
        /// </summary>
        event EventHandler<INodeParameter> ParameterRemoved;

        /// <summary>
        /// Removes a parameter from the collection.
        /// </summary>
        /// <param name="name"></param>
        void RemoveParameter(string name);

        // All parameters in the container are accessible through this collection.

        IReadOnlyList<INodeParameter> Parameters { get; }

        #endregion

        /// <summary>
        /// Returns a typed parameter that starts at the given default value.
        /// </summary>
        INodeParameter<T> CreateParameter<T>(string name, T defaultvalue);

        /// <summary>
        /// Returns a parameter choosing an element of the enumeration set on it, at the first one.
        /// </summary>
        IEnumParameter CreateEnumParameter(string name);

        /// <summary>
        /// Binds a member of the given instance as a parameter under the given name.
        /// </summary>
        void AttachProperty<TProperty>(object instance, MemberInfo pi, string name);
        void MarkAsDefault(INodeParameter p);


        /// <summary>
        /// Only int parameters can be marked for plus and minus stepping.
        /// </summary>
        void MarkPlusMinus(INodeParameter<int> parameter);
        void IncrementPMParam();
        void DecrementPMParam();

        /// <summary>
        /// If a given Node has amore than a node-type instantiation we need to identify the churn (node-containers) by a Guid
        /// </summary>
        Guid UniqueId { get; }
    }

}
