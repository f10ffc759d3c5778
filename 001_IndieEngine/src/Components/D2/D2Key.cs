/*
 * Holds one timed key of a given kind, packing its value into a Vector3: a scalar key fills only
 * X, a position fills X and Y, and a colour fills all three. NumKeyTypes, as the last enum member,
 * equals the count of the real kinds.
 */
using Microsoft.Xna.Framework;
using IndieEngine;
namespace IndieEngine.Components.D2
{
    public struct D2Key
    {
        public enum KeyType
        {
            Position,
            Color,
            Scale,
            Alpha,
            Rotation,
            NumKeyTypes,
        }
        public Vector3 data;
        public float time;
        public KeyType type;

        public D2Key(float time, float value, KeyType keyType)
        {
            this.time = time;
            data = new Vector3(value, 0, 0);
            type = keyType;
        }
        public D2Key(float time, Vector2 position)
        {
            this.time = time;
            data = new Vector3(position.X, position.Y, 0);
            type = KeyType.Position;
        }
        public D2Key(float time, Vector3 color)
        {
            this.time = time;
            data = color;
            type = KeyType.Color;
        }
    }
}
