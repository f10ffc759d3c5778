/*
 * Defines a block that shuttles between its base position and base plus targetOffset. A cycle is
 * move out, wait, move back, wait, and each move takes |targetOffset| / speed seconds. Update
 * turns the cycle time into progress from 0 to 1, moves the block and plays the rock sound while
 * it moves. If the player touches it while hanging, clinging, standing or running, the player is
 * shifted by the same delta. Both colliders then move to the new position. Blocks with vertical
 * travel are registered again with the level as always updated.
 */
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using System.Xml.Linq;
using System.Globalization;
using IndieEngine;

namespace GameSample
{
    public class MovingBlock : AdvancedElement
    {
        /// <summary>
        /// The default travel is one unit in +X.
        /// </summary>
        public Vector3 targetOffset = new Vector3(1f, 0f, 0f);
        public float speed = 1.0f;
        public float waitTime = 1.0f;
        Polygon isTouchingMePolygon;

        public Vector3 TargetOffset
        {
            get { return targetOffset; }
            set { this.targetOffset = value; }
        }

        public float Speed
        {
            get { return speed; }
            set { this.speed = value; }
        }
        public float WaitTime
        {
            get { return waitTime; }
            set { this.waitTime = value; }
        }

        public override void SaveAttributes(System.Xml.Linq.XElement xElement)
        {
            base.SaveAttributes(xElement);
            targetOffset.ToXML(xElement, "targetOffset");
            xElement.SetAttributeValue("speed", speed.ToString(CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("waitTime", waitTime.ToString(CultureInfo.InvariantCulture));
        }

        public override void LoadAttributes(System.Xml.Linq.XElement xElement)
        {
            base.LoadAttributes(xElement);
            targetOffset = targetOffset.FromXML(xElement, "targetOffset");
            speed = LoadFloatAttribute("speed", xElement);
            waitTime = LoadFloatAttribute("waitTime", xElement);
        }

        public MovingBlock(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.basicBlockModelComponent[0];
        }

        public override void Initialize()
        {
            base.Initialize();
            collider = Level.Get.CreateCollider(this, true);

            isTouchingMePolygon = Level.Get.CreateCollider(this, false);
            // The touch area is a 1.1 square, slightly larger than the solid area.
            Vector2[] points = new Vector2[] { new Vector2(-0.55f, 0.55f), new Vector2(0.55f, 0.55f), new Vector2(0.55f, -0.55f), new Vector2(-0.55f, -0.55f) };
            isTouchingMePolygon.Points = points;

            // The flag is set between removal and re-adding, so the level registers the block
            // again with isAlwaysUpdated true.
            if (targetOffset.Y != 0f)
            {
                Level.Get.RemoveAdvancedElement(this);
                isAlwaysUpdated = true;
                Level.Get.AddAdvancedElement(this);
            }
        }

        public override void Update(double totalTime)
        {
            base.Update(totalTime);

            // base.Update has already used cycleLength this frame, so this value takes effect from
            // the next frame. Example: offset length 2, speed 1 and wait 1 give a 2 s move and a
            // (2 + 1) * 2 = 6 s cycle.
            cycleLength = (targetOffset.Length() / speed + waitTime) * 2f;
            float moveTime = targetOffset.Length() / speed;
            float t;
            // With that example, cycle time 1 gives t = 0.5, 2.5 gives 1, 3.5 gives 1 - (3.5 - 2 -
            // 1) / 2 = 0.75, and 5.5 gives 0.
            if (currentCycleTime < moveTime)
                t = currentCycleTime / moveTime;
            else if (currentCycleTime < moveTime + waitTime)
                t = 1f;
            else if (currentCycleTime < moveTime + waitTime + moveTime)
                t = 1f - (currentCycleTime - moveTime - waitTime) / moveTime;
            else
                t = 0f;

            Vector3 newPos = basePosition + targetOffset * t;
            
            // The delta from last frame's position is kept to move the player and to detect motion
            // for the sound.
            Vector3 delta = newPos - position;
            position += delta;

            if (delta != Vector3.Zero)
                SoundModule.Get.playContinuousSound(Level.rock, SoundVolume());

            // The touch polygon is still at last frame's position here, because both polygons are
            // moved only at the end.
            if (CollidesWithPlayer(isTouchingMePolygon))
            {
                // Falling and jumping players are not carried.
                if (Level.Get.Players[0].machine.CurrentState is Player.PlayerStateMachine.StateHanging
                    || Level.Get.Players[0].machine.CurrentState is Player.PlayerStateMachine.StateOnWall
                    || Level.Get.Players[0].machine.CurrentState is Player.PlayerStateMachine.StateStanding
                    || Level.Get.Players[0].machine.CurrentState is Player.PlayerStateMachine.StateRunning)
                    Level.Get.Players[0].Position += delta;
            }
            isTouchingMePolygon.Position = position.toVector2();
            collider.Position = position.toVector2();
        }
    }
}
