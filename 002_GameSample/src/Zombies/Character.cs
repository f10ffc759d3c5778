/*
 * A physical character with life points, death and respawn that is kept inside the level rectangle
 * and pushed out of other characters. Each Update clamps the position, moves the character out of
 * the first character it overlaps, returns it to its pre-update position if it still overlaps,
 * clamps again, and then moves its entry in the level collision grid when its floored cell
 * changes. Collision results are written to a single static list shared by all characters, so a
 * returned list is valid only until the next call. Subclasses hook in through animate, die and
 * respawn.
 */
using System.Collections.Generic;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using JigLibX.Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using JigLibX.Math;

namespace GameSample.Zombies
{
    public class Character : PhysicalObject
    {
        #region Public fields

        public float MaxLifePoints
        {
            get { return maxLifePoints; }
            set { maxLifePoints = value; }
        }

        const int numExpectedBlood = 200;//This is for level editor

        static List<PhysicalObject> charactersCollisionResultsList = new List<PhysicalObject>();
        #endregion

        #region Protected fields
        protected const float rotationSpeed = 9;
        protected float lifePoints;
        float maxLifePoints = 4;
        protected float lastHitSoundTime = 10;
        float timeAfterDeath = 0;
        protected bool isWalking;
        float rotation;
        /// <summary>
        /// The value (-1, -1) set in construct differs from any floored position inside the level,
        /// so the first Update always registers the character in the grid.
        /// </summary>
        Vector2 lastUpdatedGridPosition;
        protected bool wasPositionClamped;

        bool isDead;


        #endregion



        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }



        public override void construct()
        {
            base.construct();
            lastUpdatedGridPosition = new Vector2(-1);
        }




        //Entrega la lista de colisione y sus profundidades para el jugador. Ordenado por profundidad. El primero es el que colisiona mas del jugador
        public List<PhysicalObject> collideWithOtherCharacters(List<PhysicalObject> possibleCollisions)
        {
            // Two characters collide when the distance between their centres is below the sum of
            // their radii; the character itself and collision-disabled bodies are skipped.
            // Example: with radii 0.5 and 0.4, centres 0.8 apart collide and centres 0.9 apart do
            // not.
            charactersCollisionResultsList.Clear();
            float distanceToCenter;
            foreach (PhysicalObject p2 in possibleCollisions)
            {
                if (p2 != this && p2.CollisionEnabled)
                {
                    distanceToCenter = (p2.Position - this.Position).Length();
                    if (distanceToCenter < this.collisionRadius + p2.CollisionRadius)
                        charactersCollisionResultsList.Add(p2);
                }
            }
            return charactersCollisionResultsList;
        }




        /// <summary>
        /// Clamps each axis into the range 0 to the level size. newPosition carries earlier
        /// corrections forward, so a later axis check does not undo them.
        /// </summary>
        protected void checkClampPosition()
        {
            //Chequeo de posiciones. NO dejo q x,y sean = 0
            Vector2 newPosition = Position;
            if (Position.X < 0)
            {
                newPosition.X = 0;
                Position = newPosition;
                wasPositionClamped = true;
            }
            if (Position.Y < 0)
            {
                newPosition.Y = 0;
                Position = newPosition;
                wasPositionClamped = true;
            }
            if (Position.X > Level.Get.Size.X)
            {
                newPosition.X = Level.Get.Size.X;
                Position = newPosition;
                wasPositionClamped = true;
            }
            if (Position.Y > Level.Get.Size.Y)
            {
                newPosition.Y = Level.Get.Size.Y;
                Position = newPosition;
                wasPositionClamped = true;
            }
        }

        public virtual void animate()
        {
        }

        void updateCollisions()
        {
            //Manteniendo la grilla de colisiones actualizada
            Vector2 gridPosition = Position.floor();
            //Actualizo en la grilla de colisiones el tema estatico
            if (lastUpdatedGridPosition != gridPosition)
            {
                // The character moves between grid cells only when its floored cell changes, which
                // keeps per-frame grid work small.
                Level.Get.removeFromCollisionGrid(this, lastUpdatedGridPosition);
                Level.Get.addToCollisionGrid(this, gridPosition);
                this.lastUpdatedGridPosition = gridPosition;
            }
        }

        public override void Update(GameTime gameTime)
        {
            float time = gameTime.ElapsedSeconds();
            Vector2 previousPosition = Position;

            base.Update(gameTime);

            // Counted before the early return, so the time after death keeps growing.
            timeAfterDeath += time;

            // A dead character skips clamping, separation and the grid update.
            if (isDead)
                return;

            wasPositionClamped = false;
            checkClampPosition();

            //Colisiones con otros characters
            int c = 0;
            List<PhysicalObject> collidingWith;
            // The loop runs at most two passes. The first pass separates the character from the
            // first overlap. The second pass, reached only if something still overlaps, reverts to
            // the position captured before base.Update, which cancels this frame's movement.
            do
            {
                c++;
                collidingWith = collideWithOtherCharacters(Level.Get.getPossibleCollisions(Position));
                if (collidingWith.Count > 0)
                {
                    if (c == 1)
                    {
                        PhysicalObject o = collidingWith[0];
                        //Separacion de enemigos
                        float depthz = (Position - o.Position).Length();
                        // Example: with radii 0.5 and 0.5 and centres 0.6 apart, the character is
                        // placed 1.001 from the other character along the line joining their
                        // centres.
                        float goalDistance = this.collisionRadius + o.CollisionRadius + 0.001f;

                        Vector2 normal = (Position - o.Position).ensureNotZero().normalizedCopy();
                        //Hago que quede afuera del otro character (+0.001f)
                        Position = o.Position + (normal * goalDistance);
                    }
                    else //Si sigue colisionando con otra, se vuelve a la posicion anterior
                    {
                        Position = previousPosition;
                    }
                }

            } while (collidingWith.Count > 0 && c < 2);

            // The character is clamped again because the push-out can move it outside the level.
            checkClampPosition();

            updateCollisions();

            //Animacion
            isWalking = this.MovementVector != Vector2.Zero;
            Vector2 aus = this.MovementVector;
            animate();

            lastHitSoundTime += time;
        }


        public override void getHit(float damage, Vector3 hitDirection, Vector3 hitPosition)
        {
            if (isDead)
                return;

            Profiler.start("Player.getHit");

            lifePoints -= damage;

            // The 0.001 threshold means a float remainder just above zero still counts as death.
            if (lifePoints <= 0.001f)
            {
                die();
            }

            Profiler.end("Player.getHit");
        }



        public float HealthBarValue
        {
            // Fraction of maximum life. It can go negative after overkill; for example, a maximum
            // of 4 and life of -1 gives -0.25.
            get { return lifePoints / maxLifePoints; }
        }


        //Verifica si el jugador esta muert
        public bool IsDead
        {
            get { return isDead; }
            set { isDead = value; }
        }

        public virtual void die()
        {
            isDead = true;

            // Disabling collision removes this character from other characters'
            // collideWithOtherCharacters results. timeAfterDeath restarts at 0 and keeps growing
            // in Update.
            CollisionEnabled = false;
            this.timeAfterDeath = 0;
            this.MovementVector = Vector2.Zero;

            // The death clip plays non-looping on the base controller.
            blendToAnimation(modelComponent.AnimationControllers[0], "die", 0.1f, false, 1);
            modelComponent.AnimationControllers[0].LoopEnabled = false;
        }

        public virtual void respawn()
        {

            // Respawn places the character at the level centre without touching the grid; the next
            // Update moves its grid entry because the floored cell changes.
            this.lifePoints = this.maxLifePoints;
            this.MovementVector = new Vector2(0);
            this.CollisionEnabled = true;
            this.Position = Level.Get.Size / 2;
            this.timeAfterDeath = 1;
            this.isDead = false;

        }




        public float TimeAfterDeath
        {
            get { return timeAfterDeath; }
            set { timeAfterDeath = value; }
        }

        public void heal()
        {
            lifePoints = maxLifePoints;
        }


    }
}
