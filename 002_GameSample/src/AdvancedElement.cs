/*
 * Extends the base level element with per-frame timing, facing, transparency, drawing and player
 * hit tests. Update turns the total time plus a per-element offset into a position inside a
 * repeating cycle, and subclasses read that position to animate. Facing is kept as a base
 * direction and a current direction. UpdateDirection turns their difference into a Z rotation.
 * Draw writes position and rotation into the level's shared transform component just before
 * drawing the model. Damage and CollidesWithPlayer test a polygon against the first player's first
 * collider.
 */
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using System.Xml.Linq;
using System.Globalization;
using IndieEngine;

namespace GameSample
{
    public class AdvancedElement : Element
    {
        /// <summary>
        /// With Fixed the element never turns: the Direction setter ignores writes and
        /// UpdateDirection leaves rotation at zero. The order Up, Right, Down, Left gives the
        /// quarter-turn counts used in UpdateDirection.
        /// </summary>
        public enum ElementDirection { Up, Right, Down, Left, Fixed }
        /// <summary>
        /// Seconds added to the total time before the cycle modulo, so elements with the same
        /// cycleLength can run out of phase.
        /// </summary>
        public float timeOffset;

        /// <summary>
        /// Length in seconds of the repeating cycle. Update takes the time modulo this value, and a
        /// double modulo zero gives NaN.
        /// </summary>
        public float cycleLength = 1f;
        /// <summary>
        /// Refreshed by Update. It lies in [0, cycleLength) when totalTime plus timeOffset is
        /// non-negative.
        /// </summary>
        public float currentCycleTime;
        public float transparency = 1f;

        public Vector3 position;

        public float TimeOffset
        {
            get { return timeOffset; }
            set { this.timeOffset = value; }
        }

        public ModelComponent modelComponent;
        public Vector3 rotation;
        public ElementDirection baseDirection = ElementDirection.Fixed;
        public ElementDirection direction = ElementDirection.Fixed;
        /// <summary>
        /// Writes are dropped while baseDirection is Fixed. Setting Direction does not recompute
        /// rotation; that waits for the next UpdateDirection call.
        /// </summary>
        public ElementDirection Direction
        {
            get { return direction; }
            set
            {
                if (baseDirection != ElementDirection.Fixed)
                    direction = value;
            }
        }
        public bool isAlwaysUpdated; 
        public AdvancedElement(Level.ElementType elementType)
            : base(elementType)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            UpdateDirection();
        }

        public virtual void Update(double totalTime)
        {
            // Example: totalTime 7.3, timeOffset 0.5 and cycleLength 2 give 7.8 % 2 = 1.8.
            currentCycleTime =(float)((totalTime + timeOffset) % cycleLength);
        }

        public virtual void Draw(DrawParameters drawParameters)
        {
            modelComponent.Transparency = transparency;
            // The transform is shared by all elements, not owned by this one, so position and
            // rotation must be written right before each draw call.
            Level.Get.posRotScaleComponent.Position = position;
            Level.Get.posRotScaleComponent.Rotation = rotation;
            modelComponent.draw(drawParameters);
        }

        public override void Reset()
        {
            // Subclasses call this first and then restore their own state.
            position = basePosition;
        }

        public virtual void OnRemove()
        {
            // The null check lets elements that never created a collider be removed.
            if (collider != null)
                Level.Get.RemoveCollider(collider);
        }

        // key to insert sorted 
        public virtual int GetKey()
        {
            // The cast truncates toward zero, so X values of 2.9 and -0.9 give keys 2 and 0.
            return (int)basePosition.X;
        }

        public void Damage(Polygon damageCollider)
        {
            Player player = Level.Get.Players[0];
            // Only the first player is checked and killed.
            if (CollidesWithPlayer(damageCollider))
                player.die();
        }

        public bool CollidesWithPlayer(Polygon collider)
        {
            Player player = Level.Get.Players[0];
            // Any non-zero result from Polygon.collision counts as overlap. A player with
            // collision disabled is never hit.
            return player.CollisionEnabled && Polygon.collision(player.Colliders[0], collider) != Vector2.Zero;
        }

        public virtual void UpdateDirection()
        {
            if (baseDirection != ElementDirection.Fixed)
            {
                // Z rotation is (direction - base) quarter turns times -pi/2. Example: base Up (0)
                // and direction Right (1) give -pi/2; base Left (3) and direction Up (0) give
                // +3pi/2.
                rotation = new Vector3(0f,0f,((int)direction - (int)baseDirection)*-MathHelper.Pi/2f);
            }
            else
                rotation = Vector3.Zero;
        }
        public void SetBaseDirection(ElementDirection baseDirection)
        {
            // Both get the same value, so the relative rotation is zero until Direction is changed
            // and UpdateDirection runs.
            this.direction = this.baseDirection = baseDirection;
        }

        protected float SoundVolume()
        {
            // Volume falls linearly with distance to the first player. At 3.5 units it is 1 - 0.5
            // = 0.5, and from 7 units on it clamps to 0.
            return MathHelper.Clamp(1f - (Level.Get.Players[0].Position - position).Length() / 7f, 0f, 1f);
        }

        public override void SaveAttributes(System.Xml.Linq.XElement xElement)
        {
            base.SaveAttributes(xElement);
            // Uses the invariant culture, matching the parse in LoadFloatAttribute.
            xElement.SetAttributeValue("timeOffset", timeOffset.ToString(CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("direction", ((int)direction).ToString(CultureInfo.InvariantCulture));
        }

        public override void LoadAttributes(System.Xml.Linq.XElement xElement)
        {
            base.LoadAttributes(xElement);

            timeOffset = LoadFloatAttribute("timeOffset", xElement);
            // The cast bypasses the Direction setter. baseDirection is not restored, and rotation
            // is recomputed only when UpdateDirection runs, as in Initialize. A missing attribute
            // loads as 0, which is Up.
            direction = (ElementDirection)(LoadIntAttribute("direction", xElement));
        }
    }
}
