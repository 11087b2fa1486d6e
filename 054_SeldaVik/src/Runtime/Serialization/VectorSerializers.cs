/*
 * Supplies string serializers for SharpDX vectors, rectangles and colors, writing their components
 * separated by ';' in the invariant culture. Reading is lenient: a component that fails to parse
 * becomes 0, and when too few components are given the missing ones reuse earlier parts through an
 * index taken modulo the part count. Color4 also accepts a single integer, which goes to the
 * Color4 integer constructor.
 */
using System.Globalization;
using SharpDX;
using System;

namespace SeldaVik.Runtime.Serialization
{
    public static class VectorSerializers
    {
        /// <summary>
        /// Any parse failure, including empty or null text, gives 0 instead of an exception, so
        /// both '' and 'abc' read as 0f.
        /// </summary>
        private static float ParseInvariant(string f) {
            try {
                return float.Parse(f, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch {
                return 0f;
            }
        }

        private static string ToInvariant(float f)
        {
            return f.ToString(CultureInfo.InvariantCulture);
        }

        public static StringSerializer<Vector2> Vector2ToString()
        {
            Func<string, Vector2> deserializer = 
                s =>
                    {
                        var parts = s.Split(";".ToCharArray());
                        // Taking the index modulo the part count repeats the available parts: '3'
                        // gives (3, 3), and parts beyond the second are ignored.
                        return new Vector2(ParseInvariant(parts[0]), ParseInvariant(parts[1 % parts.Length]));
                    };
            return new StringSerializer<Vector2>(v=>ToInvariant(v.X)+";"+ToInvariant(v.Y),deserializer);
        }

        public static StringSerializer<Vector3> Vector3ToString()
        {
            Func<string, Vector3> deserializer =
                s =>
                {
                    var parts = s.Split(";".ToCharArray());
                    // For example, '1;2' gives (1, 2, 1), because index 2 mod 2 is 0.
                    return new Vector3(ParseInvariant(parts[0]), ParseInvariant(parts[1 % parts.Length]), ParseInvariant(parts[2 % parts.Length]));
                };
            return new StringSerializer<Vector3>(v => ToInvariant(v.X) + ";" + ToInvariant(v.Y) + ";" + ToInvariant(v.Z), deserializer);
        }

        public static StringSerializer<Vector4> Vector4ToString()
        {
            Func<string, Vector4> deserializer =
                s =>
                {
                    var parts = s.Split(";".ToCharArray());
                    // With one part all four components take its value, and '1;2;3' gives W = 1.
                    return new Vector4(ParseInvariant(parts[0]), ParseInvariant(parts[1 % parts.Length]), ParseInvariant(parts[2 % parts.Length]), ParseInvariant(parts[3 % parts.Length]));
                };
            return new StringSerializer<Vector4>(v => ToInvariant(v.X) + ";" + ToInvariant(v.Y) + ";" + ToInvariant(v.Z) + ";" + ToInvariant(v.W), deserializer);
        }

        public static StringSerializer<RectangleF> RectangleFToString()
        {
            Func<string, RectangleF> deserializer =
                s =>
                {
                    var parts = s.Split(";".ToCharArray());
                    // Components are read as X, Y, Width and Height, in the order the serializer
                    // below writes them.
                    return new RectangleF(ParseInvariant(parts[0]), ParseInvariant(parts[1 % parts.Length]), ParseInvariant(parts[2 % parts.Length]),
                        ParseInvariant(parts[3 % parts.Length]));
                };
            return  new StringSerializer<RectangleF>(v => ToInvariant(v.X) + ";" + ToInvariant(v.Y) + ";"
                                                                          + ToInvariant(v.Width) + ";" + ToInvariant(v.Height), deserializer);
        }

        public static StringSerializer<Color4> Color4ToString()
        {
            Func<string, Color4> deserializer =
                value =>
                    {
                        int intColor;
                        // The integer check runs first, so a single whole number such as '255'
                        // becomes a packed color, never four equal components. Text containing ';'
                        // fails TryParse and takes the component path.
                        if (int.TryParse(value, out intColor))
                        {
                            return new Color4(intColor);
                        }
                        var parts = value.Split(";".ToCharArray());
                        return new Color4(ParseInvariant(parts[0]), ParseInvariant(parts[1 % parts.Length]),
                            ParseInvariant(parts[2 % parts.Length]), ParseInvariant(parts[3 % parts.Length]));
                    };
            // Always writes four ';'-separated components, so a round trip goes through the
            // component path, never the packed-integer one.
            return new StringSerializer<Color4>(v => ToInvariant(v.Red) + ";" + ToInvariant(v.Green) + ";" + ToInvariant(v.Blue)
                                                                          + ";" + ToInvariant(v.Alpha), deserializer);
        }
    }
}
