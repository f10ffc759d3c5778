/*
 * Defines the additive, unlit "explosion" particle. loadContent registers its texture and blend
 * settings with ParticleManager under that name. update reshapes the base fade into a steeper
 * alpha curve and grows the particle over its life.
 */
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
    class ExplosionParticle : Particle
    {
        public static void loadContent()
        {
            ParticleType type = new ParticleType();
            type.texture = TheGame.Get.Content.Load<Texture2D>("Items/Weapons/Explosion");
            type.name = "explosion";
            type.blendMode = ParticleType.Mode.Additive;
            type.disableLightning = true;
            type.depthTestFunction = CompareFunction.LessEqual;
            ParticleManager.Get.addParticleType(type);
        }

        /// <summary>
        /// Resets a pooled particle for reuse: a reused one fades between 0.5 and 2, while a newly
        /// built one uses the constructor's 0.3 and 1.5.
        /// </summary>
        public override void construct()
        {
            base.construct();
            this.BaseSize = 3f;
            BlendOneTime = 0.5f;
            BlendZeroTime = 2f;
        }


        public ExplosionParticle()
            : base()
        {

            BlendOneTime = 0.3f;
            BlendZeroTime = 1.5f;
        }

        public override void update(float time)
        {
            base.update(time);
            // Cubes the normalised alpha that base.update has just written: 128 becomes 255 ×
            // 0.502³ ≈ 32, so the particle turns transparent faster.
            particleColor.A = (byte)(255f * (ParticleColor.A / 255f * ParticleColor.A / 255f * ParticleColor.A / 255f));
            // Grows linearly from 3 × BaseSize at birth to 6 × BaseSize when lifeTime reaches
            // blendZeroTime.
            Size = (3f + lifeTime / blendZeroTime * 3f) * BaseSize;
        }
    }
}
