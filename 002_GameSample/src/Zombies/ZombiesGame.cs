#region File Description
//-----------------------------------------------------------------------------
// Game class: implements a minigame.
//-----------------------------------------------------------------------------
#endregion

#region Using directives
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using IndieEngine.Components.UI;
using IndieEngine.Components;
using GameSample.Zombies.PhysicObjects;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Submission;
using SynapseGaming.LightingSystem.Rendering;
#endregion

namespace GameSample.Zombies
{
    /// <summary>
    /// Zombie survival minigame. The constructor sets up the scene, lighting, bloom, HUD and
    /// players, then calls Restart. Each frame, PreUpdate may spawn an enemy. Update advances the
    /// night clock, ramps up difficulty, refreshes the HUD and checks the end conditions.
    /// PostUpdate resets the flag that limits health drops to one per frame.
    /// </summary>
    public class ZombiesGame : MiniGameBase
    {
        /// <summary>
        /// Length of the night in seconds, so 360 is six minutes. Every difficulty ramp in Update
        /// divides playingTime by this value.
        /// </summary>
        private const float timeToSurvive = 360;

        /// <summary>
        /// Holds null before the constructor runs and again after Clear.
        /// </summary>
        public static ZombiesGame Get
        {
            get { return ZombiesGame.instance; }
        }

        private static ZombiesGame instance;
        private List<Player> players = new List<Player>();
        public List<Player> Players { get { return players; } }
        /// <summary>
        /// Each HUD array is indexed by slot: slot 0 is anchored to the bottom and slot 1 to the
        /// top. With a single player, that player's data goes to slot 1 and slot 0 is hidden.
        /// </summary>
        protected UIText[] extraInfos = new UIText[2];
        protected UIImage[] extraInfoBackgrounds = new UIImage[2];
        protected UIImage[] healthBars = new UIImage[2];
        protected UIImage[] healthBarBGs = new UIImage[2];
        private static SceneEnvironment environment;
        private static LightRig lightRig;

        /// <summary>
        /// Must run before the constructor, which submits lightRig and environment and uses
        /// healthBarTexture.
        /// </summary>
        public static void LoadContent()
        {
            environment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Zombies_environment");
            lightRig = TheGame.Get.Content.Load<LightRig>("Level/Zombies_Light_Rig");
            healthBarTexture = TheGame.Get.Content.Load<Texture2D>("healthbar");
            Level.loadContent();
            Player.loadContent();
            Enemy.loadContent();
            MotionSwingComponent.LoadContent();
            ParticleManager.loadContent();
            Weapon.LoadContent();
            Shotgun.loadContent();
            Minigun.loadContent();
            Flamethrower.loadContent();
            RocketLauncher.loadContent();
            ExplosionParticle.loadContent();
            SmokeParticle.loadContent();
            PhysicsSystemGameObject.LoadContent();
            RagdollObject.loadContent();
            HealthItem.loadContent();
        }

        private float playingTime = 0f;
        private UIText timeUntilDawn;
        private static Texture2D healthBarTexture;

        public ZombiesGame()
        {
            // Assigned first so that objects created later in the constructor can reach the game
            // through Get.
            instance = this;
            MusicModule.Get.CurrentSet = 2;
            MusicModule.Get.playRandomFromCurrentSet();
            PhysicsSystemGameObject physicsSystem = new PhysicsSystemGameObject();

            //scene

            GraphicsModule.Get.SceneInterface.LightManager.Submit(lightRig);
            GraphicsModule.Get.SceneEnvironment = environment;

            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1f;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 0.85f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 1.04f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 0.93f;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.48f;

            //UI

            UIComponent uiComp = new UIComponent(this);
            timeUntilDawn = new UIText(uiComp.Root);
            timeUntilDawn.SetFont("small");
            timeUntilDawn.TextVerticalAlignment = UIElement.VerticalAlignmentType.Top;
            
            //Game Entities

            Level level = new Level();

            // Players spawn side by side, 2 units apart: player 0 at (9, 11) and player 1 at (11,
            // 11). Each takes the controller at the same index.
            for (int i = 0; i < TheGame.Get.Players.Length; i++)
            {
                Player player = new Player(TheGame.Get.IsPlayerFemale[i]);
                players.Add(player);
                player.Position = new Vector2(9 + i * 2, 11);
                player.Controller = TheGame.Get.Players[i];
            }


            // Moves the base class's score texts and their backgrounds 30 units to the right.
            for (int i = 0; i < scores.Length; i++)
            {
                UIImage bg = scoresBackgrounds[i];
                bg.Position += new Vector2(30, 0);
                UIText score = scores[i];
                score.Position += new Vector2(30, 0);

            }

            UIComponent uiComp2 = new UIComponent(this);
            for (int i = 0; i < 2; i++)
            {
                UIImage img = new UIImage(uiComp2.Root, UIMainMenuComponent.optionBackground);
                extraInfoBackgrounds[i] = img;
                img.Scale = 0.5f;
                // Index 1 anchors to the top and index 0 to the bottom, matching the HUD slot
                // layout used throughout.
                img.VerticalAlignment = (i == 1 ? UIElement.VerticalAlignmentType.Top : UIElement.VerticalAlignmentType.Bottom);
                img.HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                img.Color = new Color(Color.White, 200);
                extraInfos[i] = new UIText(uiComp2.Root);
                extraInfos[i].TextHorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                extraInfos[i].SetFont("smallest");
            }

            for (int i = 0; i < 2; i++)
            {
                UIImage img2 = new UIImage(uiComp2.Root, RenderTools.WhiteSquareTexture);
                img2.Color = Color.Black;
                healthBarBGs[i] = img2;
                healthBarBGs[i].Size = new Vector2(200, 23);
                img2.VerticalAlignment = (i == 1 ? UIElement.VerticalAlignmentType.Top : UIElement.VerticalAlignmentType.Bottom);
                img2.HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                healthBars[i] = new UIImage(uiComp2.Root, healthBarTexture);
                // The fill is 4 units smaller than its black background, leaving room for a 2-unit
                // border. The position offsets below push the background 140 units and the fill
                // 142 units toward the screen edge.
                healthBars[i].Size = healthBarBGs[i].Size - new Vector2(4, 4);
                healthBars[i].HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                healthBars[i].VerticalAlignment = (i == 1 ? UIElement.VerticalAlignmentType.Top : UIElement.VerticalAlignmentType.Bottom);
                if (i == 0)
                {
                    healthBarBGs[0].Position -= new Vector2(0, 140);
                    healthBars[0].Position -= new Vector2(-2, 142);
                }
                else
                {
                    healthBarBGs[1].Position += new Vector2(0, 140);
                    healthBars[1].Position += new Vector2(2, 142);
                }
            }

            // Re-registers the message and game-finished components with the graphics module after
            // the HUD components above were created.
            GraphicsModule.Get.RemoveDrawable2D(messageComponent);
            GraphicsModule.Get.AddDrawable2D(messageComponent);

            GraphicsModule.Get.RemoveDrawable2D(gameFinishedComponent);
            GraphicsModule.Get.AddDrawable2D(gameFinishedComponent);

            // The slot 1 text sits near the top and the slot 0 text near the bottom. Both then
            // move 70 units further out, together with their backgrounds.
            extraInfos[1].Position = new Vector2(3, 3);
            extraInfos[0].Position = new Vector2(3, -6);

            extraInfos[1].TextVerticalAlignment = UIElement.VerticalAlignmentType.Top;
            extraInfos[0].TextVerticalAlignment = UIElement.VerticalAlignmentType.Bottom;
            extraInfos[0].Position += new Vector2(0, -70);
            extraInfos[1].Position += new Vector2(0, 70);
            extraInfoBackgrounds[0].Position += new Vector2(0, -70);
            extraInfoBackgrounds[1].Position += new Vector2(0, 70);

            // In single-player, every slot 0 HUD element is hidden because Update writes the lone
            // player's stats into slot 1.
            if (TheGame.Get.Players.Length == 1)
            {
                scoresBackgrounds[0].IsHidden = true;
                scores[0].IsHidden = true;
                extraInfoBackgrounds[0].IsHidden = true;
                extraInfos[0].IsHidden = true;
                healthBarBGs[0].IsHidden = true;
                healthBars[0].IsHidden = true;
            }

            // Stays hidden until the game ends. Update then shows it at alpha 0 and fades it in.
            moreZombies = new UIText(messageComponent.Root);
            moreZombies.SetFont("small");
            moreZombies.TextVerticalAlignment = UIElement.VerticalAlignmentType.Bottom;
            moreZombies.Text.Append("Want more zombies? Try Yet Another Zombie Defense. (it's the game's name)\nFed up with zombies? Visit gamepicks.example for best Indie Games picks!");
            moreZombies.FontSize = 0.9f;
            moreZombies.ProcessText();
            moreZombies.IsHidden = true;

            // Starting camera pose. While play continues, Update re-aims the camera every frame.
            camera.PosRotScaleComponent.Position = new Vector3(-5.26f, 13.01f, -1.8f);
            camera.PosRotScaleComponent.Rotation = new Vector3(0f, -1.55f, 0f);

            GraphicsModule.Get.AddDrawableCustom3D(ParticleManager.Get);

            Restart();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Particles keep updating after the game is finished; only the fade-in of the closing
            // text runs in that state.
            ParticleManager.Get.update(gameTime.ElapsedSeconds());

            if (!gameFinished)
            {
                playingTime += gameTime.ElapsedSeconds();
                // The camera target is the midpoint of the players. For example, players at x = 0
                // and x = 10 put the target at x = 5.
                Vector3 textPosition = Players[0].posRotScaleComponent.Position;
                if (Players.Count > 1)
                {
                    textPosition += (Players[1].posRotScaleComponent.Position - Players[0].posRotScaleComponent.Position) * 0.5f;
                }
                timeUntilDawn.Text.Clear();
                timeUntilDawn.Text.Append("Time until dawn: ");
                // Shows the remaining seconds. At a playingTime of 100, it formats 260 seconds.
                CommonTools.AddTimeToString(timeUntilDawn.Text, timeToSurvive - playingTime);
                timeUntilDawn.ProcessText();

                // In single-player, the score goes into the top slot, scores[1], but still reads
                // scoreValues[0].
                if (TheGame.Get.Players.Length == 1)
                {
                    scores[1].Text.Clear();
                    scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
                    scores[1].Text.Append("\nZombies killed: ");
                    scores[1].Text.Append(scoreValues[0]);
                    scores[1].ProcessText();
                }
                else
                {
                    for (int i = 0; i < TheGame.Get.Players.Length; i++)
                    {
                        scores[i].Text.Clear();
                        scores[i].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[i]));
                        scores[i].Text.Append("\nZombies killed: ");
                        scores[i].Text.Append(scoreValues[i]);
                        scores[i].ProcessText();
                    }
                }

                for (int i = 0; i < TheGame.Get.Players.Length; i++)
                {
                    int index = i;
                    // Sends the only player's weapon and health info to slot 1, matching the HUD
                    // that stays visible.
                    if (TheGame.Get.Players.Length == 1)
                    {
                        index = 1;
                    }
                    extraInfos[index].Text.Clear();
                    extraInfos[index].Text.Append(Weapon.getDescriptionById(Players[i].getCurrentWeapon().getWeaponId()).name);
                    extraInfos[index].Text.Append("\nPower level: ");
                    // Adds 1 to powerLevel for display, so level 0 reads as "Power level: 1".
                    extraInfos[index].Text.Append(Players[i].getCurrentWeapon().powerLevel + 1);
                    extraInfos[index].ProcessText();

                    // Fill width is 200 * HealthBarValue - 4, never below 0. For example, 0.5 gives
                    // 96, and full health gives 196, which matches the background inner width.
                    healthBars[index].Size = new Vector2(Math.Max(0, 200 * players[i].HealthBarValue - 4), healthBars[index].Size.Y);
                }

                camera.SetTarget(textPosition);
                // Places the camera 10 units above the target and 9 units away along z.
                camera.PosRotScaleComponent.Position = textPosition + new Vector3(0, 10, 9);

                float speedMultiplier = 1f;
                float extraSpeedChance = 0f;

                // With t = playingTime / 360, the caps follow 2 + 50t living enemies, 10t weapon
                // drops, speed 1 + 1.5t, and extra-speed chance t². At 180 s (t = 0.5) that gives
                // 27, 5, 1.75 and 0.25. At the end it gives 52, 10, 2.5 and 1.
                maxEnemyCount = 2 + (int)((playingTime / timeToSurvive) * 50f);
                weaponsToDrop = (int)((playingTime / timeToSurvive) * 10f);
                speedMultiplier = 1f + (playingTime / timeToSurvive) * (1.5f);
                extraSpeedChance = 0f + (playingTime / timeToSurvive) * (playingTime / timeToSurvive);

                // When control key 127 reads true, the clock jumps to the end. The loop below then
                // kills every enemy, and the game ends as a survival.
                if (InputModule.Get.MainController.getBoolByControlKey(127))
                {
                    playingTime = timeToSurvive;
                }

                // Overwrites every enemy's speed values each frame, including the ones just
                // spawned. Once time is up, every living enemy is killed.
                foreach (Enemy enemy in Level.Get.Enemies)
                {
                    enemy.BaseSpeed = speedMultiplier;
                    enemy.BaseExtraSpeedChance = extraSpeedChance;
                    if (playingTime >= timeToSurvive && !enemy.IsDead)
                    {
                        enemy.die();
                    }
                }

                // The game ends when all players are dead (both of them in co-op) or when time
                // runs out. Time running out is tested first, so a frame that meets both
                // conditions shows the survival message.
                if ((Players[0].IsDead && (Players.Count == 1 || Players[1].IsDead))
                    || playingTime >= timeToSurvive)
                {
                    gameFinished = true;
                    messageText.Text.Clear();
                    if (playingTime >= timeToSurvive)
                    {
                        messageText.Text.Append("Congratulations! You survived the night!");
                        if (Players.Count == 1)
                        {
                            messageText.SetFont("small");
                            messageText.Text.Append("\n\nAnd you have made it in singleplayer mode!\nWe would give you an achievement if Indie Games had achievements ;).\n");
                        }
                    }
                    else
                    {
                        messageText.Text.Append("You are dead.\nBetter luck next time.");
                    }
                    moreZombies.IsHidden = false;
                    // Shown fully transparent here; the else branch below raises its alpha in
                    // later frames.
                    moreZombies.AlphaModifier = 0;
                    messageText.ProcessText();
                    messageComponent.PlayAnimationSet("show2");
                    // Returns here, skipping the rest of this frame's processing once the end
                    // screen starts.
                    return;
                }
            }
            else
            {
                // Fades in linearly over 3 seconds of gameFinishedTime. After 1.5 s the alpha is
                // 127; from 3 s on it is capped at 255.
                moreZombies.AlphaModifier = (byte)Math.Min(255, (255f * gameFinishedTime) / 3f);
            }
        }

        public override void NewGame()
        {
            base.NewGame();
            // Clears the current game and passes initializeZombies to TheGame.Clear.
            TheGame.Get.Clear(TheGame.Get.initializeZombies);
        }

        public override void Restart()
        {
            base.Restart();
            
        }

        public override void PreUpdate()
        {
            base.PreUpdate();
            // While the night lasts, each call has a 4% chance (about one in 25) to try placing an
            // enemy. PlaceRandomEnemy can still refuse because of its caps.
            if (playingTime < timeToSurvive && CommonTools.Random.randomFloat() < 0.04f)
            {
                PlaceRandomEnemy();
            }
            ParticleManager.Get.PreUpdate();
        }

        /// <summary>
        /// Reuses the first burrowed enemy if there is one. It places nothing when the living count
        /// has reached maxEnemyCount. A brand-new Enemy is created only if fewer than 30 enemies
        /// exist in total.
        /// </summary>
        private void PlaceRandomEnemy()
        {
            Enemy newEnemy = null;
            foreach (Enemy enemy in Level.Get.Enemies)
            {
                if (enemy.burrowed)
                {
                    newEnemy = enemy;
                    break;
                }
            }
            {
                int count = 0;
                foreach (Enemy enemy in Level.Get.Enemies)
                {
                    if (!enemy.IsDead)
                    {
                        count++;
                    }
                }
                if (count >= maxEnemyCount)
                {
                    return;
                }
            }
            // The cap of 30 limits only new allocations; reusing a burrowed enemy is still
            // allowed.
            if (newEnemy == null && Level.Get.Enemies.Count >= 30)
            {
                return;
            }
            if (newEnemy == null)
            {
                newEnemy = new Enemy(Enemy.EnemyType.Default);
            }
            else
            {
                // A reused enemy is rebuilt with construct before being positioned.
                newEnemy.construct();
            }

            // Takes the component-wise min and max of the player positions, so their midpoint is
            // the centre of the players' bounding box.
            Vector2 playerPosition = Players[0].Position;
            if (Players.Count > 1)
            {
                playerPosition = Vector2.Min(playerPosition, Players[1].Position);
            }

            Vector2 playerPosition2 = Players[0].Position;
            if (Players.Count > 1)
            {
                playerPosition2 = Vector2.Max(playerPosition2, Players[1].Position);
            }

            Vector2 playerCenter = (playerPosition + playerPosition2) / 2f;

            Vector2 playerToCenter = playerPosition - playerCenter;
            // This length is half the box diagonal. For players at (0, 0) and (6, 8), the centre
            // is (3, 4), the half-diagonal is 5, and the enemy appears 15 units from the centre. A
            // single player gives a distance of exactly 10.
            float playerToCenterLength = playerToCenter.Length();

            newEnemy.Position = playerCenter + (playerToCenterLength + 10f) * Extensions.normalizedSafeCopy(CommonTools.Random.randomHalfVector2());
            // Update overwrites BaseSpeed and BaseExtraSpeedChance for every enemy, so these spawn
            // values last only until that loop runs.
            newEnemy.MaxLifePoints = 2.4f;
            newEnemy.heal();
            newEnemy.BaseSpeed = 2.7f;
            newEnemy.BaseExtraSpeedChance = 0f;
        }

        public override void PostUpdate()
        {
            base.PostUpdate();
            ParticleManager.Get.PostUpdate();
            // Reset each frame so DropItem can create at most one health item per frame.
            healthCreatedThisFrame = false;
        }

        public override void Clear()
        {
            base.Clear();
            // Clearing nulls the static instance and empties the particle manager, then registers
            // the particle manager again as a custom 3D drawable.
            instance = null;
            ParticleManager.Get.clear();
            GraphicsModule.Get.AddDrawableCustom3D(ParticleManager.Get);
        }

        /// <summary>
        /// Indexed by player and displayed in the score texts during Update.
        /// </summary>
        public int[] scoreValues = new int[2];
        private UIText moreZombies;
        private int maxEnemyCount;
        /// <summary>
        /// Counts weapon drops so far. DropItem compares it with weaponsToDrop, which Update raises
        /// as the night goes on.
        /// </summary>
        private int droppedWeapons;
        private int weaponsToDrop;
        private bool healthCreatedThisFrame = false;
        
        /// <summary>
        /// Drops an item (if possible) at the given position
        /// </summary>
        public void DropItem(Vector2 position)
        {
            // Health is dropped only if no HealthItem exists, at least one player is at or below
            // 0.8 health, and none was created this frame. Otherwise a weapon drops while the
            // time-based quota allows; at 180 s the quota is 5. If neither applies, nothing drops.
            bool healthAllowed = true;
            foreach (GameObject go in TheGame.Get.GameObjects)
            {
                if (go is HealthItem)
                {
                    healthAllowed = false;
                }
            }
            // In co-op, health stays allowed if either player is at or below 0.8. For example,
            // players at 0.9 and 0.5 still allow a drop.
            if (Players[0].HealthBarValue > 0.8f)
            {
                if (Players.Count == 1 || Players[1].HealthBarValue > 0.8f)
                {
                    healthAllowed = false;
                }
            }
            if (healthCreatedThisFrame)
            {
                healthAllowed = false;
            }
            if (healthAllowed)
            {
                HealthItem healthItem = new HealthItem();
                healthItem.Position = position;
                // Blocks a second health drop from another kill in the same frame until PostUpdate
                // clears the flag.
                healthCreatedThisFrame = true;
            }
            else if (droppedWeapons < weaponsToDrop)
            {
                droppedWeapons++;
                Item weaponItem = new WeaponItem();
                weaponItem.Position = position;
            }
        }
    }
}
