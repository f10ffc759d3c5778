/*
 * A level element that opens doors when the player touches it, then sinks slightly. The first time
 * the player overlaps a thin strip above it, it opens every Door in the level whose switchID
 * equals its own. It then slides down by up to 0.1 units. Reset clears the touched flag and
 * restores the base position, so the button can fire again. The switchID is saved and loaded as an
 * XML attribute.
 */
using System;
using System.Xml.Linq;
using System.Globalization;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework;


namespace GameSample
{
    public class Button : AdvancedElement
    {
        /// <summary>
        /// Thin rectangle in the button's local space, spanning x from -0.4 to 0.4 and y from 0.5
        /// to 0.55. Initialize creates it, and Update reads it, so Initialize must run first.
        /// </summary>
        private Polygon isTouchingMePolygon;
        private bool wasTouched;
        /// <summary>
        /// The totalTime value of the frame on which the first touch happened; the sinking offset
        /// is measured from it.
        /// </summary>
        private double timeWhenTouched;

        #region SwitchID
        public float switchID;
        public float SwitchID
        {
            get { return switchID; }
            set { switchID = value; }
        }
        #endregion

        public override void SaveAttributes(XElement xElement)
        {
            base.SaveAttributes(xElement);
            // Invariant culture keeps the decimal separator the same whatever the machine's
            // locale, so the saved value reads back the same way.
            xElement.SetAttributeValue("switchID", switchID.ToString(CultureInfo.InvariantCulture));
        }
        public override void LoadAttributes(XElement xElement)
        {
            base.LoadAttributes(xElement);
            switchID = LoadFloatAttribute("switchID", xElement);
        }

        public Button(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.buttonModelComponent;
        }
        #region Initialize
        public override void Initialize()
        {
            base.Initialize ();
            isTouchingMePolygon = Level.Get.CreateCollider(this, false);
            Vector2[] points = {new Vector2(-0.4f, 0.55f),
                new Vector2(0.4f, 0.55f),
                new Vector2(0.4f, 0.5f),
                new Vector2(-0.4f, 0.5f)};            
            isTouchingMePolygon.Points = points;
        }
        #endregion
        #region Reset
        public override void Reset()
        {
            base.Reset();
            wasTouched = false;
            position = basePosition;
        }
        #endregion
        #region Update
        public override void Update(double totalTime)
        {
            base.Update(totalTime);

            // The wasTouched guard makes doors open only once between resets, even while the
            // player keeps standing on the button.
            if (!wasTouched && CollidesWithPlayer (isTouchingMePolygon))
            {
                wasTouched = true;
                timeWhenTouched = totalTime;
                foreach (AdvancedElement advancedElement in Level.Get.advancedElements)
                {
                    if (advancedElement is Door)
                    {
                        Door door = advancedElement as Door;
                        // Exact float equality: a door reacts only when its stored ID matches this
                        // button's value exactly.
                        if (door.switchID == switchID)
                        {
                            door.Open();
                        }
                    }
                }
            }

            if (wasTouched)
            {
                float t = (float)(totalTime - timeWhenTouched);
                if (t > 0)
                {
                    // The offset grows with elapsed seconds and is capped at 0.1. At 0.05 s after
                    // the touch the button sits 0.05 lower; from 0.1 s on it stays 0.1 lower. On
                    // the touching frame t is 0, so it has not moved yet.
                    position = basePosition + new Vector3(0, -Math.Min(0.1f, t), 0);
                }
            }
        }
        #endregion
    }
}
