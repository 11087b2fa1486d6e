/*
 * Converts node parameter values to and from strings. NativeSerializers builds serializer pairs
 * for built-in types, and StringParameterConverter fills a dictionary in its constructor with one
 * serializer per supported type, including the SharpDX vector and color serializers. Serialize and
 * Deserialize look up that dictionary by type and have separate paths for enumerations, for
 * spreads, and for arrays that have no entry of their own. GetSerializer and GetDeserializer
 * instead return closures bound to one parameter. StringSerializer holds the two delegates and
 * offers them both as typed functions and as object-based calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SharpDX;
using Color = SharpDX.Color;

namespace SeldaVik.Runtime.Serialization
{
    public static class NativeSerializers
    {
        public static StringSerializer<string> StringToString()
        {
            return new StringSerializer<string>(s => s, s => s);
        }

        public static StringSerializer<byte> ByteToString()
        {
            return new StringSerializer<byte>(b => b.ToString(), s => byte.Parse(s));
        }
        public static StringSerializer<short> ShortToString()
        {
            return new StringSerializer<short>(i => i.ToString(), s => short.Parse(s));
        }

        public static StringSerializer<int> IntToString()
        {
            // byte, short and int parse with the current culture and throw FormatException on
            // empty or non-numeric text and OverflowException outside their range.
            return new StringSerializer<int>(i => i.ToString(), s => int.Parse(s));
        }

        public static StringSerializer<float> FloatToString()
        {
            // The invariant culture keeps the decimal point as '.', so 1.5f is written as '1.5'
            // and read back the same under any machine locale.
            return new StringSerializer<float>(f => f.ToString(CultureInfo.InvariantCulture), s => float.Parse(s, CultureInfo.InvariantCulture));
        }

        public static StringSerializer<double> DoubleToString()
        {
            return new StringSerializer<double>(f => f.ToString(CultureInfo.InvariantCulture), s => double.Parse(s, CultureInfo.InvariantCulture));
        }

        public static StringSerializer<bool> BoolToString()
        {
            // Writes '1' or '0'. Reading accepts any integer, so '2' gives true, '0' or '-1' gives
            // false, and 'true' throws FormatException.
            return new StringSerializer<bool>(b => b ? "1" : "0",
                s =>
                {
                    int result = int.Parse(s);
                    return result > 0;
                });
        }

        public static StringSerializer<Guid> GuidToString()
        {
            return new StringSerializer<Guid>(s => s.ToString(), s => new Guid(s));
        }

        public static StringSerializer<float[]> FloatArrayToString()
        {
            var floatSerializer = FloatToString();
            // Elements are joined with ';', so {1, 2.5} becomes '1;2.5'. Reading splits on ';' and
            // parses each part with the invariant float parser.
            return new StringSerializer<float[]>(fa =>
                {
                    if (fa != null)
                    {
                        return string.Join(";", fa.Select(fi => floatSerializer.SerializeFunction(fi)).ToArray());
                    }
                    return "";
                },
                s => s.Split(';').Select(si => floatSerializer.DeserializeFunction(si)).ToArray());
        }

        public static StringSerializer<double[]> DoubleArrayToString()
        {
            var floatSerializer = DoubleToString();
            // Uses the same format as the float array, with the invariant double serializer for
            // each element.
            return new StringSerializer<double[]>(fa =>
                {
                    if (fa != null)
                    {
                        return string.Join(";", fa.Select(fi => floatSerializer.SerializeFunction(fi)).ToArray());
                    }
                    return "";
                },
                s => s.Split(';').Select(si => floatSerializer.DeserializeFunction(si)).ToArray());
        }
    }

    public class StringParameterConverter
    {
        /// <summary>
        /// Keyed by exact Type. Because float[] and double[] have their own entries, they skip the
        /// single-element array path in Serialize and Deserialize.
        /// </summary>
        private Dictionary<Type, IUntypeSerializer> serializers = new Dictionary<Type, IUntypeSerializer>();

        public StringParameterConverter()
        {
            // Dictionary.Add throws on a duplicate key, so each type can be registered only once
            // here.
            serializers.Add(typeof(int), NativeSerializers.IntToString());
            serializers.Add(typeof(float), NativeSerializers.FloatToString());
            serializers.Add(typeof(double), NativeSerializers.DoubleToString());
            serializers.Add(typeof(byte), NativeSerializers.ByteToString());
            serializers.Add(typeof(string), NativeSerializers.StringToString());
            serializers.Add(typeof(short), NativeSerializers.ShortToString());
            serializers.Add(typeof(bool), NativeSerializers.BoolToString());
            serializers.Add(typeof(Guid), NativeSerializers.GuidToString());
            serializers.Add(typeof(Vector2), VectorSerializers.Vector2ToString());
            serializers.Add(typeof(Vector3), VectorSerializers.Vector3ToString());
            serializers.Add(typeof(Vector4), VectorSerializers.Vector4ToString());
            serializers.Add(typeof(Color4), VectorSerializers.Color4ToString());
            serializers.Add(typeof(RectangleF), VectorSerializers.RectangleFToString());

            serializers.Add(typeof(float[]), NativeSerializers.FloatArrayToString());
            serializers.Add(typeof(double[]), NativeSerializers.DoubleArrayToString());

        }

        /// <summary>
        /// Arrays and Spread&lt;T&gt; are judged by their element type, recursively, so int[] and
        /// Spread&lt;int&gt; pass because int does. Types for which IsEnumeration holds pass
        /// without a dictionary entry.
        /// </summary>
        public bool CanSerialize(Type type)
        {
            if (type.IsArray)
            {
                return CanSerialize(type.GetElementType());
            }
            else if (type.IsGenericType && typeof(Spread<>) == type.
                GetGenericTypeDefinition())
            {
                return CanSerialize(type.GetGenericArguments()[0]);
            }
            else
            {
                return serializers.ContainsKey(type) || type.IsEnumeration();
            }
        }

        /// <summary>
        /// Spreads, and arrays without a registered serializer, save only their first element. An empty one leaves Current undefined.
        /// </summary>
        public string Serialize(object obj)
        {
            // obj must not be null. A type that matches none of the branches and is not in the
            // dictionary throws KeyNotFoundException at the final lookup.
            Type type = obj.GetType();
            if (type.IsGenericType && typeof(Spread<>) == type.
                GetGenericTypeDefinition())
            {
                var enumerator = ((System.Collections.IEnumerable)obj).
                    GetEnumerator();
                enumerator.MoveNext();
                return
                    Serialize(enumerator.Current);
            }
            else if (type.IsArray && !serializers.ContainsKey(type))
            {
                var enumerator = ((System.Collections.IEnumerable)obj).
                    GetEnumerator();
                enumerator.MoveNext();
                return Serialize(enumerator.Current);
            }
            else if (type.IsEnumeration())
            {
                // Enumerations are written through ToString, and Deserialize reads them back with
                // Enum.Parse.
                return obj.ToString();
            }
            else
                return serializers[obj.GetType()].Serialize(obj);

        }

        /// <summary>
        /// Reached only through reflection from Deserialize, which finds it by this exact name as a
        /// private static method. Renaming it or changing its access breaks that lookup.
        /// </summary>
        private static Spread<T> createScalar<T>(object item)
        {
            Spread<T> spread = new Spread<T>();
            spread.SetScalar((T)item);
            return spread;
        }

        public object Deserialize(Type type, string data)
        {
            if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
            {
                Type elementType = type.GetGenericArguments()[0];
                // The element type is known only at run time, so createScalar is closed over it by
                // reflection. For example, Spread<float> with the data '2.5' deserializes 2.5f and
                // wraps it with SetScalar.
                var method = GetType().GetMethod("createScalar",
                       BindingFlags.Static | BindingFlags.NonPublic).
                    MakeGenericMethod(new Type[] { elementType });
                var subItem = this.Deserialize(elementType, data);
                return method.Invoke(null, new object[] { subItem });
            }
            else if (type.IsArray && !serializers.ContainsKey(type))
            {
                Type elementType = type.GetElementType();
                // Arrays without a registered serializer always come back with length 1, holding
                // the single element that Serialize wrote.
                Array array = Array.CreateInstance(elementType, 1);
                array.SetValue(this.Deserialize(elementType, data), 0);
                return array;
            }
            else if (type.IsEnumeration())
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
                // is not defined.
                return Enum.Parse(type, data);
            }
            else
                return serializers[type].DeSerialize(data);
        }

        /// <summary>
        /// Unlike Serialize, the lookup happens once, when the closure is made, so an unsupported T
        /// throws KeyNotFoundException here. p.Value is read each time the closure runs. There is
        /// no array or spread path here, so only exact registered types work.
        /// </summary>
        public Func<string> GetSerializer<T>(INodeParameter<T> p)
        {
            if (typeof(T).IsEnumeration())
            {
                return () => p.Value.ToString();
            }
            else
            {
                StringSerializer<T> serializer
                    = (StringSerializer<T>)serializers[typeof(T)];
                return () => serializer.SerializeFunction(p.Value);
            }

        }

        public Action<string> GetDeserializer<T>(INodeParameter<T> p)
        {
            if (typeof(T).IsEnumeration())
            {
                return s => p.Value = (T)Enum.Parse(typeof(T), s);
            }
            else
            {
                StringSerializer<T> serializer
                    = (StringSerializer<T>)serializers[typeof(T)];
                return s => p.Value = serializer.DeserializeFunction(s);
            }
        }
    }

    /// <summary>
    /// Serialize casts the object to TType, so a value of another type throws InvalidCastException.
    /// DeSerialize returns the typed result as an object.
    /// </summary>
    public class StringSerializer<TType> : IUntypeSerializer
    {
        private readonly Func<TType, string> serializeFunc;
        private readonly Func<string, TType> deserializeFunc;

        public Type SerializeType => typeof(TType);

        public StringSerializer(Func<TType, string> serializeFunc, Func<string, TType> deserializeFunc)
        {
            if (serializeFunc == null)
            {
                throw new ArgumentNullException(nameof(serializeFunc));
            }

            if (deserializeFunc == null)
            {
                throw new ArgumentNullException(nameof(deserializeFunc));
            }

            this.serializeFunc = serializeFunc;
            this.deserializeFunc = deserializeFunc;
        }

        public string Serialize(object source)
        {
            return serializeFunc((TType)source);
        }

        public object
            DeSerialize(string data)
        {
            return deserializeFunc(data);
        }

        public Func<TType, string> SerializeFunction
        {
            get { return serializeFunc; }
        }

        public Func<string, TType> DeserializeFunction
        {
            get { return deserializeFunc; }
        }
    }
}
