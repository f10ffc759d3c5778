/*
 * Base for movable game objects. Each has a ground-plane Position, a separate height ZPosition,
 * and per-second velocities for both. Update records the previous position, adds to the lifetime,
 * applies gravity, integrates both positions and removes the object if it is marked. PostUpdate
 * then maps the result into the transform component as (X, height, Y). doCharactersCollision tests
 * circle overlap against candidates from Level and dispatches to onGameObjectCollision, and
 * stopOnCollision and bounce are reusable responses. The static loadContent fills shared collider
 * polygons, and setModel or setAnimatedModel may attach a model once.
 */
using IndieEngine;
using IndieEngine.Components;

#region Using Statements and Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using IndieEngine.GameObjects;
using IndieEngine.Controllers;
using IndieEngine.Effects;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
#endregion

namespace GameSample.Zombies
{
    /**
     * Basic physical object.
     * Provides movement and object collisions
     * for it's decendants.
     * 
     **/
    public class PhysicalObject : GameObject
    {
        /**
         * Current gravity value. 
         **/
        public const float Gravity = 0f;

        /**
         * How this object will act when meets a level collision.
         **/
        public enum ActionOnLevelCollision
        {
            STOP,
            REMOVE,
            BOUNCE
        }

        /**
         * Current position of object.
         **/
        public Vector2 Position { get; set; }
        /**
         * Height of object.
         **/
        public float ZPosition { get; set; }
        /**
         * Movement vector of object's height.
         **/
        private float zMovementVector;
        /// <summary>
        /// Vertical velocity in units per second, added to ZPosition in updateMovement and lowered
        /// by updateGravity.
        /// </summary>
        public float ZMovementVector
        {
            get { return zMovementVector; }
            set { zMovementVector = value; }
        }

        /**
         * Position of object during previous update sycle.
         * 
         **/
        protected Vector2 previousUpdatePosition;

        /**
         * An object's position RotationQuaternion Scale component.
         **/
        public PosRotScaleComponent posRotScaleComponent;
        /// <summary>
        /// Null until setModel or setAnimatedModel is called; getBonePosition and blendToAnimation
        /// dereference it.
        /// </summary>
        public ModelComponent modelComponent;

        /**
         * Remove this object during next update cycle.
         **/
        private bool markedForRemove;

        /**
         * Position of object during previous update cycle.
         **/
        private bool previousPositionSet;
        /// <summary>
        /// Written at the start of each Update before movement, so in doCharactersCollision it is
        /// the start of the range swept this frame.
        /// </summary>
        private Vector2 previousPosition;

        /**
         * Friction coefficent on flat surfaces.
         **/
        protected float friction;

        /**
         * Can this object collide with anything.
         **/
        private bool collisionEnabled;

        /**
         * Transformations of model.
         * May used by inherited object to make bone correction for model.
         **/
        private Matrix[] absoluteBoneTransforms;

        /**
         * Movement vector on flat surface.
         **/
        protected Vector2 movementVector;

        /**
         * How long this object exists.
         **/
        private float lifeTime;

        /**
         * Will gravity affect this object.
         **/
        private bool isAffectedByGravity;

        /**
         * Action when encounters level collision.
         **/
        public ActionOnLevelCollision actionOnLevelCollision;

        /**
         * Are fast moving objects checked using point collision?
         **/
        private bool useMovingPointCollision;

        /**
         * False - regular character collision.
         * True - big character collision.
         **/
        protected bool useBigCollision;

        /// <summary>
        /// Static lists shared by all instances and filled by loadContent; each call to loadContent
        /// appends another set of polygons.
        /// </summary>
        public static List<Polygon> characterColliders = new List<Polygon>();
        public static List<Polygon> bigCharacterColliders = new List<Polygon>();


        /**
         * Motion model.
         **/
        private static Model motionModel;

        /**
         * Declaration of vertex.
         * 
         **/
        private static VertexDeclaration vertexPositionColorTextureDeclaration;

        /**
         * Radius of sphere around object's Position for collision.
         **/
        protected float collisionRadius = 0.25f;
        /// <summary>
        /// Collision uses the sum of both radii, so two objects with the default 0.25 touch when
        /// their centres are under 0.5 apart.
        /// </summary>
        public float CollisionRadius
        {
            get { return collisionRadius; }
            set { collisionRadius = value; }
        }

        /**
         * How much speed objects loses when collides with other object.
         **/
        private float bounceFactor = 0.3f;
        /// <summary>
        /// Limit on how far bounce changes the velocity; above it the bounceFactor damping applies,
        /// and otherwise the normal component is removed.
        /// </summary>
        private float bounceTreshold = 1.0f;

        /**
         * Ctor, with default values.
         * 
         **/
        public PhysicalObject()
        {
            CollisionEnabled = true;
            friction = 20f;
            lifeTime = 0.0f;
            isAffectedByGravity = false;
            
            // The transform component is created here, so it always exists, unlike modelComponent.
            posRotScaleComponent = new PosRotScaleComponent(this);
        }

        /**
         * Reset all vars to default states.
         **/
        public virtual void construct()
        {
            // Resets only the per-life state, so an object can be reused; Position, friction,
            // gravity flag and model are kept.
            lifeTime = 0;
            markedForRemove = false;
            previousPositionSet = false;
            previousPosition = Vector2.Zero;
            movementVector = Vector2.Zero;
            zMovementVector = 0;
        }

        #region Bones

        /**
         * Gets world position of required bone.
         * 
         **/
        public Vector3 getBonePosition(String boneName)
        {
            
            ModelBone bone = null;
            // Returns Vector3.Zero when the bone is missing, which callers cannot tell apart from
            // a bone sitting at the model origin.
            if(modelComponent.Model.Bones.TryGetValue(boneName, out bone))
            {
                // Fills the array sized in setModel; the result is the bone origin under the
                // model's absolute bone transforms, and this object's own position, rotation and
                // scale are not applied here.
                modelComponent.Model.CopyAbsoluteBoneTransformsTo(absoluteBoneTransforms);
                return Vector3.Transform(Vector3.Zero, absoluteBoneTransforms[bone.Index]);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Bone "+boneName+" not found!");
            }
            return Vector3.Zero;  
        }
        #endregion

        #region Getters and setters
        public bool MarkedForRemove
        {
            get { return markedForRemove; }
            set { markedForRemove = value; }
        }

        public bool PreviousPositionSet
        {
            get { return previousPositionSet; }
            set { previousPositionSet = value;}
        }

        public Vector2 PreviousPosition
        {
            get { return previousPosition; }
            set { previousPosition = value;}
        }

        public bool CollisionEnabled
        {
            get { return collisionEnabled; }
            set { collisionEnabled = value; }
        }

        /**
         * Set model to draw.
         **/
        public virtual void setModel(Model model)
        {
            // Asserts that a model is attached only once per object.
            System.Diagnostics.Trace.Assert(modelComponent == null);
            modelComponent = new ModelComponent(this, model);
            // The array length must match the bone count for CopyAbsoluteBoneTransformsTo in
            // getBonePosition.
            absoluteBoneTransforms = new Matrix[model.Bones.Count];
        }

        public void setAnimatedModel(SgMotion.SkinnedModel model)
        {
            System.Diagnostics.Trace.Assert(modelComponent == null);
            modelComponent = new ModelComponent(this, model);
            // For a skinned model, the bone count comes from the wrapped Model.
            absoluteBoneTransforms = new Matrix[model.Model.Bones.Count];
        }
        #endregion

        #region Collision
        /**
         * Stop moving on collision.
         **/
        public void stopOnCollision(List<Polygon> colliders, List<Vector2> collisionResults)
        {
            // With moving-point collision the object only stops and is not pushed back. Otherwise
            // the first collision result is subtracted as the penetration; for example, Position
            // (5,5) with result (0.1,0) becomes (4.9,5). This path needs a non-empty list.
            if (UseMovingPointCollision)
            {
                IsAffectedByGravity = false;
                
                MovementVector = new Vector2(0);
                return;
            }
            Position -= collisionResults[0];
            IsAffectedByGravity = false;
            MovementVector = Vector2.Zero;
        }

        /**
         * Direction and speed.
         **/
        public virtual Vector2 MovementVector
        {
            get
            {
                return movementVector;
            }
            set
            {
                movementVector = value;
            }
        }

        protected void updateGravity(float time)
        {
            if (isAffectedByGravity)
            {
                // With Gravity at 0, this leaves zMovementVector unchanged even for affected
                // objects.
                zMovementVector -= (Gravity * time);
            }
        }

        protected void updateMovement(float time)
        {
            // Explicit Euler step: Position (0,0) with velocity (2,0) and 0.5 s becomes (1,0).
            Position += movementVector * time;
            ZPosition += zMovementVector * time;
        }
        #endregion 


        public float LifeTime
        {
            get
            {
                return lifeTime;
            }
            set
            {
                lifeTime = value;
            }
        }

        /**
         * Update cycle.
         **/
        public override void Update(GameTime gameTime)
        {
            float time = gameTime.ElapsedSeconds();
            // Both stored positions hold the pre-movement value for this frame.
            previousUpdatePosition = Position;
            lifeTime += time;

            previousPosition = Position;
            updateGravity(time);
            updateMovement(time);

            // Removal is requested after movement, and base.Update still runs for this frame.
            if (markedForRemove)
            {
                TheGame.Get.RemoveGameObject(this);                
            }
            base.Update(gameTime);
        }

        #region Bounce fuctions

        public float BounceFactor
        {
            get { return bounceFactor; }
            set { bounceFactor = value; }
        }
        public float BounceTreshold
        {
            get { return bounceTreshold; }
            set { bounceTreshold = value; }
        }
        public bool bounce(Vector2 MTD, float time)
        {
            // Speeds under 0.25 are zeroed and reported as no bounce.
            if (movementVector.Length() < 0.25f )
            {
                movementVector = new Vector2(0); ;
                return false;
            }
            // Reflect needs a unit normal, so the separation vector is normalized first.
            MTD.Normalize();
            Vector2 newMov = Vector2.Reflect(movementVector, MTD);
            // Worked example: velocity (2,0) and MTD (-1,0) reflect to (-2,0), a change of length
            // 4, which is above the threshold. Adding (4,0)×0.35 gives (-0.6,0), so the normal
            // speed is reversed and scaled by bounceFactor 0.3. Under the threshold the 0.5 blend
            // cancels the normal component, and the object slides along the surface.
            if ((movementVector - newMov).Length() > bounceTreshold)
                newMov += (movementVector - newMov) * (1f - (1 + bounceFactor) / 2);
            else
                newMov += (movementVector - newMov) * 0.5f;
            
            movementVector = newMov;


            return true;
        }
        #endregion

        public override void PostUpdate()
        {            
            // The 2D Y maps to world Z, and ZPosition becomes world height Y.
            posRotScaleComponent.Position = new Vector3(Position.X, ZPosition, Position.Y);
            base.PostUpdate();
        }
        #region Collisions with physical object
        public bool IsAffectedByGravity
        {
            get { return isAffectedByGravity; }
            set { isAffectedByGravity = value; }
        }

        public bool UseMovingPointCollision
        {
            get { return useMovingPointCollision; }
            set { useMovingPointCollision = value; }
        }

        /**
         * Zone collision.
         * Simple but fast.
         **/
        public virtual void doCharactersCollision(float time)
        {
            if (!CollisionEnabled)
                return;
            bool flag;
            // Level supplies candidates for the segment from the previous to the current position,
            // not every object.
            foreach (PhysicalObject go in Level.Get.getPossibleCollisions(PreviousPosition, Position))
            {
                if (!go.CollisionEnabled && CollisionEnabled)
                    continue;
                flag = false; 

                // Circle overlap test on ground-plane centres; no collision results are computed,
                // so null is passed on.
                flag |= ((go.Position-Position).Length() < go.CollisionRadius + CollisionRadius);

                if (flag)
                    onGameObjectCollision(go, null);
            }
        }

        /**
         * Called on collision with another physical object.
         **/
        public virtual void onGameObjectCollision(PhysicalObject gameObject, List<Vector2> collisionResults)
        {
        }
        #endregion

        /**
         * helper, loads shared content and character colliders.
         **/
        public static void loadContent()
        {
            // Needs TheGame's graphics device and content manager to be ready.
            vertexPositionColorTextureDeclaration =
                new VertexDeclaration(TheGame.Get.GraphicsDevice, VertexPositionColorTexture.VertexElements);
                motionModel = TheGame.Get.Content.Load<Model>("Models/motion");

            Model tmp = TheGame.Get.Content.Load<Model>("Misc/character_collision");
            foreach (ModelMesh mesh in tmp.Meshes)
            {
                // Only meshes whose bone or parent bone name starts with COL become collider
                // polygons.
                if(mesh.ParentBone.Name.StartsWith("COL") || mesh.ParentBone.Parent.Name.StartsWith("COL"))
                {
                    characterColliders.Add(new Polygon());
                    characterColliders.Last().readFromModelMesh(mesh);
                }
            }

            // Same extraction for the big-character collider set chosen by useBigCollision.
            tmp = TheGame.Get.Content.Load<Model>("Misc/character_collision_big");
            foreach (ModelMesh mesh in tmp.Meshes)
            {
                if (mesh.ParentBone.Name.StartsWith("COL") || mesh.ParentBone.Parent.Name.StartsWith("COL"))
                {
                    bigCharacterColliders.Add(new Polygon());
                    bigCharacterColliders.Last().readFromModelMesh(mesh);
                }
            }
        }

        /**
         * Called on level collision.
         **/
        public virtual void onLevelCollision(List<Vector2> collisionResults)
        {
            
        }

        public virtual void getHit(float damage, Vector3 hitDirection, Vector3 hitPosition)
        {
        }

        /// <summary>
        /// Converts the 2D direction and forwards it, so subclasses need only override the Vector3
        /// overload.
        /// </summary>
        public virtual void getHit(float damage, Vector2 hitDirection, Vector3 hitPosition)
        {
            getHit(damage, hitDirection.toVector3(), hitPosition);
        }
        #region SGMotion stuff for models
        public virtual void blendToAnimation(SgMotion.Controllers.AnimationController controller, String name, float time, bool something, float speed)
        {
            SgMotion.AnimationClip clip = modelComponent.AnimatedModel.AnimationClips[name];
            // The fade time is given in seconds and converted to milliseconds; for example, 0.25
            // becomes 250 ms.
            controller.CrossFade(clip, new TimeSpan(0, 0, 0, 0, (int)(time * 1000)));
            controller.Speed = speed;
        }
        #endregion
    }
}
