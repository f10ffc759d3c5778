/*
 * A health pickup sharing one model, which loadContent must load before any instance is built. On
 * collection it runs the base pickup, heals the player and shows a "100% Health" label just above
 * the item.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using IndieEngine;

namespace GameSample.Zombies
{
    class HealthItem : Item
    {
        static Model staticModel;

        public static void loadContent()
        {
            staticModel = TheGame.Get.Content.Load<Model>("Items/health");
        }

        public HealthItem()
        {
            setModel(staticModel);
        }

        public override void collect(Player collectingPlayer)
        {
            base.collect(collectingPlayer);

            // heal
            collectingPlayer.heal();

            Level.Get.addFloatingString("100% Health", Color.White, Position.toVector3(0.35f));

        }
    }
}
