/*
 * Static helpers shared across the engine: angle arithmetic in radians, HSV to RGB conversion,
 * number and time formatting, font-safe text and screen projection. blendToAngle relies on
 * normalizeAngle to put both angles in [0, 2π) before it picks the shorter arc. The single Random
 * instance here is also what the random vector extensions in Extensions draw from.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace IndieEngine
{
    public static class CommonTools
    {
        private static Random random = new Random();

        public const float PI = (float)Math.PI;
        public static Random Random
        {
            get { return random; }
        }

        /// <summary>
        /// The result lies in -π..π: acos of the normalized X gives 0..π, and the sign of Y picks
        /// the half-plane. For example (0, -1) gives -π/2; a zero vector stays zero and yields π/2.
        /// </summary>
        public static float angleFrom(Vector2 vector)
        {
            vector = vector.normalizedSafeCopy();
            return (vector.Y < 0 ? -1 : 1) * (float)Math.Acos(vector.X);
        }

        /// <summary>
        /// A raw gap above π is measured the other way round the circle: 0.1 and 6.0 differ by 5.9,
        /// giving 2π - 5.9 ≈ 0.38. The result stays in 0..π only for inputs within 2π of each
        /// other.
        /// </summary>
        public static float angleDistance(float alpha, float beta)
        {
            float distance = Math.Abs(alpha - beta);
            if (distance > PI)
            {
                distance = 2 * PI - distance;
            }

            return distance;
        }

        /// <summary>
        /// Properly normalizes an angle.
        /// </summary>
        public static void normalizeAngle(ref float angle)
        {
            // Shifts by at most one turn each way, so only inputs in [-2π, 4π) end in [0, 2π). The
            // second check still runs after the first, because a tiny negative angle plus 2π can
            // round to exactly 2π.
            if (angle < 0)
            {
                angle += 2 * PI;
            }

            if (angle >= 2 * PI)
            {
                angle -= 2 * PI;
            }
        }

        /// <summary>
        /// Blends from angle to another by specified distance.
        /// </summary>
        public static float blendToAngle(float from, float to, float distance)
        {
            normalizeAngle(ref from);
            normalizeAngle(ref to);

            // Steps a non-negative distance along the shorter arc without passing `to`, wrapping
            // across 0 when that arc does. Example: from 0.2, to 6.0, distance 0.5. The gap 5.8
            // exceeds π, so the angle moves down; 0.2 - 0.5 is negative, and Max(-0.3 + 2π ≈ 5.98,
            // 6.0) returns 6.0.
            if (from > to)
            {
                if (from - to < PI)
                {
                    return Math.Max(from - distance, to);
                }
                else
                {
                    if (from + distance >= 2 * PI)
                    {
                        return Math.Min(from + distance - 2 * PI, to);
                    }
                    else
                    {
                        return from + distance;
                    }
                }
            }
            else
            {
                if (to - from < PI)
                {
                    return Math.Min(from + distance, to);
                }
                else
                {
                   if (from - distance < 0)
                   {
                       return Math.Max(from - distance + 2 * PI, to);
                   }
                   else
                   {
                       return from - distance;
                   }
                }
            }
        }

        /// <summary>
        /// Hue is in degrees; saturation and value are in 0..1. RGB is returned as X, Y, Z. Hue 360
        /// wraps to 0, red. For example, hue 90 gives i = 1 and f = 0.5.
        /// </summary>
        public static Vector3 HSVtoRGB(float hue, float saturation, float value)
        {
            if (saturation == 0)
            {
                return new Vector3(value);
            }

            Vector3 ret = Vector3.Zero;

            hue = hue % 360 / 60;
            int i = (int)Math.Floor(hue);
            float f = hue - i;
            // p is the lowest channel, q falls from value toward p across the sector, and t rises
            // from p toward value. At hue 90 with saturation and value 1 this gives (0.5, 1, 0).
            float p = value * ( 1 - saturation );
            float q = value * ( 1 - saturation * f);
            float t = value * ( 1 - saturation * ( 1 - f ) );

            switch (i)
            {
                case 0:
                    ret.X = value;
                    ret.Y = t;
                    ret.Z = p;
                    break;
                case 1:
                    ret.X = q;
                    ret.Y = value;
                    ret.Z = p;
                    break;
                case 2:
                    ret.X = p;
                    ret.Y = value;
                    ret.Z = t;
                    break;
                case 3:
                    ret.X = p;
                    ret.Y = q;
                    ret.Z = value;
                    break;
                case 4:
                    ret.X = t;
                    ret.Y = p;
                    ret.Z = value;
                    break;
                default:
                    ret.X = value;
                    ret.Y = p;
                    ret.Z = q;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// For negative values, adds the divisor back. For example, -1 mod 5 gives -1 + 5 = 4, and
        /// -5 mod 5 gives 0.
        /// </summary>
        public static int positiveMod(int value, int divisor)
        {
            if (value < 0)
            {
                return (value % divisor + divisor) % divisor;
            }
            else
            {
                return value % divisor;
            }
        }

        public static double CurrentTimeMilliseconds()
        {
            // The origin of the timestamp is arbitrary, so only differences between two readings
            // are meaningful.
            return (System.Diagnostics.Stopwatch.GetTimestamp() / (double)System.Diagnostics.Stopwatch.Frequency) * 1000;
        }

        public static string makeStringSafe(string source, SpriteFont font)
        {
            // Replace swaps every occurrence at once and keeps the string's length, so the index
            // stays valid.
            for (int i = 0; i < source.Length; i++)
            {
                if (!font.Characters.Contains(source[i]))
                {
                    source = source.Replace(source[i], ' ');
                }
            }

            return source;
        }

        public static Vector2 projection2D(Vector3 position3D)
        {
            return GraphicsModule.Get.Graphics.GraphicsDevice.Viewport.Project(position3D, GraphicsModule.Get.ProjectionMatrix, GraphicsModule.Get.ViewMatrix, Matrix.Identity).toVector2();
        }

        /// <summary>
        /// Reads only the first run of digits and ignores signs: "ab12cd34" gives 12, "-7" gives 7,
        /// and a string with no digits gives 0.
        /// </summary>
        public static int ParseInt(string str)
        {
            bool numberFound = false;
            int result = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (char.IsDigit(str[i]))
                {
                    numberFound = true;
                    result *= 10;
                    result += str[i] - '0';
                }
                else
                {
                    if (numberFound)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public static void AddTimeToString(StringBuilder stringBuilder, float totalSeconds)
        {
            // The cast comes before the division, so 125.7 seconds gives "02:05". Minutes are not
            // wrapped into hours, so 6000 seconds gives "100:00".
            int minutes = (int)totalSeconds / 60;
            int seconds = (int)totalSeconds % 60;

            if (minutes < 10)
            {
                stringBuilder.Append("0");
            }
            stringBuilder.Append(minutes);
            stringBuilder.Append(":");
            if (seconds < 10)
            {
                stringBuilder.Append("0");
            }
            stringBuilder.Append(seconds);
        }

        public static Color UnpackColorValue(uint packedColor)
        {
            Color color = new Color();
            // For example 0x80FF0000 unpacks to R 0, G 0, B 255, A 128.
            color.R = (byte)(packedColor);
            color.G = (byte)(packedColor >> 8);
            color.B = (byte)(packedColor >> 16);
            color.A = (byte)(packedColor >> 24);
            return color;
        }

        public static Vector3 Lerp(Vector3 from, Vector3 to, float factor)
        {
            return new Vector3(MathHelper.Lerp(from.X, to.X, factor), MathHelper.Lerp(from.Y, to.Y, factor), MathHelper.Lerp(from.Z, to.Z, factor));
        }
    }
}
