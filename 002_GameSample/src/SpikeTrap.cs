/*
 * Defines a trap whose spikes rise and sink on a timed cycle and kill the first player touching
 * them while mostly out. The cycle is rise over changeTime, stay out for visibleTime, sink over
 * changeTime, then stay hidden for hiddenTime. Update turns the cycle time into visibleProgress.
 * An alwaysOn trap checks damage every frame, plays no sound and is drawn fully out. The damage
 * polygon is a trapezoid rotated to the trap's facing by UpdateDirection. Draw renders the spike
 * model slid out along that facing by visibleProgress.
 */
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using System.Xml.Linq;
using System.Globalization;
using IndieEngine;

namespace GameSample
{
    public class SpikeTrap : AdvancedElement
    {
        /// <summary>
        /// 0 means fully hidden and 1 means fully out. Update sets it and Draw reads it.
        /// </summary>
        private float visibleProgress;
        private float hiddenTime = 1f;
        private float visibleTime = 1f;
        private float changeTime = 0.1f;
        private bool alwaysOn = true;
        Polygon isTouchingMePolygon;

        public float HiddenTime
        {
            get { return hiddenTime; }
            set { this.hiddenTime = value; }
        }
        public float VisibleTime
        {
            get { return visibleTime; }
            set { this.visibleTime = value; }
        }

        public float ChangeTime
        {
            get { return changeTime; }
            set { this.changeTime = value; }
        }

        public bool AlwaysOn
        {
            get { return alwaysOn; }
            set { this.alwaysOn = value; }
        }

        public SpikeTrap(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.spikeBlockModelComponent;
            // Starting at Up instead of Fixed lets the Direction setter accept later changes.
            SetBaseDirection(ElementDirection.Up);
        }

        public override void Initialize()
        {
            base.Initialize();
            collider = Level.Get.CreateCollider(this, true);

            isTouchingMePolygon = Level.Get.CreateCollider(this, false);
            // The base Initialize already ran UpdateDirection before this polygon existed, when
            // the null check skipped the polygon setup, so it runs again here.
            UpdateDirection();
        }

        public override void Update(double totalTime)
        {
            // This is set before base.Update so this frame's modulo uses the current timings. The
            // defaults give 0.1 + 1 + 0.1 + 1 = 2.2 s.
            cycleLength = changeTime + hiddenTime + changeTime + visibleTime;
            base.Update(totalTime);

            if (currentCycleTime < changeTime)
            {
                // Example: changeTime 0.1 and cycle time 0.05 give 0.5.
                visibleProgress = currentCycleTime / changeTime;

                if(!alwaysOn)
                    SoundModule.Get.playContinuousSound(Level.spike, SoundVolume());
            }
            else if (currentCycleTime < changeTime + visibleTime)
                visibleProgress = 1f;
            else if (currentCycleTime < changeTime + visibleTime + changeTime)
            {
                // Example with the defaults: cycle time 1.15 gives 1 - (1.15 - 0.1 - 1) / 0.1 =
                // 0.5.
                visibleProgress = 1f - (currentCycleTime - changeTime - visibleTime) / changeTime;

                if (!alwaysOn)
                    SoundModule.Get.playContinuousSound(Level.spike, SoundVolume());
            }
            else
                visibleProgress = 0f;

            // With changeTime 0.1, damage applies from 0.07 s into the rise until 0.03 s into the
            // sink, plus the whole visible phase.
            bool thresholdHit = visibleProgress > 0.7f;

            if (thresholdHit || alwaysOn)
                Damage(isTouchingMePolygon);

            if (alwaysOn)
                visibleProgress = 1f;     
        }
        public override void UpdateDirection()
        {
            base.UpdateDirection();
            if (isTouchingMePolygon != null)
            {     
                // The trapezoid is laid out for the Up facing: a 0.4-wide top at y 0.5 and a
                // 0.8-wide bottom at y 0.1.
                Vector2[] points = new Vector2[] { new Vector2(-0.2f, 0.5f), new Vector2(0.2f, 0.5f), new Vector2(0.4f, 0.1f), new Vector2(-0.4f, 0.1f) };
                isTouchingMePolygon.Points = points;
                isTouchingMePolygon.Position = basePosition.toVector2();
                Vector2[] rotated = new Vector2[isTouchingMePolygon.Points.Length];
                for (int i = 0; i < isTouchingMePolygon.Points.Length; i++)
                    rotated[i] = Vector2.Transform(isTouchingMePolygon.Points[i], Matrix.CreateRotationZ(rotation.Z));
                isTouchingMePolygon.Points = rotated;

                // The origin sits 0.4 out from the base along the facing. For Up that is (0, 0.4);
                // for Right, with rotation -pi/2, it is (0.4, 0).
                isTouchingMePolygon.Position = basePosition.toVector2() + Vector2.Transform(new Vector2(0f, 0.4f), Matrix.CreateRotationZ(rotation.Z));
            }
        }
        public override void Draw(DrawParameters drawParameters)
        {
            base.Draw(drawParameters);
            // base.Draw has drawn the block. The shared transform is rewritten so the spike model
            // sits up to 0.3 further along the facing, scaled by visibleProgress.
            Level.Get.posRotScaleComponent.Rotation = rotation;
            Level.Get.posRotScaleComponent.Position = position + visibleProgress * Vector3.Transform(new Vector3(0f, 0.3f, 0f), Matrix.CreateRotationZ(rotation.Z));
            Level.Get.spikesModelComponent.draw(drawParameters);
        }

        public override void SaveAttributes(System.Xml.Linq.XElement xElement)
        {
            base.SaveAttributes(xElement);
            xElement.SetAttributeValue("hiddenTime", hiddenTime.ToString(CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("visibleTime", visibleTime.ToString(CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("changeTime", changeTime.ToString(CultureInfo.InvariantCulture));
            // bool text is written as True or False, which LoadBoolAttribute reads back.
            xElement.SetAttributeValue("alwaysOn", alwaysOn.ToString(CultureInfo.InvariantCulture));
        }

        public override void LoadAttributes(System.Xml.Linq.XElement xElement)
        {
            base.LoadAttributes(xElement);

            hiddenTime = LoadFloatAttribute("hiddenTime", xElement);
            visibleTime = LoadFloatAttribute("visibleTime", xElement);
            changeTime = LoadFloatAttribute("changeTime", xElement);
            // An absent alwaysOn attribute loads as false, not the field's initial true. Absent
            // timings load as 0.
            alwaysOn = LoadBoolAttribute("alwaysOn", xElement);
        }
    }
}
