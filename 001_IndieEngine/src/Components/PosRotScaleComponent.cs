/*
 * Holds a game object's position, Euler rotation and scale, and builds its world matrix from them.
 * PostUpdate copies the position into a separate snapshot, so readers on other threads see the
 * value from the last finished update while the live field keeps changing.
 */
using Microsoft.Xna.Framework;

namespace IndieEngine.Components
{
    public class PosRotScaleComponent : GameObjectComponent
    {
        protected Vector3 position;
        protected Vector3 rotation;
        protected Vector3 scale;
        protected Vector3 threadSafePosition;

        public PosRotScaleComponent(GameObject owner)
            : base(owner)
        {
            // Scale starts at one so the default transform is the identity; position and rotation
            // stay zero.
            scale = Vector3.One;
        }

        public PosRotScaleComponent(GameObject owner, Vector3 position, Vector3 rotation, Vector3 scale)
            : base(owner)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        public Vector3 Position
        {
            get
            {
                return this.position;
            }

            set
            {
                this.position = value;
            }
        }

        public Vector3 ThreadSafePosition
        {
            get
            {
                return this.threadSafePosition;
            }
        }

        public Vector3 Rotation
        {
            get
            {
                return this.rotation;
            }

            set
            {
                this.rotation = value;
            }
        }

        public Vector3 Scale
        {
            get
            {
                return this.scale;
            }

            set
            {
                this.scale = value;
            }
        }

        public Matrix GetTransform()
        {
            Matrix transform = Matrix.Identity;
            // With XNA row vectors the product applies scale first, then rotation about X, Y and Z
            // in that order, then translation. A zero scale is skipped, so it acts as scale one
            // instead of collapsing the object.
            if (Scale != Vector3.Zero)
            {
                transform *= Matrix.CreateScale(Scale);
            }

            if (Rotation != Vector3.Zero)
            {
                transform *= Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z);
            }

            transform *= Matrix.CreateTranslation(Position);
            return transform;
        }

        public override void PostUpdate()
        {
            base.PostUpdate();
            threadSafePosition = position;
        }
    }
}
