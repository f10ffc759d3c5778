using System;
using Microsoft.Xna.Framework;
using IndieEngine;
using IndieEngine.Components;
using SgMotion.Controllers;

namespace GameSample.TennisGame
{
    /// <summary>
    /// Drives the legs of a tennis player: its model's base animation controller runs while the
    /// player moves and stands idle otherwise, faster the faster the movement.
    /// </summary>
    class LegsControllerComponent : GameObjectComponent
    {
        ModelComponent modelComponent;

        /// <summary>
        /// Movement of this frame, X sideways and Y forward, each from -1 to 1.
        /// </summary>
        public Vector2 Move { get; set; }

        public LegsControllerComponent(GameObject owner)
            : base(owner)
        {
            modelComponent = owner.FindComponentByType<ModelComponent>();
        }

        public override void Update(TimeSpan timeSpan)
        {
            AnimationController legs = modelComponent.AnimationControllers[0];
            string clipName = Move == Vector2.Zero ? "idle" : "run";
            if (!legs.IsPlaying || legs.CurrentClip.Name != clipName)
            {
                legs.CrossFade(modelComponent.AnimatedModel.AnimationClips[clipName], TimeSpan.FromMilliseconds(200));
                legs.LoopEnabled = true;
            }
            legs.Speed = 3f * Math.Max(1, Move.Length());
        }
    }
}
