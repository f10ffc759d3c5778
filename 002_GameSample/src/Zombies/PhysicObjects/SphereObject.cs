using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Collision;

namespace GameSample.Zombies.PhysicObjects
{
    /// <summary>
    /// A JigLibX sphere body with a mass of 10, drawn with a model scaled to the sphere's radius.
    /// </summary>
    public class SphereObject : PhysicObject
    {
        public SphereObject(Game game, Model model, float radius,
                            Matrix orientation, Vector3 position)
            : base(game, model)
        {
            this.body = new Body();
            this.collision = new CollisionSkin(this.body);

            // Using the center of 'Vector3.Zero * 5f' as referance.
            this.collision.AddPrimitive(new Sphere(Vector3.Zero * 5f, radius),
                new MaterialProperties(0.5f, 0.7f, 0.6f));

            this.body.CollisionSkin = this.collision;

            // SetMass gives back the center of mass, and the body is offset by it so the sphere is
            // placed relative to its center.
            Vector3 com = SetMass(10f);

            this.body.MoveTo(position + com, orientation);
            this.body.EnableBody();

            // Since our input model is a sphere of radius 1, we can use
            // the radius of the sphere as scale to scale to correct
            // collision sphere to the drawn model
            this.scale = Vector3.One * radius;
        }

        public override void ApplyEffects(BasicEffect effect)
        {
            effect.DiffuseColor = color;
        }
    }
}
