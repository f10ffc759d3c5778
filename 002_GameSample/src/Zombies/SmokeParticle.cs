/*
 * Defines the "rocket_smoke" particle: loadContent registers its texture under that name, and
 * update sharpens the base fade, grows the puff and slows its sideways drift.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using JigLibX.Geometry;
using JigLibX.Physics;
using SynapseGaming.LightingSystem.Core;

namespace GameSample.Zombies
{
    public class SmokeParticle : Particle
    {
        public static void loadContent()
        {
            ParticleType type = new ParticleType();
            type.texture = TheGame.Get.Content.Load<Texture2D>("Items/Weapons/smoke");
            type.name = "rocket_smoke";
            ParticleManager.Get.addParticleType(type);
        }
        /// <summary>
        /// Resets a pooled smoke particle to size 3 and a fade from 0.5 to 2, the same values as
        /// the constructor; createExplosion then overrides them.
        /// </summary>
        public override void construct()
        {
            base.construct();
            this.BaseSize = 3f;
            BlendOneTime = 0.5f;
            BlendZeroTime = 2f;
        }
        public SmokeParticle()
            : base()
        {

            this.BaseSize = 3f;
            BlendOneTime = 0.5f;
            BlendZeroTime = 2f;
        }

        public override void update(float time)
        {
            base.update(time);
            // Cubes the alpha written by base.update, so 128 becomes about 32.
            particleColor.A = (byte)(255f * (ParticleColor.A / 255f * ParticleColor.A / 255f * ParticleColor.A / 255f));

            // Only the growth term uses BaseSize: with BaseSize 3, lifeTime 1 and blendZeroTime 2,
            // Size = 0.6 + 0.5 × 0.6 × 3 = 1.5.
            Size = 0.6f + lifeTime / blendZeroTime * 0.6f * BaseSize;
            // Reduces the X speed toward zero by 0.65 × time on each update; Math.Sign of zero is
            // 0, so no drag applies once X is exactly zero.
            MovementVector -= new Vector3(0.65f * time * Math.Sign(MovementVector.X), 0, 0);
        }
    }
}
