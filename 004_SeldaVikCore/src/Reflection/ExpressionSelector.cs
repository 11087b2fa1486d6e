/*
 * Reflection helpers in three groups. ExpressionSelector reads a lambda's body to pull out the
 * field, property or method it names. PropertyBuilderExtensionMethods turns those members into
 * getter and setter delegates bound to one instance and wires a getter to a setter.
 * ReflectionExtensionMethods answers type questions, builds Func delegate types from signatures
 * and scans assemblies. A typical path is SelectProperty, then BuildGetter or BuildSetter, then
 * Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SeldaVik.Core.Reflection
{
    public static class ExpressionSelector
    {
        public static MemberInfo SelectMember<TMember>(Expression<Func<TMember>> memberSelector)
        {
            if (memberSelector == null) throw new ArgumentNullException("fieldSelector");

            // Only the top node of the body is checked: for () => a.B.C the member is C. With
            // TMember set to object, the compiler wraps an int member in a Convert node, so the
            // body is no longer a MemberExpression and this throws.
            var memberExpression = memberSelector.Body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentException("The expression's body must be a MemberExpression.", "fieldSelector");

            if (memberExpression.Member is FieldInfo || memberExpression.Member is PropertyInfo)
                return memberExpression.Member;
            else
                throw new ArgumentException("The expression's body must identify a property or a field.", "fieldSelector");
        }

        public static FieldInfo SelectField<TField>(Expression<Func<TField>> fieldSelector)
        {
            if (fieldSelector == null) throw new ArgumentNullException("fieldSelector");

            var memberExpression = fieldSelector.Body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentException("The expression's body must be a MemberExpression.", "fieldSelector");

            // The as-cast separates the two member kinds: () => list.Count names a property and is
            // rejected here, while () => this.count passes.
            var fieldInfo = memberExpression.Member as FieldInfo;
            if (fieldInfo == null)
                throw new ArgumentException("The expression's body must identify a field, not a property or other member.", "fieldSelector");

            return fieldInfo;
        }

        public static PropertyInfo SelectProperty<TProperty>(Expression<Func<TProperty>> propertySelector)
        {
            if (propertySelector == null) throw new ArgumentNullException("propertySelector");

            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression == null)
                throw new ArgumentException("The expression's body must be a MemberExpression.", "propertySelector");

            // Mirror of SelectField: () => this.count fails here, while () => list.Count returns
            // the PropertyInfo for Count.
            var propertyInfo = memberExpression.Member as PropertyInfo;
            if (propertyInfo == null)
                throw new ArgumentException("The expression's body must identify a property, not a field or other member.", "propertySelector");

            return propertyInfo;
        }

        /// <summary>
        /// sample usage: MethodInfo targetMethodInfo = SelectMethod(() => SomeMethod());
        /// </summary>
        public static MethodInfo SelectMethod(Expression<Action> methodSelector)
        {
            if (methodSelector == null)
            {
                throw new ArgumentNullException("methodSelector");
            }

            // Only the outermost call is returned, so for () => A(B()) the result is A. The lambda
            // is never compiled or run, so argument expressions are not evaluated.
            var methodCallExpresion = methodSelector.Body as MethodCallExpression;
            if (methodCallExpresion == null)
            {
                throw new ArgumentException("The expression's body must be a MethodCallExpression.", "methodSelector");
            }

            return methodCallExpresion.Method;
        }
    }

    /// <summary>
    /// Turns reflected members into strongly typed delegates bound to one object, so later reads
    /// and writes are plain delegate calls.
    /// </summary>
    public static class PropertyBuilderExtensionMethods
    {
        public static Func<T> BuildGetter<T>(this PropertyInfo propertyInfo, object instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            // GetGetMethod() with no argument returns only a public getter, so a property whose
            // getter is private counts as having none. CreateDelegate throws if T does not fit the
            // property type.
            if (propertyInfo.GetGetMethod() == null) throw new ArgumentException("Property has no getter", "propertyInfo");

            return (Func<T>)Delegate.CreateDelegate(typeof(Func<T>), instance, propertyInfo.GetGetMethod());
        }

        public static Action<T> BuildSetter<T>(this PropertyInfo propertyInfo, object instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            // The same rule applies to the setter: a property declared with a private set is
            // refused here.
            if (propertyInfo.GetSetMethod() == null) throw new ArgumentException("Property has no setter", "propertyInfo");

            return (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), instance, propertyInfo.GetSetMethod());
        }

        public static Action Connect<T>(object source, PropertyInfo getter, object dest, PropertyInfo setter)
        {
            // Both delegates are built once, here. The returned action reads the source and writes
            // the destination on every call: with source.X at 5, invoking it copies 5 into dest.Y.
            var getFunc = getter.BuildGetter<T>(source);
            var setAction = setter.BuildSetter<T>(dest);

            return () => setAction(getFunc());
        }

        public static Action Connect<TSource, TDest>(object source, PropertyInfo getter, object dest, PropertyInfo setter, Func<TSource, TDest> converter)
        {
            // The converter sits between the read and the write, so the two types may differ, e.g.
            // an int getter feeding a string setter through i => i.ToString().
            var getFunc = getter.BuildGetter<TSource>(source);
            var setAction = setter.BuildSetter<TDest>(dest);

            return () => setAction(converter(getFunc()));
        }

        public static Func<T> BuildGetter<T>(this FieldInfo fieldInfo, object instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");

            // The instance becomes a constant in the tree, so the compiled getter is tied to that
            // object; each call to this method compiles a new lambda.
            var instanceExpression = Expression.Constant(instance);
            var fieldAccessExpression = Expression.Field(instanceExpression, fieldInfo);
            var lambdaExpression = Expression.Lambda<Func<T>>(fieldAccessExpression);
            var getter = lambdaExpression.Compile();

            return getter;
        }

        public static Action<T> BuildSetter<T>(this FieldInfo fieldInfo, object instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");

            var instanceExpression = Expression.Constant(instance);
            // The lambda takes the new value as its only parameter and assigns it to the field of
            // the captured instance; Expression.Assign makes the tree a write instead of a read.
            var newValueParameter = Expression.Parameter(typeof(T));
            var fieldAccessExpression = Expression.Field(instanceExpression, fieldInfo);
            var assignExpression = Expression.Assign(fieldAccessExpression, newValueParameter);
            var lambdaExpression = Expression.Lambda<Action<T>>(assignExpression, newValueParameter);
            var setter = lambdaExpression.Compile();

            return setter;
        }

        /// <summary>
        /// Builds (object)(TDest)(TSource)o for types known only at run time: sourceType int with
        /// destinationType long turns a boxed 5 into a boxed 5L. The first cast is an unbox, so the
        /// input must be exactly the source type, and a boxed short passed as int throws
        /// InvalidCastException.
        /// </summary>
        public static Func<object, object> CreateUntypedConverter(this Type sourceType, Type destinationType)
        {
            var input = Expression.Parameter(typeof(object)); // object: o

            // If no conversion exists between the two types, Expression.Convert throws
            // InvalidOperationException while the converter is being built, not when it runs.
            var convert = Expression.Convert(  // TDest: (TDest)
                Expression.Convert( // TSource: ((TSource)
                    input, // o
                    sourceType), // )
                destinationType); // )

            var inputToOutput = Expression.Convert(convert, typeof(object)); // object: (object)((TDest)((TSource)o))

            var lambdaExpression = Expression.Lambda<Func<object, object>>(inputToOutput, input);

            var compiledLambda = lambdaExpression.Compile();

            return compiledLambda;
        }
    }

    /// <summary>
    /// Small Type and MemberInfo queries plus delegate-type and assembly-scan helpers; several
    /// members just return the matching Type property under another name.
    /// </summary>
    public static class ReflectionExtensionMethods
    {
        public static TInstance ActivateInstance<TInstance>(this Type type, params object[] arguments)
        {
            // Activator picks the constructor matching the argument values; the cast throws
            // InvalidCastException if the created object is not a TInstance.
            return (TInstance)Activator.CreateInstance(type, arguments);
        }

        public static TAttribute GetAttributeOrDefault<TAttribute>(this Type type, TAttribute defaultAttribute) where TAttribute : Attribute
        {
            // A null result means the type has no such attribute, and then the caller's
            // defaultAttribute is returned; GetCustomAttribute throws AmbiguousMatchException when
            // more than one matches.
            TAttribute atttributeOrNull = type.GetTypeInfo().GetCustomAttribute<TAttribute>();
            return atttributeOrNull != null ? atttributeOrNull : defaultAttribute;
        }

        public static bool HasAttribute<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return type.GetCustomAttribute<TAttribute>() != null;
        }

        public static Type PropertyOrFieldType(this Type type, string propertyOrFieldName, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
        {
            // Fields are tried before properties, and the default flags see only public instance
            // members; a name matching neither throws ArgumentException.
            FieldInfo fieldInfo = type.GetField(propertyOrFieldName, bindingFlags);
            if (fieldInfo != null)
            {
                return fieldInfo.FieldType;
            }

            PropertyInfo propertyInfo = type.GetProperty(propertyOrFieldName, bindingFlags);
            if (propertyInfo != null)
            {
                return propertyInfo.PropertyType;
            }

            throw new ArgumentException("memberInfo", "muse be a field or a property");
        }

        public static bool IsProperty(this MemberInfo memberInfo)
        {
            return memberInfo is PropertyInfo;
        }

        public static PropertyInfo[] GetPublicInstanceProperties(this Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }

        public static PropertyInfo[] GetPublicInstancePropertiesWithGetter(this Type type)
        {
            // Both filters count only public accessors: a property with private set is listed by
            // the getter variant and left out of the setter variant.
            return type.GetPublicInstanceProperties().Where(pi => pi.GetGetMethod() != null).ToArray();
        }

        public static PropertyInfo[] GetPublicInstancePropertiesWithSetter(this Type type)
        {
            return type.GetPublicInstanceProperties().Where(pi => pi.GetSetMethod() != null).ToArray();
        }

        public static bool IsField(this MemberInfo memberInfo)
        {
            return memberInfo is FieldInfo;
        }

        /// <summary>
        /// Compares generic definitions only, ignoring type arguments, so List&lt;int&gt; against
        /// List&lt;&gt; gives true. A closed genericContainerType such as List&lt;int&gt; is not a
        /// definition, so the result is false.
        /// </summary>
        public static bool IsElementContainer(this Type type, Type genericContainerType)
        {
            if (type.IsGenericType && genericContainerType.IsGenericTypeDefinition)
            {
                if (type.GetGenericTypeDefinition() == genericContainerType)
                    return true;
            }

            return false;
        }

        public static bool IsElementContainer<T>(this Type type, Type genericContainerType)
        {
            return type.IsElementContainer(genericContainerType, typeof(T));
        }

        /// <summary>
        /// Here the type must equal the container closed over elementType: List&lt;int&gt; with
        /// List&lt;&gt; and int matches, but IList&lt;int&gt; does not. MakeGenericType throws when
        /// the definition's arity differs, e.g. Dictionary&lt;,&gt; with one element type.
        /// </summary>
        public static bool IsElementContainer(this Type type, Type genericContainerType, Type elementType)
        {
            if (type.IsGenericType && genericContainerType.IsGenericTypeDefinition)
            {
                var containerWithElementType = genericContainerType.MakeGenericType(elementType);
                if (type == containerWithElementType)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The result says whether a value of otherType can be stored in type, so
        /// typeof(object).IsCastable(typeof(string)) is true and the reverse is false.
        /// </summary>
        public static bool IsCastable(this Type type, Type otherType)
        {
            return type.IsAssignableFrom(otherType);
        }

        public static bool IsClassOrInterface(this Type type)
        {
            return type.IsClass || type.IsInterface;
        }

        public static bool IsConcreteClass(this Type type)
        {
            return type.IsClass && !type.IsAbstract;
        }

        public static bool IsClass_FixUWP(this Type type)
        {
            return type.IsClass;
        }

        public static bool IsValueType_FixUWP(this Type type)
        {
            return type.IsValueType;
        }

        public static bool IsAbstract_FixUWP(this Type type)
        {
            return type.IsAbstract;
        }

        public static bool IsByValueType(this Type type)
        {
            return type.IsValueType;
        }

        public static bool IsEnumeration(this Type type)
        {
            return type.IsEnum;
        }

        public static bool IsGenericType_FixUWP(this Type type)
        {
            return type.IsGenericType;
        }

        public static bool IsGenericTypeDefinition_FixUWP(this Type type)
        {
            return type.IsGenericTypeDefinition;
        }

        public static Type[] GetGenericArguments_FixUWP(this Type type)
        {
            return type.GetGenericArguments();
        }

        /// <summary>
        /// Uses the same field-then-property order as the name-based overload; any other member
        /// kind, such as a method, throws ArgumentException.
        /// </summary>
        public static Type PropertyOrFieldType(this MemberInfo memberInfo)
        {
            if (memberInfo.IsField())
            {
                var fi = (FieldInfo)memberInfo;
                return fi.FieldType;
            }
            if (memberInfo.IsProperty())
            {
                var pi = (PropertyInfo)memberInfo;
                return pi.PropertyType;
            }

            throw new ArgumentException("memberInfo", "muse be a field or a property");
        }

        public static Type GetFuncDelegateType(this MethodInfo methodInfo)
        {
            // Parameter types come first and the return type last, so int F(string, bool) yields
            // Func<string, bool, int>. A void return fails, because System.Void cannot be a type
            // argument to MakeGenericType.
            return GetFuncDelegateType(methodInfo.ReturnType, methodInfo.GetParameters().Select(p => p.ParameterType).ToArray());
        }

        public static bool HasParameterlessConstructor(this Type type)
        {
            // GetConstructors() lists only public instance constructors, so a private
            // parameterless constructor does not count.
            return type.GetConstructors().Where(ci => ci.GetParameters().Length == 0).FirstOrDefault() != null;
        }

        public static Type GetFuncDelegateType(Type returnType, params Type[] parameters)
        {
            // genericTypes holds parameters.Length + 1 entries, matching the arity of the Func
            // chosen below: two parameters give three entries for Func<,,>.
            var genericTypes = parameters.Concat(new[] { returnType }).ToArray();

            if (parameters.Length == 0)
            {
                return typeof(Func<>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 1)
            {
                return typeof(Func<,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 2)
            {
                return typeof(Func<,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 3)
            {
                return typeof(Func<,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 4)
            {
                return typeof(Func<,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 5)
            {
                return typeof(Func<,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 6)
            {
                return typeof(Func<,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 7)
            {
                return typeof(Func<,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 8)
            {
                return typeof(Func<,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 9)
            {
                return typeof(Func<,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 10)
            {
                return typeof(Func<,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 11)
            {
                return typeof(Func<,,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 12)
            {
                return typeof(Func<,,,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 13)
            {
                return typeof(Func<,,,,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 14)
            {
                return typeof(Func<,,,,,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 15)
            {
                return typeof(Func<,,,,,,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            if (parameters.Length == 16)
            {
                return typeof(Func<,,,,,,,,,,,,,,,,>).MakeGenericType(genericTypes);
            }

            // Func tops out at sixteen inputs, so seventeen or more parameters end here.
            throw new InvalidOperationException("Too many input parameters");
        }

        public static void SearchAssemblyTypes(this IEnumerable<Assembly> assemblies, Predicate<Type> typePredicate, Action<Type> typeFoundAction)
        {
            // Assemblies are visited in sequence order, and the predicate sees every exported type
            // of each.
            foreach (Assembly assembly in assemblies)
            {
                assembly.SearchAssemblyTypes(typePredicate, typeFoundAction);
            }
        }

        public static void SearchAssemblyTypes(this Assembly assembly, Predicate<Type> typePredicate, Action<Type> typeFoundAction)
        {
            // GetExportedTypes returns only types visible outside the assembly, so internal types
            // never reach the predicate; typeFoundAction runs immediately for each match.
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (typePredicate(type))
                {
                    typeFoundAction(type);
                }
            }
        }
    }
}
