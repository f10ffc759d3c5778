/*
 * Defines a solid block that drops away one second after the player steps onto it. Update watches
 * a slightly wider touch polygon. The first contact while the first player is neither falling nor
 * jumping records the time and emits dust. One second later the solid collider is disabled and the
 * collapse sound plays. From then on the block sinks along a quadratic curve while fading and
 * tilting. Reset restores the collider, position, transparency and rotation, so the block can
 * trigger again.
 */
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using IndieEngine;

namespace GameSample
{
    public class CollapsingBlock : AdvancedElement
    {
        Polygon isTouchingMePolygon;
        bool wasTouched;
        double timeWhenTouched;
        public CollapsingBlock(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.collapsingBlockModelComponent;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The solid collider that the player stands on.
            collider = Level.Get.CreateCollider(this, true);

            isTouchingMePolygon = Level.Get.CreateCollider(this, false);
            // The touch area is 1.1 wide by 1.0 tall, and the next line moves it up by 0.1.
            Vector2[] points = new Vector2[] { new Vector2(-0.55f, 0.5f), new Vector2(0.55f, 0.5f), new Vector2(0.55f, -0.5f), new Vector2(-0.55f, -0.5f) };
            isTouchingMePolygon.Points = points;
            isTouchingMePolygon.Position += new Vector2(0f, 0.1f);
        }

        public override void Reset()
        {
            base.Reset();
            wasTouched = false;
            position = basePosition;
            collider.enabled = true;
            transparency = 1f;
            rotation = Vector3.Zero;
        }

        public override void Update(double totalTime)
        {
            base.Update(totalTime);
            // Falling and jumping states are excluded, so passing through the touch area mid-air
            // does not start the collapse.
            if (!wasTouched && CollidesWithPlayer(isTouchingMePolygon) 
                && !(Level.Get.Players[0].machine.CurrentState is Player.PlayerStateMachine.StateFalling)
                && !(Level.Get.Players[0].machine.CurrentState is Player.PlayerStateMachine.StateJumping))
            {
                wasTouched = true;
                timeWhenTouched = totalTime;
                TheGame.Get.ParticleManager.TriggerParticle("Dust", position + new Vector3(0f, -0.2f, 0f));
            }
            if (wasTouched)
            {
                // Subtracting 1.0 gives the one-second delay before the block moves.
                float deltaTime = (float)(totalTime - timeWhenTouched - 1.0f);
                if (deltaTime > 0)
                {
                    // The collider is still enabled only on the first frame past the delay, so the
                    // sound plays once per collapse.
                    if(collider.enabled)
                        SoundModule.Get.playSingleSound(Level.collapse , SoundVolume());
                    collider.enabled = false;
                    // Example: 0.5 s into the fall the drop is 0.25 * 12 = 3 units, transparency
                    // is 1.5 - 1.5 = 0 and tilt is -0.2 rad. The block stays fully opaque until
                    // 1/6 s.
                    position = basePosition + new Vector3(0f, -deltaTime * deltaTime * 12f, 0f);
                    transparency = MathHelper.Clamp(1.5f - deltaTime * 3f, 0f, 1f);
                    rotation = new Vector3(0f, 0f, -deltaTime * 0.4f);
                }

            }
        }
    }
}
