/*
 * Stores one animation keyframe as a time and a Vector3 payload, with the constructor used
 * deciding the key type: scalar keys fill only X, positions fill X and Y, and colors fill all
 * three components.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace IndieEngine.Components.UI
{
    /// <summary>
    /// one bit of data necessary to describe an animation at a specific point in time
    /// </summary>
    public struct UIKey
    {
        public enum KeyType
        {
            Position,
            Color,
            Scale,
            Alpha,
            /// <summary>
            /// Not a real key type; as the last member its value, 4, equals the number of key types
            /// above it.
            /// </summary>
            NumKeyTypes
        };

        public Vector3 data;
        public float time;
        public KeyType type;

        public UIKey(float time, float value, KeyType keyType)
        {
            // Only Scale and Alpha keys may carry a single float, so a color or position key
            // cannot be built through this overload.
            Trace.Assert(keyType == KeyType.Scale || keyType == KeyType.Alpha);
            this.time = time;
            data = new Vector3(value, 0, 0);
            type = keyType;
        }

        public UIKey(float time, Vector2 position)
        {
            this.time = time;
            data = new Vector3(position.X, position.Y, 0);
            type = KeyType.Position;
        }

        public UIKey(float time, Vector3 color)
        {
            this.time = time;
            data = color;
            type = KeyType.Color;
        }
    }
}
