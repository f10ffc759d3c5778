/*
 * Builds a collision-only plane with normal +Z at distance d and registers its skin with the
 * current JigLibX physics system.
 */
namespace GameSample.Zombies.PhysicObjects
{
    using JigLibX.Collision;
    using JigLibX.Geometry;
    using JigLibX.Math;
    using JigLibX.Physics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    class PlaneObject : PhysicObject
    {
        public PlaneObject(Game game, Model model, float d)
            : base(game, model)
        {
            body = new Body();
            collision = new CollisionSkin(null);

            collision.AddPrimitive(new JigLibX.Geometry.Plane(new Vector3(0,0,1), d), new MaterialProperties(0.2f, 0.7f, 0.6f));

            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(collision);
        }

        /// <summary>
        /// Nothing is set on the effect, so the plane's rendering is left unchanged.
        /// </summary>
        public override void ApplyEffects(BasicEffect effect)
        {
        }
    }
}
