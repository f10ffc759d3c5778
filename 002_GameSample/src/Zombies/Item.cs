/*
 * A collectible pickup that grows in, bobs and spins, and is taken by whichever of the first two
 * players is nearer once that player is alive and within 1 unit. Update picks the player, calls
 * collect exactly once, then shrinks the item until it is marked for removal. Separately, after
 * RemoveAfter seconds of life the item is marked for removal and its scene object is removed.
 * PreUpdate turns the lifetime and the growth factor into the model's offset, rotation and scale,
 * and copies them to the scene object.
 */
using System;
using System.Collections.Generic;

using IndieEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace GameSample.Zombies
{
    public class Item : PhysicalObject
    {
        /// <summary>
        /// Set right after collect runs, so collect fires only once; it also switches the scale
        /// from growing to shrinking.
        /// </summary>
        protected bool collected;

        private float removeAfter;
        public float RemoveAfter
        {
            get { return removeAfter; }
            set { removeAfter = value; }
        }

        /// <summary>
        /// Growth factor multiplied into the model scale in PreUpdate; it starts at 0.01 and is
        /// capped at 1.
        /// </summary>
        private float scale;

        public Item()
        {
            IsAffectedByGravity = true;
            actionOnLevelCollision = ActionOnLevelCollision.STOP;
            removeAfter = 15f;
            scale = 0.01f;
        }
        public override void setModel(Model model)
        {
            base.setModel(model);
            modelComponent.SceneObject.Visibility = ObjectVisibility.Rendered;
        }

        public static void loadContent()
        {

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float time = gameTime.ElapsedSeconds();

            // Assumes at least one player; player 0 wins ties because the second player must be
            // strictly nearer.
            Player player = ZombiesGame.Get.Players[0];
            if (ZombiesGame.Get.Players.Count > 1)
                if ((ZombiesGame.Get.Players[1].Position - Position).Length() < Vector2.Distance(ZombiesGame.Get.Players[0].Position, Position))
                    player = ZombiesGame.Get.Players[1];

            if (!collected && !player.IsDead && Vector2.Distance(player.Position, Position) < 1)
            {
                collect(player);
                collected = true;
            }

            // At 3 per second, growing from 0.01 to 1 takes about 0.33 s, and shrinking from 1 to
            // 0 after collection takes about 0.33 s.
            if (!collected)
                scale = Math.Min(1, scale + time*3);
            else
                scale -= time * 3;

            if (scale <= 0)
                MarkedForRemove = true;


            // Despawns uncollected items once LifeTime passes RemoveAfter, which defaults to 15
            // seconds.
            if (LifeTime > RemoveAfter)
            {
                MarkedForRemove = true;
                GraphicsModule.Get.SceneInterface.ObjectManager.Remove(modelComponent.SceneObject);
            }
        }

        public override void PreUpdate()
        {
            base.PreUpdate();
            // The model is lifted 1.3 units, plus a sine bob of ±0.05 at 3.57 radians per second
            // of lifetime.
            posRotScaleComponent.Position += new Vector3(0, 1.3f + 0.05f*(float)Math.Sin(LifeTime*3.57f), 0);
            posRotScaleComponent.Rotation = new Vector3((float)(-Math.PI / 2), LifeTime * 2.14f, 0);
            // After 11 seconds the scale drops to 1× from 1.5× for the first 0.38 of each whole
            // second, which makes the item pulse before the default 15-second removal.
            if (LifeTime > 11 && LifeTime % 1 < 0.38f)
                posRotScaleComponent.Scale = new Vector3(1) * scale;
            else
                posRotScaleComponent.Scale = new Vector3(1.5f) * scale;
            

            modelComponent.CopyPosRotScaleToSceneObject();

        }
    
        /// <summary>
        /// Removes only the scene object; subclasses override this to grant the reward and call the
        /// base.
        /// </summary>
        public virtual void collect(Player collectingPlayer)
        {
            GraphicsModule.Get.SceneInterface.ObjectManager.Remove(modelComponent.SceneObject);
        }  
    }
}
