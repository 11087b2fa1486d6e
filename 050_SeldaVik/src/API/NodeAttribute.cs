/*
 * Declares the NodeAttribute settings that describe a node type, with empty-string defaults, and
 * extension methods that build a node container's parameters. The container helpers look
 * parameters up by name and attach properties of an object to the container: one member at a time
 * from a lambda, or all eligible public fields and readable properties through reflection. The
 * parameter helpers attach optional metadata such as a bool behaviour, string type, file filter,
 * choice list or value limit, and return the same parameter so that calls can be chained.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SeldaVik.API
{
    public class NodeAttribute : Attribute
    {
        /// <summary>
        /// Every string setting starts empty rather than null and Tags starts as an empty array, so
        /// readers need no null checks; ShowInList starts true, while AlwaysRun and Unique keep
        /// their default of false.
        /// </summary>
        public NodeAttribute()
        {
            this.ShowInList = true;
            this.Category = "";
            this.Name = "";
            this.SystemName = "";
            this.SubCategory = "";
            this.Author = "";
            this.Tags = new string[0];
            this.Header = "";
            this.Help = "";
            DoNotCollect = false;
        }

        /// <summary>
        /// A well-defined name which will be used for finding copyies and reflecting for serialization of nodes
        /// </summary>
        public string SystemName
        {
            get;
            set;
        }

        public bool ShowInList { get; set; }

        public string Name { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Author { get; set; }
        public string[] Tags { get; set; }
        public string Header { get; set; }
        public string Help { get; set; }

        /// <summary>
        /// Specifies whether a node should be collected by the NodeReflector upon class scan or not
        /// </summary>
        public bool DoNotCollect { get; set; }

        /// <summary>
        /// Optional flag for indicating to always want to be run/executed in a patch
        /// </summary>
        public bool AlwaysRun { get; set; }

        /// <summary>
        /// Optional flag for indicating to be not multiply instantiatable inside a patch.
        /// </summary>
        public bool Unique { get; set; }
    }

    public static class NodeContainerExtensionMethods
    {
        /// <summary>
        /// Linear scan that compares names with ordinal string equality and returns the first
        /// match, so with duplicate names the earlier parameter wins; returns null when nothing
        /// matches.
        /// </summary>
        public static INodeParameter GetParameter(this INodeContainer container, string name)
        {
            for (int i = 0; i < container.Parameters.Count; i++)
            {
                var param = container.Parameters[i];
                if (param.Name == name)
                    return param;
            }
            return null;
        }

        public static void SetParameter(this INodeContainer container, string name, string value)
        {
            var parameter = container.GetParameter(name);
            // Does nothing if no parameter has that name or if the value is null or empty, so an
            // empty string can never be written through this method.
            if (parameter != null && !string.IsNullOrEmpty(value))
            {
                parameter.SetValueAsString(value);
            }
        }

        public static void RegisterProperty<TProperty>(this INodeContainer container, object instance, Expression<Func<TProperty>> propertySelector, string name)
        {
            // The member comes from the lambda body, for example () => this.Speed yields the Speed
            // member; the name passed in is used as given.
            var member = ExpressionSelector.SelectMember(propertySelector);            
            container.AttachProperty<TProperty>(instance, member, name);
        }

        public static void RegisterProperty<TProperty>(this INodeContainer container, object instance, Expression<Func<TProperty>> propertySelector)
        {
            var member = ExpressionSelector.SelectMember(propertySelector);
            // Uses the member's own identifier and ignores any NameAttribute, unlike
            // RegisterProperties.
            container.AttachProperty<TProperty>(instance, member, member.Name);
        }

        public static void RegisterProperties<TType>(this INodeContainer container, TType instance, Predicate<MemberInfo> predicate = null, Func<MemberInfo, string> namereplacer = null)
        {
            // Members are taken from the static type TType, not the runtime type of instance, so
            // members that exist only on a derived class are not registered when TType is a base
            // type.
            RegisterProperties(container, instance, typeof(TType), predicate, namereplacer);
        }

        public static void RegisterProperties(this INodeContainer container, object instance, Type objectType, Predicate<MemberInfo> predicate = null, Func<MemberInfo, string> namereplacer = null)
        {
            // GetGenericMethodDefinition removes the int type argument so that MakeGenericMethod
            // below can close AttachProperty over each member's own type.
            var method = ExpressionSelector.SelectMethod(() => container.AttachProperty<int>(null, null, "")).GetGenericMethodDefinition();

            // GetMembers returns only public members, and it includes methods, events and
            // constructors, which CanCreate rejects.
            foreach (var member in objectType.GetMembers())
            {
                if (member.CanCreate(predicate))
                {
                    string name;
                    // Name precedence is namereplacer, then NameAttribute, then the identifier;
                    // when a namereplacer is given, NameAttribute is not consulted at all.
                    if (namereplacer != null)
                    {
                        name = namereplacer(member);
                    }
                    else
                    {
                        var attrib = member.GetCustomAttribute<NameAttribute>();
                        name = attrib != null ? attrib.Name : member.Name;
                    }

                    Type type = member.PropertyOrFieldType();
                    // The member's type is only known at run time, so the call goes through
                    // reflection; an exception thrown inside AttachProperty reaches the caller
                    // wrapped in a TargetInvocationException.
                    MethodInfo typedMethod = method.MakeGenericMethod(type);
                    typedMethod.Invoke(container, new object[] { instance, member, name });
                }
            }
        }

        /// <summary>
        /// A member is accepted only if it is a field or a property with a public getter, has no
        /// IgnoreAttribute and passes the predicate, which is checked last; a null predicate
        /// accepts every member. Read-only properties pass, while write-only ones fail.
        /// </summary>
        static bool CanCreate(this MemberInfo memberInfo, Predicate<MemberInfo> predicate = null)
        {
            if (predicate == null)
            {
                predicate = p => true;
            }

            if (memberInfo.IsProperty() || memberInfo.IsField())
            {
                //has to be readable
                if (memberInfo.IsProperty())
                {
                    var propertyInfo = (PropertyInfo)memberInfo;
                    if (propertyInfo.GetGetMethod() == null)
                        return false;
                }

                if (memberInfo.GetCustomAttributes<IgnoreAttribute>().FirstOrDefault() == null
                    && predicate(memberInfo))
                    return true;
            }

            return false;
        }
    }


    public static class ParameterExtensionMethods
    {
        public static INodeParameter<bool> SetBoolBehaviour(this INodeParameter<bool> parameter, BoolBehaviour behaviour)
        {
            // Returns the same parameter so that calls such as
            // SetStringType(...).SetFileFilter(...) can be chained.
            parameter.Metadata.SetOptionalAttribute(behaviour);
            return parameter;
        }

        public static INodeParameter<string> SetStringType(this INodeParameter<string> parameter, StringType stringType)
        {
            parameter.Metadata.SetOptionalAttribute(stringType);
            return parameter;
        }

        public static INodeParameter<string> SetFileFilter(this INodeParameter<string> parameter, string filter)
        {
            var fileFilter = new FileFilterAttribute(filter);
            parameter.Metadata.SetOptionalAttribute(fileFilter);
            return parameter;
        }

        public static INodeParameter<string> SetFileFilter(this INodeParameter<string> parameter, params Tuple<string,string>[] filters)
        {
            // Pairs are flattened into one pipe-separated string, for example ("Images","*.png")
            // and ("All","*.*") give "Images|*.png|All|*.*"; with no tuples the filter is an empty
            // string.
            var filter = string.Join("|", filters.Select(f => f.Item1 + "|" + f.Item2));
            return SetFileFilter(parameter, filter);
        }

        /// <summary>
        /// Set this string parameter as a choice parameter
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <param name="choicesFunc">Delegate function returning all choices at call time.</param>
        /// <returns>A parameter</returns>
        public static INodeParameter<string> SetAsChoice(this INodeParameter<string> parameter, Func<string[]> choicesFunc)
        {
            // choicesFunc is not called here but each time the wrapping delegate runs, so the
            // choice list is rebuilt on every call; each choice is used as both label and value.
            var stringOptions = new StringOptions(() => {
                var items = choicesFunc();
                var tupleItems = new Tuple<string, string>[items.Length];

                for (int i = 0; i < items.Length;i++ )
                {
                    tupleItems[i] = new Tuple<string, string>(items[i], items[i]);
                }

                return tupleItems;
            });
            // Both the Choice string type and the options are attached, since one without the
            // other would not describe a choice list.
            parameter.Metadata.SetOptionalAttribute(StringType.Choice);
            parameter.Metadata.SetOptionalAttribute(stringOptions);
            return parameter;
        }

        /// <summary>
        /// Set this string parameter as a "keyed" array parameter which contains a unique value with a friendly label.
        /// </summary>
        /// <param name="parameter">Parameter</param>
        /// <param name="choicesFunc">Delegate function returning an array of tuples where Item1 is the friendly label name and Item2 is the unique value.</param>
        /// <returns>A parameter</returns>
        public static INodeParameter<string> SetAsKeyedChoice(this INodeParameter<string> parameter, Func<Tuple<string,string>[]> choicesFunc)
        {
            // The delegate is passed through unchanged, so each tuple keeps its own label in Item1
            // and value in Item2.
            var options = new StringOptions(choicesFunc);
            parameter.Metadata.SetOptionalAttribute(StringType.KeyedChoice);
            parameter.Metadata.SetOptionalAttribute(options);
            return parameter;
        }

        /// <summary>
        /// Set this string parameter as a choice parameter
        /// </summary>
        /// <param name="parameter">The parameter</param>
        /// <param name="enumeration">An instance of the fixed enumeration</param>
        /// <returns>The initial parameter</returns>
        public static INodeParameter<string> SetAsEnumChoice(this INodeParameter<string> parameter, IEnum enumeration)
        {
            // The lambda captures the enumeration instance and reads Elements each time the
            // choices are requested.
            parameter.SetAsChoice(() => enumeration.Elements.ToArray());
            return parameter;
        }

        public static INodeParameter<T> SetLimit<T>(this INodeParameter<T> parameter, T minimumValue, T maximumValue)
        {
            var limit = Limit<T>.Range(minimumValue, maximumValue);
            parameter.Metadata.SetOptionalAttribute(limit);
            return parameter;
        }
    }
}
