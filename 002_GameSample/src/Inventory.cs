/*
 * Inventory screen logic over a player's item list. open binds the player and selects the last
 * item, and Update is where using, dropping and reordering act on player.items at activeItem.
 */
using System;
using IndieEngine; using IndieEngine.Components;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework;

namespace GameSample
{
    class Inventory : D2Component
    {
        /// <summary>
        /// Page size, used only to derive currentPage from activeItem.
        /// </summary>
        private const int itemsPerPage = 10;
        private Player player;
        private int currentPage;
        /// <summary>
        /// Index into player.items. Every action indexes the list with it, so it has to stay within
        /// the list bounds.
        /// </summary>
        private int activeItem;

        public Inventory(GameObject gameObject)
            : base(gameObject, true)
        { }

        public void open(Player player)
        {
            this.player = player;

            // Selects the newest item. With 25 items activeItem is 24 and currentPage is 24 / 10 =
            // 2; with an empty list it is -1 and the page is 0, since integer division truncates
            // toward zero.
            activeItem = player.items.Count - 1;
            currentPage = activeItem / itemsPerPage;
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            int yScroll = 0;
            if(yScroll == 1)
            {
                activeItem--;
            }
            if(yScroll == -1)
            {
                activeItem++;
            }

            char key = 'x';
            if (key == ' ' && player.items.Count > 0)
            {
                int tmpint = player.items[activeItem].use(player);
                if (tmpint == 1)
                {
                    player.items.RemoveAt(activeItem);
                    // After a removal the index may equal the new count, one past the end.
                    // Stepping back keeps it on the last item, and it stays 0 once the list
                    // empties.
                    if (activeItem == player.items.Count && activeItem > 0)
                        activeItem--;
                }
            }

            if (key == 'd' && player.items.Count != 0)
            {
                bool used = false;

                if (player.items[activeItem] is Armour)
                {
                    used = ((Armour)player.items[activeItem]).getUsed();
                }
                if (player.items[activeItem] is Weapon)
                {
                    used = ((Weapon)player.items[activeItem]).getUsed();
                }
                // Equipped armour or a wielded weapon is not dropped, so its bonus can still be
                // removed through use.
                if (!used)
                {
                    player.items.RemoveAt(activeItem);
                    if (activeItem == player.items.Count && activeItem > 0)
                        activeItem--;
                }
            }

            if (key == 'K' && activeItem > 0)
            {
                Item nacasovac = player.items[activeItem];
                player.items[activeItem] = player.items[activeItem - 1];
                player.items[activeItem - 1] = nacasovac;
            }
            if (key == 'M' && activeItem < player.items.Count - 1)
            {

                Item nacasovac = player.items[activeItem];
                player.items[activeItem] = player.items[activeItem + 1];
                player.items[activeItem + 1] = nacasovac;
            }
        }
    }
}
