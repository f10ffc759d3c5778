/*
 * Camera is a GameObject that owns a position and rotation component and registers itself with the
 * graphics module when constructed. It builds a look-at view matrix from its own position. The
 * point it looks at comes, in rising precedence, from its own rotation, from a fixed point set
 * with SetTarget(Vector3), or from another object's component set with
 * SetTarget(PosRotScaleComponent). ClearTarget drops both targets.
 */
#region Using Statements
using System;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace IndieEngine
{
    public class Camera : GameObject
    {
        #region Properties/Fields

        private PosRotScaleComponent posRotScaleComponent;

        public PosRotScaleComponent PosRotScaleComponent { get { return posRotScaleComponent; } }

        private float fieldOfView = 60;
        public float FieldOfView { get { return fieldOfView; } set { fieldOfView = value; } }

        private bool isTargetVectorSet;
        private Vector3 targetVector;
        private bool isTargetObjectSet;
        private PosRotScaleComponent targetPosRotScaleComponent;
        #endregion

        public Camera()
            : base()
        {
            posRotScaleComponent = new PosRotScaleComponent(this);
            GraphicsModule.Get.AddCamera(this);
        }

        /// <summary>
        /// The two SetTarget overloads do not clear each other, so both targets can be set at once;
        /// the object target then wins in GetViewMatrix.
        /// </summary>
        public void SetTarget(PosRotScaleComponent target)
        {
            isTargetObjectSet = true;
            targetPosRotScaleComponent = target;
        }

        public void SetTarget(Vector3 target)
        {
            isTargetVectorSet = true;
            targetVector = target;
        }

        /// <summary>
        /// Reports only a vector target; it throws when none is set, even if an object target is
        /// set.
        /// </summary>
        public Vector3 GetTarget()
        {
            if (!isTargetVectorSet)
                throw new System.Exception("Target not set");
            else
                return targetVector;
        }

        public void ClearTarget()
        {
            isTargetObjectSet = isTargetVectorSet = false;
            targetVector = Vector3.Zero;
            targetPosRotScaleComponent = null;
        }

        public Matrix GetViewMatrix()
        {
            Vector3 target = Vector3.Zero;
            if (!isTargetObjectSet && !isTargetVectorSet)
            {
                // Rotation X, Y and Z are used as yaw, pitch and roll; the target is one unit
                // along the rotated Forward vector from the camera's position.
                Matrix m = Matrix.CreateFromYawPitchRoll(posRotScaleComponent.Rotation.X, posRotScaleComponent.Rotation.Y, posRotScaleComponent.Rotation.Z);
                target = posRotScaleComponent.Position + Vector3.Transform(Vector3.Forward, m);
            }
            if (isTargetVectorSet)
            {
                target = targetVector;
            }
            if (isTargetObjectSet)
            {
                target = targetPosRotScaleComponent.Position;
            }
            return Matrix.CreateLookAt(posRotScaleComponent.Position, target, Vector3.Up);
        }
    }
}
