/*
 * Builds the physics body for a bowling pin. Its collision skin combines a capsule, a small box
 * and a sphere, all with the same material settings. The body gets a mass of 0.5 and is moved to
 * the given pose. The pin is drawn at ten times model scale, with its color used as the diffuse
 * color.
 */
using JigLibX.Collision;
using JigLibX.Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Math;
using JigLibX.Physics;


namespace GameSample.Zombies.PhysicObjects
{
    public class BowlingPin : PhysicObject
    {
        public BowlingPin(Game game, Model model, Matrix orientation, Vector3 position)
            : base(game, model)
        {
            body = new Body();
            collision = new CollisionSkin(body);

            Primitive boxPrim;
            boxPrim = new Capsule(
                Vector3.Zero,
                Matrix.Identity, 0.1f, 1.3f);
            Primitive boxPrim2;
            boxPrim2 = new Box(
                new Vector3(-0.1f, -0.1f, -0.1f),
                Matrix.Identity, Vector3.One * 0.2f);
            Primitive boxPrim3;
            boxPrim3 = new Sphere(
                new Vector3(0f, 0f, 0.3f),
                0.3f);
            collision.AddPrimitive(boxPrim,
                new MaterialProperties(0.1f, 0.5f, 0.5f));
            collision.AddPrimitive(boxPrim2,
                new MaterialProperties(0.1f, 0.5f, 0.5f));
            collision.AddPrimitive(boxPrim3,
                new MaterialProperties(0.1f, 0.5f, 0.5f));
            body.CollisionSkin = collision;

            Vector3 com = SetMass(0.5f);

            body.MoveTo(position, orientation);
            // Shifting the primitives by minus the centre of mass that SetMass returned centres
            // the skin on the body's origin.
            collision.ApplyLocalTransform(new Transform(-com, Matrix.Identity));
            body.EnableBody();

            scale = Vector3.One * 10;

        }
        public override void ApplyEffects(BasicEffect effect)
        {
            effect.DiffuseColor = color;
        }

    }
}
