/*
 * A game object that moves by a velocity, carries polygon colliders taken from its model, and
 * reacts when those polygons touch the level or a living player. Setting Position moves each
 * collider polygon with it and, on the first set after construct, also seeds PreviousPosition.
 * UpdatePhysics stores the old position, advances by MovementVector times elapsed seconds and
 * copies the result into the PosRotScaleComponent; doLevelCollision later uses that stored
 * position to fall back when the object stops. Responses follow actionOnLevelCollision, and
 * subclasses hook in through onLevelCollision and onPlayerCollision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using IndieEngine;
using IndieEngine.Components;

namespace GameSample
{
    public class RaiderGameObject : GameObject, GraphicsModule.DrawableCustom3D
    {
        /// <summary>
        /// Response chosen in doLevelCollision. REMOVE marks the object for removal and BOUNCE
        /// slides it and pushes it out; STOP has no handling there beyond the onLevelCollision
        /// call.
        /// </summary>
        public enum ActionOnLevelCollision { STOP, REMOVE, BOUNCE };

        public PosRotScaleComponent PosRotScaleComponent { get; private set; }

        protected IndieEngine.Components.ModelComponent modelComponent;

        private bool markedForRemove;
        private bool previousPositionSet = false;
        protected Vector3 position;
        private Vector3 previousPosition;
        /// <summary>
        /// Speed lost per second while in contact under the BOUNCE response.
        /// </summary>
        protected float friction = 20;
        private bool collisionEnabled = true;
        protected Vector3 movementVector;
        private float lifeTime = 0;
        protected float gravity = 20;
        private float bounceFactor;
        private float bounceTreshold;

        /// <summary>
        /// Polygons read from COL meshes by setModel; the Position setter keeps them at the
        /// object's position.
        /// </summary>
        private List<GameSample.Polygon> colliders = new List<GameSample.Polygon>();
        private List<Polygon> outline = new List<Polygon>();
        private bool isAffectedByGravity = false;
        public ActionOnLevelCollision actionOnLevelCollision;

        private bool useMovingPointCollision;

        /// <summary>
        /// Each instance registers itself for custom 3D drawing when created. construct resets
        /// motion state without registering again.
        /// </summary>
        public RaiderGameObject()
        {
            PosRotScaleComponent = new PosRotScaleComponent(this);
            GraphicsModule.Get.AddDrawableCustom3D(this);
        }

        /// <summary>
        /// Resets lifetime, the removal flag and motion. Clearing previousPositionSet makes the
        /// next Position assignment also seed PreviousPosition.
        /// </summary>
        public virtual void construct()
        {
            lifeTime = 0;
            markedForRemove = false;
            previousPositionSet = false;
            previousPosition = Vector3.Zero;
            movementVector = Vector3.Zero;
        }

        public bool MarkedForRemove
        {
            get
            {
                return this.markedForRemove;
            }
            set
            {
                this.markedForRemove = value;
            }
        }

        public bool PreviousPositionSet
        {
            get
            {
                return previousPositionSet;
            }
            set
            {
                this.previousPositionSet = value;
            }
        }

        /// <summary>
        /// Moves each collider polygon to the new position, converted with toVector2. On the first
        /// assignment after construct, PreviousPosition takes the same value, so a fresh object
        /// never reverts to a stale position.
        /// </summary>
        public virtual Vector3 Position
        {
            set
            {
                this.position = value;
                foreach (Polygon p in this.colliders)
                    p.Position = this.position.toVector2();

                if (!previousPositionSet)
                {
                    previousPositionSet = true;
                    PreviousPosition = this.position;
                }
            }
            get
            {
                return position;
            }
        }

        public Vector3 PreviousPosition
        {
            get
            {
                return this.previousPosition;
            }
            set
            {
                this.previousPosition = value;
            }
        }

        public bool CollisionEnabled
        {
            get
            {
                return this.collisionEnabled;
            }
            set
            {
                this.collisionEnabled = value;
            }
        }

        public List<Polygon> Colliders
        {
            get { return colliders; }
        }

        /// Loads colliders from the model and finds COL meshparts
        public virtual void setModel(Model model)
        {
            // Clearing first makes a repeated setModel replace the colliders rather than add to
            // them.
            colliders.Clear();
            outline.Clear();

            foreach (ModelMesh m in model.Meshes)
            {
                // A mesh counts as a collider when its bone, or that bone's parent, has a name
                // starting with "COL"; each such mesh becomes one Polygon.
                if (m.ParentBone.Name.StartsWith("COL") || m.ParentBone.Parent.Name.StartsWith("COL"))
                {
                    this.colliders.Add(new Polygon());

                    this.colliders.Last().readFromModelMesh(m);
                }
            }
        }

        /// <summary>
        /// Returns a polygon built from the first mesh whose bone or parent bone matches name by
        /// EqualsNoCase. Later matches are ignored, and no match throws an Exception.
        /// </summary>
        public static Polygon ReadPolygonFromModel(Model model, string name)
        {
            foreach (ModelMesh m in model.Meshes)
            {
                if (m.ParentBone.Name.EqualsNoCase(name) || m.ParentBone.Parent.Name.EqualsNoCase(name))
                {
                    var poly = new Polygon();
                    poly.readFromModelMesh(m);

                    return poly;
                }
            }

            throw new Exception("MeshPart not found!");
        }

        public virtual Vector3 MovementVector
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

        #region PHYSICS

        protected void updateGravity(float time)
        {
        }

        /// <summary>
        /// One explicit step: moving at 10 units/s for 0.5 s covers 5 units. Going through the
        /// Position setter keeps the colliders in step.
        /// </summary>
        protected void updateMovement(float time)
        {
            Position += movementVector * time;
        }

        #endregion
        #region MISC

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

        /// <summary>
        /// Adds the elapsed seconds to LifeTime before the base update runs.
        /// </summary>
        public override void Update(System.TimeSpan timeSpan)
        {
            float elapsedTime = timeSpan.TotalSecondsF();
            lifeTime += elapsedTime;
            base.Update(timeSpan);
        }

        /// <summary>
        /// Saves the position before moving, so PreviousPosition holds the last pre-step position,
        /// which doLevelCollision can restore.
        /// </summary>
        protected void UpdatePhysics(float time)
        {
            previousPosition = Position;

            updateGravity(time);
            updateMovement(time);

            PosRotScaleComponent.Position = Position;
        }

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

        /// Returns true if bouncing
        public bool bounce(Vector2 MTD, float time)
        {
            // Objects slower than 0.25 are snapped to a standstill, and no bounce is reported.
            if (movementVector.Length() < 0.25f)
            {
                movementVector = new Vector3(0);
                return false;
            }

            float collisionDepth = MTD.Length();
            // Contacts shallower than 0.01 leave the velocity unchanged.
            if (collisionDepth < 0.01f)
                return false;

            MTD.Normalize();

            // Averaging the reflection with the incoming velocity cancels the part along MTD and
            // keeps the part along the surface, so the object slides. For example, velocity (10,
            // 0) against MTD (−0.2, 0) reflects to (−10, 0), and moving halfway back gives (0, 0).
            Vector3 bounceDirection = Vector2.Reflect(movementVector.toVector2(), MTD).toVector3();
            bounceDirection += (movementVector - bounceDirection) * 0.5f;
            // The blend weight grows with depth and saturates at 0.1. A depth of 0.05 moves
            // halfway to the sliding velocity, and the 0.2 of the example moves all the way.
            movementVector = CommonTools.Lerp(movementVector, bounceDirection, Math.Min(collisionDepth / 0.1f, 1));

            return true;
        }

        public bool IsAffectedByGravity
        {
            get
            {
                return this.isAffectedByGravity;
            }
            set
            {
                this.isAffectedByGravity = value;
            }
        }

        public bool UseMovingPointCollision
        {
            get
            {
                return useMovingPointCollision;
            }
            set
            {
                useMovingPointCollision = value;
            }
        }

        /// <summary>
        /// Tests the colliders against the level body only while collision is enabled and the
        /// object is moving. On any hit it applies the configured response, then calls
        /// onLevelCollision with the results.
        /// </summary>
        public void doLevelCollision(float time)
        {
            if (!collisionEnabled)
                return;

            Level level = TheGame.Get.CurrentLevel;

            if (MovementVector != new Vector3(0, 0, 0))
            {
                bool collision = false;
                List<Vector2> collisionResults = null;
                collisionResults = level.collideWithLevelBody(Colliders);
                collision = collisionResults.Count > 0;

                if (collision)
                {
                    if (actionOnLevelCollision == ActionOnLevelCollision.REMOVE)
                    {
                        MarkedForRemove = true;
                    }
                    if (actionOnLevelCollision == ActionOnLevelCollision.BOUNCE)
                    {
                        // Each result both redirects the velocity and pushes the object back by
                        // 101% of that result, leaving a small margin beyond the contact.
                        foreach (Vector2 collisionResult in collisionResults)
                        {
                            bounce(collisionResult, time);
                            Position -= (collisionResult * 1.01f).toVector3();

                        }
                        Vector3 incomingDirection = movementVector;
                        incomingDirection.Normalize();
                        // Contact friction: with friction 20 and a 0.016 s step, speed drops by
                        // 0.32 along the current direction. A smaller speed is set to zero instead
                        // of reversing.
                        if (MovementVector.Length() >= friction * time)
                        {
                            MovementVector -= incomingDirection * friction * time;
                        }
                        else
                        {
                            MovementVector = new Vector3(0, 0, 0);
                        }
                        // A stopped object returns to the pre-step position saved by
                        // UpdatePhysics.
                        if (MovementVector == new Vector3(0))
                        {
                            Position = PreviousPosition;
                        }

                        // If the colliders still overlap after being pushed out, the object is
                        // held still.
                        if (level.collideWithLevelBody(Colliders).Count > 0)
                        {
                            MovementVector = Vector3.Zero;
                        }
                    }
                    // Called for every response type, including STOP.
                    this.onLevelCollision(collisionResults);
                    return; //should not collide with anything else
                }
            }
        }

        /// <summary>
        /// Pushes back by the first result only, so an empty list throws
        /// ArgumentOutOfRangeException. It also turns gravity off and stops motion.
        /// </summary>
        public void stopOnCollision(List<GameSample.Polygon> colliders, List<Vector2> collisionResults)
        {
            {
                Position -= collisionResults[0].toVector3();
                IsAffectedByGravity = false;
                MovementVector = Vector3.Zero;
            }
        }

        /// <summary>
        /// Checks the colliders against each player whose isDead is false, calling
        /// onPlayerCollision once for every player touched.
        /// </summary>
        public void doPlayersCollision(float time)
        {
            if (!this.CollisionEnabled)
                return;

            Level level = TheGame.Get.CurrentLevel;

            foreach (Player p in level.Players)
            {
                if (!p.isDead)
                {
                    bool collision = false;
                    collision = Polygon.polygonListsCollision(this.Colliders, p.Colliders).Count > 0;

                    if (collision)
                    {
                        // No collision results are passed, so overrides receive null for the list.
                        this.onPlayerCollision(p,null);
                    }
                }
            }
        }

        public virtual void onPlayerCollision(Player player, List<Vector2> collisionResults)
        {
        }

        public static void loadContent()
        {
        }

        /// <summary>
        /// Nothing in this class assigns modelComponent, so a subclass must set it before the first
        /// draw.
        /// </summary>
        public virtual void Draw(IndieEngine.DrawParameters drawParameters)
        {
            this.modelComponent.draw(drawParameters);
        }

        public virtual void onLevelCollision(List<Vector2> collisionResults)
        {
        }

        #endregion
    }
}
