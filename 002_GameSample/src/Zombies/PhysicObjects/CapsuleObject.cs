/*
 * Creates a JigLibX rigid body with a single capsule collision primitive and draws it with the
 * base PhysicObject model scaled to the capsule. The body is placed so the collision shape lands
 * at the given position despite the offset SetMass returns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Collision;
using IndieEngine;

namespace GameSample.Zombies.PhysicObjects
{
    public class CapsuleObject : PhysicObject
    {
        public CapsuleObject(Game game, Model model, float radius, float length,
            Matrix orientation, Vector3 position)
            : base(game, model)
        {
            body = new Body();
            collision = new CollisionSkin(body);
            // The capsule starts at (-0.5, 0, 0) rotated by the orientation and uses the bouncy
            // material.
            collision.AddPrimitive(new Capsule(Vector3.Transform(new Vector3(-0.5f, 0.0f, 0.0f), orientation),
                orientation, radius, length), (int)MaterialTable.MaterialID.BouncyNormal);

            body.CollisionSkin = collision;
            // The body is moved by the translation SetMass returns and the skin is shifted back by
            // the same amount, so the shape keeps its place relative to position.
            Vector3 translation = SetMass(10.0f);

            body.MoveTo(position + translation, Matrix.Identity);
            collision.ApplyLocalTransform(new Transform(-translation, Matrix.Identity));
            body.EnableBody();
            // Draw scale: radius on two axes and half the length on the third.
            scale = new Vector3(radius, radius, length / 2);
        }

        public override void ApplyEffects(BasicEffect effect)
        {
            effect.DiffuseColor = color;
        }
    }
}
