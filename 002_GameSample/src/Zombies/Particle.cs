/*
 * Holds the state of one particle (position, velocity, colour, size, rotation and timers) and
 * advances it in update. Each step moves the particle along MovementVector, fades alpha linearly
 * between BlendOneTime and BlendZeroTime, and sets MarkedForRemove once a timer runs out.
 * construct resets every field so pooled instances can be reused. Subclasses override construct
 * and update and call the base versions first. The static loadContent builds a shared vertex
 * declaration and texture, so it needs the game's graphics device and content manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using JigLibX.Geometry;
using JigLibX.Physics;
using SynapseGaming.LightingSystem.Core;

namespace GameSample.Zombies
{
    public class Particle
    {
        /// <summary>
        /// Zero disables this removal timer; otherwise the particle is marked once lifeTime exceeds
        /// it.
        /// </summary>
        private float removeAfterTime;
        protected float lifeTime;
        protected float blendOneTime;
        /// <summary>
        /// Zero disables both the fade and the fade-based removal in update.
        /// </summary>
        protected float blendZeroTime; 
        /// <summary>
        /// Set by update once a timer expires; ParticleAction treats marked instances as free to
        /// reuse.
        /// </summary>
        private bool markedForRemove;
        private Vector3 position; 
        protected Color particleColor; 
        private float baseSize;
        private Vector3 movementVector;
        private static VertexDeclaration vertexPositionColorDeclaration;

        public float RemoveAfterTime
        {
            set { removeAfterTime = value; }
            get { return removeAfterTime; }
        }


       

        public Particle()
        {


            lifeTime = 0;
            particleColor = Color.White;
            Size = 1;
            BaseSize = 1;
        }
        /// <summary>
        /// Unlike the constructor, this also clears the timers, removal flag, position, motion and
        /// rotation, so a recycled particle starts out like a new one.
        /// </summary>
        public virtual void construct()
        {
            lifeTime = 0;
            particleColor = Color.White;
            Size = 1;
            BaseSize = 1;

            removeAfterTime = 0;
            blendOneTime = 0;
            blendZeroTime = 0;
            markedForRemove = false;
            position = Vector3.Zero;
            particleColor = Color.White;
            MovementVector = Vector3.Zero;
            rotation = 0;
        }

        public Particle(string type)
            : this()
        {
        }

        public float BlendZeroTime
        {
            get { return blendZeroTime; }
            set { blendZeroTime = value; }
        }


        public float BlendOneTime
        {
            get { return blendOneTime; }
            set { blendOneTime = value; }
        }


        public bool MarkedForRemove
        {
            get { return markedForRemove; }
            set { markedForRemove = value; }
        }

        

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public float BaseSize
        {
            get { return baseSize; }
            set { baseSize = value; }
        }

        public Color ParticleColor
        {
            get { return particleColor; }
            set { particleColor = value; }
        }

        public Vector3 MovementVector
        {
            get { return movementVector; }
            set { movementVector = value; }
        }
        public virtual void update(float time)
        {

            // Movement and fade both scale with this accumulated time, so they stay tied to the
            // step length passed in.
            lifeTime += time;
           

            //simulate physics:
            Position += MovementVector * time;
          

            //mark for removal:
            if (removeAfterTime != 0 && lifeTime > removeAfterTime)
            {
                MarkedForRemove = true;
            }

            if (blendZeroTime != 0)
            {
                // The fade needs blendZeroTime greater than blendOneTime; otherwise the divisor
                // below is zero or negative.
                System.Diagnostics.Trace.Assert(blendZeroTime > blendOneTime);

                // Linear fade: with blendOneTime 0.5 and blendZeroTime 2, lifeTime 1.25 gives 1 −
                // 0.75/1.5 = 0.5, so A becomes 127. Before blendOneTime the value exceeds 1 and is
                // clamped.
                float alpha = 1 - (lifeTime - blendOneTime) /
                    (blendZeroTime - blendOneTime);
                alpha = MathHelper.Clamp(alpha, 0, 1);
                if (lifeTime > blendZeroTime)
                {
                    MarkedForRemove = true;
                }
                // Rewrites A on every update, and subclasses reshape this value after calling the
                // base method.
                particleColor.A = (byte)(alpha * 255);
            }
        }


        //the texture for this particle system
        private static Texture2D particleTexture;


        public static void loadContent()
        {
            //initialize the vertex declaration
            vertexPositionColorDeclaration = new VertexDeclaration(TheGame.Get.GraphicsDevice, VertexPositionColor.VertexElements);
            particleTexture = TheGame.Get.Content.Load<Texture2D>("Models/blood_tx");
        }

        float size;
        float rotation;

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
    }
}
