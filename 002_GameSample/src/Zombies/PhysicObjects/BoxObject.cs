/*
 * Builds a JigLibX rigid body with one box collision primitive of the given side lengths at a
 * position. When drawn, it sets the effect's diffuse colour from the object's color.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using SgMotion;
using IndieEngine;
using SynapseGaming.LightingSystem.Core;

namespace GameSample.Zombies.PhysicObjects
{
    /// <summary>
    /// Represents a box with various properties.
    /// </summary>
    public class BoxObject : PhysicObject
    {
        public BoxObject(Game game, Model model, Vector3 sideLengths,
            Matrix orientation, Vector3 position)
            : base(game, model)
        {
            body = new Body();
            collision = new CollisionSkin(body);
            // The box corner sits at minus half the side lengths, which centres the box on the
            // body origin. The material gives elasticity 0.8, static roughness 0.8 and dynamic
            // roughness 0.7.
            collision.AddPrimitive(new Box(-0.5f * sideLengths, orientation, sideLengths),
                new MaterialProperties(0.8f, 0.8f, 0.7f));
            body.CollisionSkin = collision;

            // SetMass returns the centre of mass; shifting the skin by −com afterwards puts that
            // centre at the body's origin.
            Vector3 com = SetMass(1.0f);
            // The orientation argument only rotates the box primitive; the body itself starts
            // unrotated.
            body.MoveTo(position, Matrix.Identity);
            collision.ApplyLocalTransform(new JigLibX.Math.Transform(-com, Matrix.Identity));

            body.EnableBody();

            scale = sideLengths;
        }

        public override void ApplyEffects(BasicEffect effect)
        {
            effect.DiffuseColor = color;
        }
    }
}
