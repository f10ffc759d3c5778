/*
 * Builds a JigLibX rigid body whose collision skin is three boxes sharing one material. The skin
 * is a 6×1×1 slab spanning x -3..3 and y 0..1, with two 1×4×1 legs at x -3..-2 and 2..3 reaching
 * from y -3 up into the slab. The skin is completed and attached before SetMass, whose centre of
 * mass is then used to re-centre it. The effect hook is left empty.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using JigLibX.Geometry;
using JigLibX.Utils;
using JigLibX.Collision;
using JigLibX.Math;
using JigLibX.Physics;
#endregion

namespace GameSample.Zombies.PhysicObjects
{
    public class TestObject : PhysicObject
    {
        public TestObject(Game game, Model model)
            : base(game, model)
        {
            body = new Body();
            collision = new CollisionSkin(body);

            // Each Box is given a corner position, an identity orientation and side lengths, so
            // the legs overlap the slab by one unit.
            Box boxSkin = new Box(new Vector3(-3.0f, 0.0f, -0.5f),
                Matrix.Identity, new Vector3(6.0f, 1.0f, 1.0f));

            Box boxSkin2 = new Box(new Vector3(-3.0f, -3.0f, -0.5f),
                Matrix.Identity, new Vector3(1.0f, 4.0f, 1.0f));

            Box boxSkin3 = new Box(new Vector3(2.0f, -3.0f, -0.5f),
                Matrix.Identity, new Vector3(1.0f, 4.0f, 1.0f));

            collision.AddPrimitive(boxSkin,
                new MaterialProperties(0.2f, 0.7f, 0.6f));
            collision.AddPrimitive(boxSkin2,
                new MaterialProperties(0.2f, 0.7f, 0.6f));
            collision.AddPrimitive(boxSkin3,
                new MaterialProperties(0.2f, 0.7f, 0.6f));
            // The skin must hold all three primitives before SetMass is called below, because the
            // centre of mass it returns is applied to this skin.
            body.CollisionSkin = collision;

            Vector3 com = SetMass(1.0f);

            // Placed 10 units up, unrotated, before the body is enabled; the skin is moved by the
            // negative centre of mass so the body origin sits on it.
            body.MoveTo(Vector3.Up * 10.0f, Matrix.Identity);
            collision.ApplyLocalTransform(new Transform(-com, Matrix.Identity));
            body.EnableBody();
        }

        /// <summary>
        /// Makes no changes, so the effect is used as the caller configured it.
        /// </summary>
        public override void ApplyEffects(BasicEffect effect)
        {
        }
    }
}
