/*
 * A level block that keeps sinking out of reach and rising again in a repeating cycle of four
 * phases: sinking, hidden, rising and visible. Each Update turns the base class's currentCycleTime
 * into a sink amount from 0 to 1. It lowers the block by up to 0.6 along Z and switches its
 * collider off once the block is more than 0.7 sunk. The three phase durations can be edited and
 * are saved to and loaded from XML attributes.
 */
using IndieEngine;
using Microsoft.Xna.Framework;
using IndieEngine.Collider;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using System.Globalization;

namespace GameSample
{
    public class HidingBlock : AdvancedElement
    {
        private float hiddenTime = 1.5f;
        public float HiddenTime { get { return hiddenTime; } set { hiddenTime = value; } }

        private float visibleTime = 1.5f;
        public float VisibleTime { get { return visibleTime; } set { visibleTime = value; } }

        private float changeTime = 1.0f;
        public float ChangeTime { get { return changeTime; } set { changeTime = value; } }

        public HidingBlock(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.basicBlockModelComponent[0];
        }

        public override void Initialize()
        {
            base.Initialize();
            collider = Level.Get.CreateCollider(this, true);
        }

        public override void Update(double totalTime)
        {
            // Recomputed before base.Update on every frame, so edited durations take effect at
            // once; with the defaults the cycle is 1 + 1.5 + 1 + 1.5 = 5 seconds.
            cycleLength = changeTime + hiddenTime + changeTime + visibleTime;
            base.Update(totalTime);
            float changeFactor = 0;
            // With the defaults, time 0.5 gives 0.5 while sinking, and time 3.0 gives 1 - (3.0 - 1
            // - 1.5) / 1 = 0.5 while rising. A changeTime of zero never reaches either division,
            // because both ranges are then empty.
            if (currentCycleTime < changeTime)
            {
                changeFactor = (currentCycleTime) / changeTime;
            }
            else if(currentCycleTime < changeTime + hiddenTime)
            {
                changeFactor = 1.0f;
            }
            else if(currentCycleTime < changeTime + hiddenTime + changeTime)
            {
                changeFactor = 1.0f - (currentCycleTime - changeTime - hiddenTime) / (changeTime);
            }
            else
            {
                changeFactor = 0.0f;
            }
            // A block that is coming back up is tested against the player with its collider
            // briefly enabled. If they overlap, the block stays passable and the first player's
            // falling state is told it cannot stop, so the player drops through instead of landing
            // inside the block.
            if (!collider.enabled)
            {
                collider.enabled = true;
                bool wasCol = CollidesWithPlayer(collider);
                if (wasCol)
                {
                    collider.enabled = false;
                    Player.PlayerStateMachine.StateFalling stateFalling = Level.Get.Players[0].machine.FindStateByType<Player.PlayerStateMachine.StateFalling>();
                    stateFalling.cantStopFalling = true;
                }
                else
                {
                    collider.enabled = changeFactor < 0.7f; 
                }
            }
            else
            {
                collider.enabled = changeFactor < 0.7f;
            }
            position = basePosition + new Vector3(0, 0, -changeFactor * 0.6f);
        }

        public override void SaveAttributes(XElement xElement)
        {
            base.SaveAttributes(xElement);
            // The invariant culture keeps '.' as the decimal separator on any locale, so the saved
            // text parses the same way everywhere.
            xElement.SetAttributeValue("hiddenTime", hiddenTime.ToString(CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("visibleTime", visibleTime.ToString(CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("changeTime", changeTime.ToString(CultureInfo.InvariantCulture));
        }
		
        public override void LoadAttributes(XElement xElement)
        {
            base.LoadAttributes(xElement);
            hiddenTime = LoadFloatAttribute("hiddenTime", xElement);
            visibleTime = LoadFloatAttribute("visibleTime", xElement);
            changeTime = LoadFloatAttribute("changeTime", xElement);
        }
    }
}
