/*
 * Extension methods for XNA and base library types: vector conversion, normalization and component
 * setters, random vectors, StringBuilder helpers, colour alpha, and reading or writing a Vector3
 * as XML attributes. The vector methods take structs by value and return the changed copy, so
 * callers must use the return value.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IndieEngine
{
    public static class Extensions
    {
        /// <summary>
        /// Rotates a quarter turn: (1, 0) becomes (0, 1).
        /// </summary>
        public static Vector2 perpendicular(this Vector2 vector2)
        {
            return new Vector2(-vector2.Y, vector2.X);
        }

        public static Vector2 normalizedCopy(this Vector2 vector2)
        {
            Vector2 normalizedVector = vector2;
            normalizedVector.Normalize();
            return normalizedVector;
        }

        /// <summary>
        /// Returns zero for a zero vector instead of normalizing it, which would divide by a zero
        /// length.
        /// </summary>
        public static Vector2 normalizedSafeCopy(this Vector2 vector2)
        {
            if (vector2 == Vector2.Zero)
            {
                return Vector2.Zero;
            }

            Vector2 normalizedVector = vector2;
            normalizedVector.Normalize();
            return normalizedVector;
        }

        public static Vector3 NormalizedSafeCopy(this Vector3 vector3)
        {
            if (vector3 == Vector3.Zero)
            {
                return Vector3.Zero;
            }

            Vector3 normalizedVector = vector3;
            normalizedVector.Normalize();
            return normalizedVector;
        }

        public static Vector2 SetX(this Vector2 vector2, float X)
        {
            vector2.X = X;
            return vector2;
        }

        public static Vector2 SetY(this Vector2 vector2, float Y)
        {
            vector2.Y = Y;
            return vector2;
        }

        public static Vector3 SetY(this Vector3 vector3, float Y)
        {
            vector3.Y = Y;
            return vector3;
        }

        public static Vector3 SetZ(this Vector3 vector3, float Z)
        {
            vector3.Z = Z;
            return vector3;
        }

        public static Vector3 SetX(this Vector3 vector3, float X)
        {
            vector3.X = X;
            return vector3;
        }

        /// <summary>
        /// Index 0 sets X, 1 sets Y, and any other value, negatives included, sets Z.
        /// </summary>
        public static Vector3 SetByIndex(this Vector3 vector3, float value, int index)
        {
            Vector3 result = vector3;
            if (index == 0)
            {
                result.X = value;
            }
            else if (index == 1)
            {
                result.Y = value;
            }
            else
            {
                result.Z = value;
            }

            return result;
        }

        /// <summary>
        /// Each component lies in [-0.5, 0.5) and comes from CommonTools.Random. An all-zero draw
        /// is replaced by (0.5, 0.5), so the result can always be normalized or used as a
        /// direction.
        /// </summary>
        public static Vector2 randomHalfVector2(this Random random)
        {
            Vector2 result = new Vector2(
                (float)CommonTools.Random.NextDouble() - 0.5f, 
                (float)CommonTools.Random.NextDouble() - 0.5f);

            if (result == Vector2.Zero)
            {
                result = new Vector2(0.5f, 0.5f);
            }
            return result;
        }

        public static Vector3 randomHalfVector3(this Random random)
        {
            Vector3 result = new Vector3((float)CommonTools.Random.NextDouble() - 0.5f, (float)CommonTools.Random.NextDouble() - 0.5f, (float)CommonTools.Random.NextDouble() - 0.5f);
            if (result == Vector3.Zero)
            {
                result = new Vector3(0.5f, 0.5f, 0.5f);
            }

            return result;
        }

        /// <summary>
        /// Components lie in [0, 1); the all-zero case is replaced as in randomHalfVector2.
        /// </summary>
        public static Vector2 randomVector2(this Random random)
        {
            Vector2 result = new Vector2((float)CommonTools.Random.NextDouble(), (float)CommonTools.Random.NextDouble());
            if (result == Vector2.Zero)
            {
                result = new Vector2(0.5f, 0.5f);
            }

            return result;
        }

        public static Vector3 randomVector3(this Random random)
        {
            Vector3 result = new Vector3((float)CommonTools.Random.NextDouble(), (float)CommonTools.Random.NextDouble(), (float)CommonTools.Random.NextDouble());
            if (result == Vector3.Zero)
            {
                result = new Vector3(0.5f, 0.5f, 0.5f);
            }

            return result;
        }

        public static float randomFloat(this Random random)
        {
            return (float)CommonTools.Random.NextDouble();
        }

        public static float randomHalfFloat(this Random random)
        {
            return (float)CommonTools.Random.NextDouble() - 0.5f;
        }

        public static Vector3 toVector3(this Vector2 vector2)
        {
            return new Vector3(vector2.X, vector2.Y, 0);
        }

        /// <summary>
        /// Places the 2D vector on the XZ plane: its X stays X, its Y becomes Z, and the given y is
        /// the height.
        /// </summary>
        public static Vector3 ToVector3Y(this Vector2 vector, float y)
        {
            return new Vector3(vector.X, y, vector.Y);
        }

        public static Vector3 toVector3(this Vector2 vector2, float z)
        {
            return new Vector3(vector2.X, vector2.Y, z);
        }

        public static Vector2 toVector2(this Vector3 vector3)
        {
            return new Vector2(vector3.X, vector3.Y);
        }

        /// <summary>
        /// W is 0, so a matrix transform treats the result as a direction and ignores translation.
        /// </summary>
        public static Vector4 toVector4(this Vector3 vector)
        {
            return new Vector4(vector.X, vector.Y, vector.Z, 0);
        }

        public static Vector2 floor(this Vector2 vector)
        {
            return new Vector2((float)Math.Floor(vector.X), (float)Math.Floor(vector.Y));
        }

        /// <summary>
        /// A zero vector becomes the unit X direction, so later normalizing or angle code gets a
        /// real direction.
        /// </summary>
        public static Vector2 ensureNotZero(this Vector2 vector)
        {
            if (vector != Vector2.Zero)
            {
                return vector;
            }

            return new Vector2(1, 0);
        }

        /// <summary>
        /// This is the length in the XY plane only; Z is ignored.
        /// </summary>
        public static float Length2D(this Vector3 vector3)
        {
            return toVector2(vector3).Length();
        }

        public static int IntX(this Vector2 vector2)
        {
            return (int)vector2.X;
        }

        public static int IntY(this Vector2 vector2)
        {
            return (int)vector2.Y;
        }

        public static int IntX(this Vector3 vector3)
        {
            return (int)vector3.X;
        }

        public static int IntY(this Vector3 vector3)
        {
            return (int)vector3.Y;
        }

        public static int IntZ(this Vector3 vector3)
        {
            return (int)vector3.Z;
        }

        public static float squared(this float value)
        {
            return value * value;
        }

        public static void Clear(this StringBuilder stringBuilder)
        {
            stringBuilder.Remove(0, stringBuilder.Length);
        }

        /// <summary>
        /// Copies count characters starting at startIndex one at a time, with no intermediate
        /// string. For example, startIndex 2 and count 3 copy source[2] through source[4].
        /// </summary>
        public static StringBuilder Append(this StringBuilder stringBuilder, StringBuilder source, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                stringBuilder.Append(source[i]);
            }

            return stringBuilder;
        }

        public static float ElapsedSeconds(this GameTime gameTime)
        {
            return (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public static Color SetAlpha(this Color color, float alpha)
        {
            // Alpha in 0..1 is scaled to 0..255 and truncated, so 0.5 gives 127.
            return new Color(color.R, color.G, color.B, (byte)(alpha * 255));
        }

        public static Color SetAlpha(this Color color, byte alpha)
        {
            return new Color(color.R, color.G, color.B, alpha);
        }

        public static Vector2 Position(this MouseState mouseState)
        {
            return new Vector2(mouseState.X, mouseState.Y);
        }

        /// <summary>
        /// Compares character by character after invariant lower-casing. It returns false as soon
        /// as the lengths or a character differ.
        /// </summary>
        public static bool EqualsNoCase(this string str, string other)
        {
            if (str.Length != other.Length)
            {
                return false;
            }

            for (int i = 0; i < str.Length; i++)
            {
                if (char.ToLowerInvariant(str[i]) != char.ToLowerInvariant(other[i])) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Reuses the array when it already holds at least Count items; otherwise it allocates one
        /// of exactly Count. Slots past Count keep their earlier contents, so callers should read
        /// only list.Count items.
        /// </summary>
        public static T[] SafeCopyTo<T>(this System.Collections.Generic.List<T> list, ref T[] array)
        {
            if (array == null || array.Length < list.Count)
            {
                array = new T[list.Count];
            }

            list.CopyTo(array);
            return array;
        }

        public static void AddList<T>(this System.Collections.Generic.List<T> list, System.Collections.Generic.List<T> otherList)
        {
            for (int i = 0; i < otherList.Count; i++)
            {
                list.Add(otherList[i]);
            }
        }

        public static float TotalSecondsF(this TimeSpan timeSpan)
        {
            return (float)timeSpan.TotalSeconds;
        }

        /// <summary>
        /// Writes three attributes named by adding X, Y and Z to the base name. Invariant culture
        /// makes the decimal separator a dot whatever the system locale.
        /// </summary>
        public static void ToXML(this Vector3 vector, XElement element, string attributeBaseName)
        {
            element.SetAttributeValue(attributeBaseName + "X", vector.X.ToString(CultureInfo.InvariantCulture));
            element.SetAttributeValue(attributeBaseName + "Y", vector.Y.ToString(CultureInfo.InvariantCulture));
            element.SetAttributeValue(attributeBaseName + "Z", vector.Z.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Only the X attribute is tested. If it is missing, the input vector comes back unchanged,
        /// which lets it act as a default; if it is present, Y and Z must exist too. Because the
        /// vector is passed by value, the parsed result is only in the return value.
        /// </summary>
        public static Vector3 FromXML(this Vector3 vector, XElement element, string attributeBaseName)
        {
            if (element.Attribute(attributeBaseName + "X") != null)
            {
                vector.X = float.Parse(element.Attribute(attributeBaseName + "X").Value, CultureInfo.InvariantCulture);
                vector.Y = float.Parse(element.Attribute(attributeBaseName + "Y").Value, CultureInfo.InvariantCulture);
                vector.Z = float.Parse(element.Attribute(attributeBaseName + "Z").Value, CultureInfo.InvariantCulture);
            }

            return vector;
        }
    }
}
