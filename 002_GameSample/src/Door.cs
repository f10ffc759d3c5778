/*
 * Defines a door that rises out of the way once opened. After opening, Update lifts it at 1.2
 * units per second up to 0.9 units and moves its collider with it. A door with switchID 0 depends
 * on the full game being unlocked. While the game is locked, the player coming near pauses the
 * game and shows the purchase text; once it is unlocked the door opens. A switchID of -1 starts
 * open until the level's intro has finished. Open and SetClosed let other code drive the door
 * directly.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using System.Xml.Linq;
using System.Globalization;
using IndieEngine;

namespace GameSample
{
    public class Door : AdvancedElement
    {
        /// <summary>
        /// Compared against the values 0 and -1 in Reset and Update.
        /// </summary>
        public float switchID = 0;
        double timeWhenOpened;
        bool isOpened;
        bool wasGameLocked;
        public static float slowdownFactor = 0f;
        public float SwitchID
        {
            get { return switchID; }
            set { this.switchID = value; }
        }

        public override void SaveAttributes(System.Xml.Linq.XElement xElement)
        {
            base.SaveAttributes(xElement);
            xElement.SetAttributeValue("switchID", switchID.ToString(CultureInfo.InvariantCulture));
        }

        public override void LoadAttributes(System.Xml.Linq.XElement xElement)
        {
            base.LoadAttributes(xElement);
            switchID = LoadFloatAttribute("switchID", xElement);
        }
        public Door(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.doorModelComponent;
        }
        public override void Initialize()
        {
            base.Initialize();
            collider = Level.Get.CreateCollider(this, true);
        }

        public override void Reset()
        {
            base.Reset();

            position = basePosition;
            // The collider follows position only when it is copied like this.
            collider.Position = position.toVector2();
            isOpened = false;
            // For -1, timeWhenOpened of -10 makes Update treat the door as opened long ago, so it
            // appears straight at the 0.9 cap.
            if (switchID == -1)
            {
                isOpened = !Level.Get.introFinished;
                timeWhenOpened = -10;
                position = basePosition;
            }
        }

        public override void Update(double totalTime)
        {
            base.Update(totalTime);
            if (isOpened)
            {
                float deltaTime = (float)(totalTime - timeWhenOpened);
                if (deltaTime > 0)
                {
                    // Example: 0.5 s after opening the door is 0.6 up, and from 0.75 s on it stays
                    // at 0.9.
                    position = basePosition + new Vector3(0f, Math.Min(0.9f, deltaTime * 1.2f), 0f);
                    collider.Position = position.toVector2();
                }
            }
            else
            {
                if (switchID == 0)
                {
                    if (PlatformModule.IsFullGameUnlocked)
                    {
                        Open();

                        // wasGameLocked is false when the game was already unlocked on the
                        // previous frame. Then the open time moves to 0 so the door shows fully
                        // open at once. A fresh unlock keeps the rising animation.
                        if (!wasGameLocked)
                            timeWhenOpened = 0;
                        TheGame.Get.gameUI.buyFullGameText.IsHidden = true;
                    }
                    else
                    {
                        // The prompt appears when the player's X is within 4 units before the door
                        // or 1 unit past it.
                        if (Level.Get.Players[0].Position.X < basePosition.X + 1f && Level.Get.Players[0].Position.X > basePosition.X - 4f)
                        {
                            TheGame.Get.gameUI.buyFullGameText.IsHidden = false;
                            TheGame.Get.IsPaused = true;
                        }
                    }
                }
                // This is recorded each frame while the door is closed, so the branch above can
                // tell a fresh unlock from one already in place.
                wasGameLocked = !PlatformModule.IsFullGameUnlocked;
            }
        }

        public void Open()
        {
            isOpened = true;
            // Update measures the rise from this time.
            timeWhenOpened = Level.Get.TotalTime;
            collider.enabled = false;
        }
        public void SetClosed(float progress)
        {
            isOpened = false;

            // Example: progress 1 leaves the door at basePosition, and progress 0.4 puts it 0.6
            // up. Progress at or below 0.1 caps at 0.9.
            position = basePosition + new Vector3(0f, Math.Min(0.9f, 1f - progress), 0f);
            collider.Position = position.toVector2();
        }

    }
}
