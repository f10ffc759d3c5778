/*
 * Runs a memory mini-game in which a random sequence of four kinds of block is flipped over one
 * block at a time, hidden again, and then repeated by one or two players with four buttons.
 * Twenty-four blocks sit in three rows of eight. The middle row holds the sequence, the first row
 * takes the first player's guesses and the third row takes the second player's. Update drives a
 * shared set of phase timers (show, hide, guess, check, finish, game over), each -1 while idle,
 * and animates every block from its flags. Restart begins each round with one more block than the
 * last, and LoadContent must run before the constructor, which reads the models it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndieEngine;
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using SynapseGaming.LightingSystem.Culling;
using SynapseGaming.LightingSystem.Rendering;
using SynapseGaming.LightingSystem.Shadows;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Core;


namespace GameSample
{
    public class SequenceGame : MiniGameBase
    {
        enum Actions
        {
            GuessA = 401,
            GuessB,
            GuessX,
            GuessY
        }

        /// <summary>
        /// One of the twenty-four blocks; Update reads these flags every frame and turns them into
        /// position, scale and rotation.
        /// </summary>
        class Block :GameObject
        {
            public bool Uncovered { get; set; }
            /// <summary>
            /// Which of the four block models (0 to 3) the block shows; scoring compares this value
            /// between rows.
            /// </summary>
            public int Index { get; set; }
            /// <summary>
            /// Lift animation progress, kept in 0..1; it rises at 4 per second while Selected and
            /// falls at the same rate otherwise.
            /// </summary>
            public float SelectionValue { get; set; }
            public bool Selected { get; set; }
            /// <summary>
            /// While true the block grows in over ShowingTime; while false it is shrunk to a
            /// near-zero scale rather than removed.
            /// </summary>
            public bool Shown { get; set; }
            /// <summary>
            /// Seconds since the block was shown, capped at 0.25, which is the length of the
            /// grow-in.
            /// </summary>
            public float ShowingTime { get; set; }
        }

        const int NumBlocksInRow = 8;
        /// <summary>
        /// With five rounds starting at four blocks, the last round uses 4 + 4 = 8 blocks, exactly
        /// one row; raising NumRounds or FirstRoundBlocks past that would index beyond the sequence
        /// array and into the next row of blocks.
        /// </summary>
        const int NumRounds = 5;
        const int FirstRoundBlocks = 4;
        
        /// <summary>
        /// Shared by every instance and filled by LoadContent; indices 0 to 3 match the guess
        /// buttons A, B, X and Y in that order.
        /// </summary>
        static Model[] blockModels = new Model[4];
        static Model sequenceLevel;
        static SceneEnvironment environment;
        static LightRig lightRig;

        int selected;
        /// <summary>
        /// Running totals kept across rounds; index 0 is the first player and index 1 the second.
        /// </summary>
        int[] scoreValues = new int[2];
        bool introductionSkipped;

        /// <summary>
        /// Zero-based round number; it starts at -1 so that the first Restart makes it 0. A round
        /// shows FirstRoundBlocks + currentRound blocks.
        /// </summary>
        int currentRound; 
        int[] sequence = new int[NumBlocksInRow]; //Index of blockmodel
        /// <summary>
        /// Per player, how many guesses have been placed, which is also the column of that player's
        /// next guess block.
        /// </summary>
        int[] guessedBlocks=new int[2];
        /// <summary>
        /// Index = row * NumBlocksInRow + column: row 0 holds the first player's guesses, row 1 the
        /// sequence and row 2 the second player's guesses.
        /// </summary>
        List<Block> blocks= new List<Block>();
        
        /// <summary>
        /// Phase timers: each is -1 while its phase is idle and counts seconds up from 0 while
        /// active; Update ends a phase by setting its timer to -1 and the next timer to 0.
        /// </summary>
        float blocksShowingTime;
        float blocksHidingTime;
        float guessingTime;
        float checkingTime;
        float finishingTime;
        /// <summary>
        /// Makes the round's points count only once, since the checking phase keeps running for
        /// several frames after it reaches one second.
        /// </summary>
        bool scoreCounted;

        UIComponent continueComponent;
        /// <summary>
        /// Loads the shared models and lighting and declares the four guess actions with their pad
        /// and keyboard bindings; it must run before any SequenceGame is built.
        /// </summary>
        public static void LoadContent()
        {
            blockModels[0] = TheGame.Get.Content.Load<Model>("Blocks/BlockA");
            blockModels[1] = TheGame.Get.Content.Load<Model>("Blocks/BlockB");
            blockModels[2] = TheGame.Get.Content.Load<Model>("Blocks/BlockX");
            blockModels[3] = TheGame.Get.Content.Load<Model>("Blocks/BlockY");
            sequenceLevel = TheGame.Get.Content.Load<Model>("Level/level_Memory");
            environment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Memory_environment");
            lightRig = TheGame.Get.Content.Load<LightRig>("Level/Memory_Light_Rig");
            Controller.DeclareGameAction((int)Actions.GuessA);
            // Each action is bound to two controls: a pad button and a keyboard key (A, M, X and Q).
            Controller.AddControlEntry((int)Actions.GuessA, (int)Controller.ControlKey.PadA);
            Controller.AddControlEntry((int)Actions.GuessA, (int)Controller.ControlKey.Keyboard + (int)Keys.A);
            Controller.DeclareGameAction((int)Actions.GuessB);
            Controller.AddControlEntry((int)Actions.GuessB, (int)Controller.ControlKey.PadB);
            Controller.AddControlEntry((int)Actions.GuessB, (int)Controller.ControlKey.Keyboard + (int)Keys.M);
            Controller.DeclareGameAction((int)Actions.GuessX);
            Controller.AddControlEntry((int)Actions.GuessX, (int)Controller.ControlKey.PadX);
            Controller.AddControlEntry((int)Actions.GuessX, (int)Controller.ControlKey.Keyboard + (int)Keys.X);
            Controller.DeclareGameAction((int)Actions.GuessY);
            Controller.AddControlEntry((int)Actions.GuessY, (int)Controller.ControlKey.PadY);
            Controller.AddControlEntry((int)Actions.GuessY, (int)Controller.ControlKey.Keyboard + (int)Keys.Q);
        }

        public SequenceGame()
        {
            MusicModule.Get.CurrentSet = 1;
            MusicModule.Get.playRandomFromCurrentSet();


            GameObject scene = new GameObject();
            ModelComponent sceneComponent = new ModelComponent(scene, sequenceLevel);
            GraphicsModule.Get.SceneInterface.LightManager.Submit(lightRig);
            GraphicsModule.Get.SceneEnvironment = environment;
            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1.44f;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.27f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 1f;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;
            // With one player, that player's score goes in scores[1] (see Update), and the unused
            // scores[0] panel is hidden.
            if (TheGame.Get.Players.Length == 1)
            {
                scoresBackgrounds[0].IsHidden = true;
                scores[0].IsHidden = true;
            }
            else
            {
                scoresBackgrounds[0].IsHidden = false;
                scores[0].IsHidden = false;
            }

            // Builds the three rows of blocks at 2-unit spacing: for example, i = 13 gives column
            // 5 and row 1, at position (3.5, 0.73, -3.3). Blocks in the first FirstRoundBlocks
            // columns start at full scale; the rest start invisible.
            for (int i = 0; i < NumBlocksInRow * 3; i++)
            {
                Block b = new Block();
                blocks.Add(b);
                b.Index = 0;
                ModelComponent blockComponent = new ModelComponent(b, blockModels[0]);
                PosRotScaleComponent posRotScale = b.FindComponentByType<PosRotScaleComponent>();
                posRotScale.Position = new Vector3(-6.5f+(i%NumBlocksInRow) * 2, 0.73f, -5.3f+(i/NumBlocksInRow) * 2);
                // Every block starts turned half a turn about Y; Restart restores this same
                // rotation.
                posRotScale.Rotation = b.FindComponentByType<PosRotScaleComponent>().Rotation.SetY((MathHelper.Pi));
                if (i%NumBlocksInRow<FirstRoundBlocks)
                    posRotScale.Scale = new Vector3(0.2f, 0.2f, 0.2f);
                else
                    posRotScale.Scale = new Vector3(0.000002f,0.000002f, 0.000002f);
            }
            continueComponent = new UIComponent(this);

            // Shared offset that moves the button image and its label down together.
            Vector2 showAdjustmentContinue = new Vector2(0, 190f);

            UIGroup continueGroup = new UIGroup(continueComponent.Root);
            UIImage continueButton = new UIImage(continueComponent.Root, UIMenu.buttonA);
            continueButton.Position = new Vector2(-72, 60f)+ showAdjustmentContinue;
            continueButton.Scale = 0.5f;
            UIText continueText = new UIText(continueGroup, "Continue");
            continueText.SetFont("small");
            continueText.Position = new Vector2(20, 60f) + showAdjustmentContinue;

            UIAnimation fadeInCont = UIAnimationFactory.CreateFadeInAnimation();
            fadeInCont.Target = continueComponent.Root;
            continueComponent.AddAnimationToSet(fadeInCont, "show");

            camera.PosRotScaleComponent.Position=new Vector3(0.915f, 14.31f, -3.17f);
            camera.PosRotScaleComponent.Rotation=new Vector3(0.00f, -1.56f, 0.00f);

            // Restart below increments this value, so the first round is round 0.
            currentRound = -1;
            messageText.PositionModifier += new Vector2(0, 60f);
            messageText.Text.Clear();
            // The instructions stay up until the player accepts; until then Update does nothing
            // else.
            messageText.Text.Append("Repeat the sequence using\n"+Fonts.XboxX+" " + Fonts.XboxY + " " + Fonts.XboxA + " " + Fonts.XboxB + " buttons. You score 1 point for each matching button.");
            messageText.ProcessText();
            messageComponent.PlayAnimationSet("show2");
            Restart();
        }

        void updateSelectedStep()
        {
        }

        /// <summary>
        /// Until the introduction is accepted, only the base update runs, so the first round's
        /// showing timer does not advance. After that, each frame animates every block, refreshes
        /// the score panels and then advances whichever phase timers are active. The phases are
        /// tested in order, so a phase started by the one above begins in the same frame.
        /// </summary>
        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
            if (!introductionSkipped)
            {
                if (InputModule.Get.MainController.getBool((int)UIMenuComponent.MenuGameActionID.Accept, true))
                {
                    introductionSkipped = true;
                    messageComponent.PlayAnimationSet("hide");
                }
            }
            else
            {
                for (int i = 0; i < blocks.Count; i++)
                {
                    Block b = blocks[i];
                    if (b.Selected)
                        b.SelectionValue += 4f * timeSpan.TotalSecondsF();
                    else
                        b.SelectionValue -= 4f * timeSpan.TotalSecondsF();
                    b.SelectionValue = MathHelper.Clamp(b.SelectionValue, 0, 1);

                    float sv = b.SelectionValue;

                    PosRotScaleComponent pos =b.FindComponentByType<PosRotScaleComponent>();

                    // Eases 0..1 into 0..1 along half a sine wave: sv 0 gives 0, sv 0.5 gives 0.5
                    // and sv 1 gives 1. A selected block therefore rises up to 0.8 above its rest
                    // height of 0.73.
                    float upDown = (float)(Math.Sin(-MathHelper.PiOver2 + 2f * sv * MathHelper.Pi * 0.5f) + 1) * 0.5f;
                    pos.Position = pos.Position.SetY(0.73f + (upDown) * 0.8f);

                    if (b.Shown)
                    {
                        b.ShowingTime += timeSpan.TotalSecondsF();
                        b.ShowingTime = MathHelper.Min(b.ShowingTime, 0.25f);
                        // Grows from 0 to maxSize over 0.25 s along a quarter sine, so it starts
                        // fast and then settles; a lifted block ends at up to 0.23 instead of 0.2.
                        float maxSize = 0.200f + upDown * 0.03f;
                        float scale = maxSize * (float)Math.Sin((b.ShowingTime / 0.25f )* Math.PI * 0.5f);
                        pos.Scale = new Vector3(scale, scale, scale);
                    }
                    else
                    {
                        pos.Scale = new Vector3(0.000002f, 0.000002f, 0.000002f);
                    }

                    // Uncovering turns the block about Z at 2π per second and stops at π, which
                    // takes 0.5 s.
                    if (b.Uncovered == true && pos.Rotation.Z < MathHelper.Pi)
                    {
                        pos.Rotation = pos.Rotation.SetZ((pos.Rotation.Z + MathHelper.Pi * timeSpan.TotalSecondsF() * 2));
                        if (pos.Rotation.Z > MathHelper.Pi)
                            pos.Rotation = pos.Rotation.SetZ(MathHelper.Pi);
                    }

                    // Covering keeps turning the same way from π to 2π and then wraps to 0, so the
                    // block completes a full turn instead of turning back.
                    if (b.Uncovered == false && pos.Rotation.Z > 0)
                    {
                        pos.Rotation = pos.Rotation.SetZ((pos.Rotation.Z + MathHelper.Pi * timeSpan.TotalSecondsF() * 2));
                        if (pos.Rotation.Z > MathHelper.TwoPi)
                            pos.Rotation = pos.Rotation.SetZ((0));
                    }
                }

                // In single-player the first player's text goes in scores[1], the panel the
                // constructor leaves visible.
                if (TheGame.Get.Players.Length == 1)
                {
                    scores[1].Text.Clear();
                    scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
                    scores[1].Text.Append("\nScore: ");
                    scores[1].Text.Append(scoreValues[0]);
                    scores[1].ProcessText();
                }
                else
                {
                    scores[1].Text.Clear();
                    scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
                    scores[1].Text.Append("\nScore: ");
                    scores[1].Text.Append(scoreValues[0]);
                    scores[1].ProcessText();
                    scores[0].Text.Clear();
                    scores[0].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[1]));
                    scores[0].Text.Append("\nScore: ");
                    scores[0].Text.Append(scoreValues[1]);
                    scores[0].ProcessText();
                }
                // Showing phase: sequence block i (in row 1) flips up at 1.3 + 0.5 * i s, and all
                // blocks flip back once the time passes currentRound * 0.7 + 4. In round 0 they
                // flip at 1.3, 1.8, 2.3 and 2.8 s and are covered after 4 s; in round 4 the last
                // flips at 4.8 s and all are covered after 6.8 s.
                if (blocksShowingTime >= 0)
                {
                    blocksShowingTime += timeSpan.TotalSecondsF();
                    for (int i = 0; i < FirstRoundBlocks + currentRound; i++)
                    {
                        Block block = blocks[i + 1 * (NumBlocksInRow)];
                        if (blocksShowingTime >= (1.3f) + 0.5f * i && block.Uncovered==false)
                        {
                            block.Uncovered = true;
                            SoundModule.Get.playSingleSound(MemoryGame.MemoryGame.turnSound, 1f);
                        }
                        if (blocksShowingTime > currentRound * 0.7f + 1f + 3f)
                        {
                            block.Uncovered = false;
                            // The covering sound plays once, for the first block, rather than once
                            // per block.
                            if (i == 0)
                                SoundModule.Get.playSingleSound(MemoryGame.MemoryGame.turnSound, 1f);
                        }

                    }
                    if (blocksShowingTime > currentRound * 0.7f + 1f + 3f)
                    {
                        blocksShowingTime = -1f;
                        blocksHidingTime = 0f;
                    }

                }

                // Half a second after the covering starts, guessing begins.
                if (blocksHidingTime >= 0)
                {
                    blocksHidingTime += timeSpan.TotalSecondsF();
                    if (blocksHidingTime >= 0.5f)
                    {
                        blocksHidingTime = -1f;
                        guessingTime = 0f;
                    }
                }

                // Guessing phase: each player's press fills the next block of that player's row
                // with the chosen model. The phase lasts until every player has placed as many
                // guesses as the sequence is long.
                if (guessingTime >= 0)
                {
                    bool guessingFinished = true;
                    for (int i = 0; i < TheGame.Get.Players.Length; i++)
                    {
                        Controller p = TheGame.Get.Players[i];
                        int guessedColor = -1;
                        // If several buttons register in one frame, the later tests win, so Y
                        // beats X, X beats B, and B beats A.
                        if (p.getBool((int)Actions.GuessA, true))
                            guessedColor = 0;
                        if (p.getBool((int)Actions.GuessB, true))
                            guessedColor = 1;
                        if (p.getBool((int)Actions.GuessX, true))
                            guessedColor = 2;
                        if (p.getBool((int)Actions.GuessY, true))
                            guessedColor = 3;

                        if (guessedColor != -1 && guessedBlocks[i] < FirstRoundBlocks + currentRound)
                        {
                            // Player 0 fills row 0, and player 1 fills row 2 (offset 2 *
                            // NumBlocksInRow).
                            Block block = blocks[guessedBlocks[i] + i * 2 * NumBlocksInRow];
                            block.Shown = true;
                            block.FindComponentByType<ModelComponent>().SetNewModel(blockModels[guessedColor]);
                            block.Index = guessedColor;
                            guessedBlocks[i]++;
                        }
                        // Counted after the guess, so a player's last press can end the phase in
                        // the same frame.
                        if (guessedBlocks[i] < FirstRoundBlocks + currentRound)
                            guessingFinished = false;
                    }
                    if (guessingFinished)
                    {
                        guessingTime = -1f;
                        checkingTime = 0f;
                    }
                }

                // Checking phase: after 1 s, all blocks flip up and each guess is compared column
                // by column with the sequence row. Each match adds a point and sets Selected so
                // that the block lifts.
                if (checkingTime >= 0f)
                {
                    checkingTime += timeSpan.TotalSecondsF();
                    if (checkingTime >= 1f)
                    {
                        if (scoreCounted == false)
                        {
                            scoreCounted = true;
                            bool didChange = false;
                            // This flips every block, including unused columns, but blocks that
                            // are not Shown stay at near-zero scale.
                            for (int i = 0; i < blocks.Count; i++)
                            {
                                blocks[i].Uncovered = true;
                            }
                            int scored = 0;
                            int scored2 = 0;
                            for (int i = 0; i < FirstRoundBlocks + currentRound; i++)
                            {
                                int sequenceValue = blocks[i + NumBlocksInRow].Index;
                                if (blocks[i].Index == sequenceValue)
                                {
                                    scoreValues[0]++;
                                    scored++;
                                    blocks[i].Selected = true;
                                    didChange = true;
                                }
                                // The second player's row is compared only when two players are
                                // present.
                                if (TheGame.Get.Players.Length > 1 && blocks[i + NumBlocksInRow * 2].Index == sequenceValue)
                                {
                                    scoreValues[1]++;
                                    scored2++;
                                    blocks[i + NumBlocksInRow * 2].Selected = true;
                                    didChange = true;
                                }
                            }

                            if (didChange)
                                SoundModule.Get.playSingleSound(MemoryGame.MemoryGame.matchSound, 1f);
                            messageText.Text.Clear();
                            for (int i = 0; i < TheGame.Get.Players.Length; i++)
                            {
                                messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[i]));
                                messageText.Text.Append(" scores ");
                                int score;

                                if (i == 0)
                                    score = scored;
                                else
                                    score = scored2;

                                // Uses the singular wording for exactly one point.
                                if (score == 1)
                                    messageText.Text.Append("1 point!\n");
                                else
                                {
                                    messageText.Text.Append(score);
                                    messageText.Text.Append(" points!\n");
                                }
                            }
                        }
                        // Runs every frame from 1 s onward and re-processes the message that was
                        // built once above.
                        messageText.ProcessText();
                    }
                    // At 3.5 s the result message and the continue prompt appear, and the
                    // finishing phase begins.
                    if (checkingTime > 3.5f)
                    {
                        messageComponent.PlayAnimationSet("show3");
                        continueComponent.PlayAnimationSet("show");
                        continueComponent.IsHidden = false;

                        checkingTime = -1f;
                        finishingTime = 0f;
                    }
                }

                // Finishing waits for Accept from either player. Before the last round it starts
                // the next round through Restart; after the last round it hides the prompt and
                // starts the game-over step.
                if (finishingTime >= 0f)
                {
                    finishingTime += timeSpan.TotalSecondsF();
                    if (currentRound < NumRounds - 1)
                    {
                        if ((TheGame.Get.Players[0]).getBool((int)UIMenuComponent.MenuGameActionID.Accept, true) || (TheGame.Get.Players.Length > 1 && (TheGame.Get.Players[1]).getBool((int)UIMenuComponent.MenuGameActionID.Accept, true)))
                        {
                            Restart();
                        }
                    }
                    else
                    {
                        if ((TheGame.Get.Players[0]).getBool((int)UIMenuComponent.MenuGameActionID.Accept, true) || (TheGame.Get.Players.Length > 1 && (TheGame.Get.Players[1]).getBool((int)UIMenuComponent.MenuGameActionID.Accept, true)))
                        {
                            continueComponent.IsHidden = true;
                            finishingTime = -1f;
                            gameFinishedTime = 0;
                        }
                    }
                }

                // Game over runs only once, guarded by gameFinished.
                if (gameFinishedTime >= 0 && !gameFinished)
                {
                    if (TheGame.Get.Players.Length == 1)
                    {
                        messageText.Text.Clear();
                        messageText.Text.Append("You scored ");
                        messageText.Text.Append(scoreValues[0]);
                        messageText.Text.Append(" points out of ");
                        // Best possible single-player score, one point per sequence block over all
                        // rounds: 4 + 5 + 6 + 7 + 8 = 30.
                        int maxScore = 0;
                        for (int i = 0; i < NumRounds; i++)
                        {
                            maxScore += (i + FirstRoundBlocks);
                        }
                        messageText.Text.Append(maxScore);
                        messageText.Text.Append("!");
                        messageText.ProcessText();
                        messageComponent.PlayAnimationSet("show2");
                    }
                    else
                    {
                        messageText.Text.Clear();
                        // The three tests exclude each other, so exactly one line is written.
                        if (scoreValues[0] > scoreValues[1])
                        {
                            messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
                            messageText.Text.Append(" wins the game!");
                        }
                        if (scoreValues[0] < scoreValues[1])
                        {
                            messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[1]));
                            messageText.Text.Append(" wins the game!");
                        }
                        if (scoreValues[0] == scoreValues[1])
                        {
                            messageText.Text.Append("The game ended in a draw!");
                        }
                        messageText.ProcessText();
                        messageComponent.PlayAnimationSet("show2");
                    }
                    gameFinished = true;
                }

                // The R key skips straight to the end of the game screen with the scores as they
                // stand.
                if (InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Keys.R))
                {
                    currentRound = NumRounds - 1;
                    gameFinishedTime = 0f;
                }
            }
        }

        public override void NewGame()
        {
            base.NewGame();
            TheGame.Get.Clear(TheGame.Get.initializeSequence);
        }

        /// <summary>
        /// Starts the next round. It advances currentRound, makes showing the only active phase and
        /// resets every block's flags and rotation. It then deals a fresh random sequence, one
        /// block longer than the last, into row 1. Scores are kept. The constructor calls it once
        /// to begin round 0, and finishing calls it for each later round.
        /// </summary>
        public override void Restart()
        {
            

            base.Restart();

            selected = 0;
            currentRound++;

            blocksShowingTime = 0f;
            blocksHidingTime = -1f;
            guessingTime = -1f;
            checkingTime = -1f;
            finishingTime = -1f;
            checkingTime = -1f;
            gameFinishedTime = -1f;
            scoreCounted = false;

            foreach (Block block in blocks)
            {
                block.Selected = false;
                block.ShowingTime = 0f;
                block.Shown = false;
                block.Uncovered = false;
                // Puts every block back to its starting half-turn about Y with no Z turn, which is
                // the covered pose the flip animation starts from.
                block.FindComponentByType<PosRotScaleComponent>().Rotation = new Vector3(0, MathHelper.Pi, 0);
            }

            for (int i = 0; i <(currentRound + FirstRoundBlocks); i++)
            {
                // A random value from 0 to 3 picks one of the four block models; each round
                // redraws the whole sequence, not just the added block.
                sequence[i] = CommonTools.Random.Next() % 4;
                Block block = blocks[i + NumBlocksInRow];
                block.FindComponentByType<ModelComponent>().SetNewModel(blockModels[sequence[i]]);
                block.Index = sequence[i];
                block.Shown = true;
                block.ShowingTime = 0f;
            }

            continueComponent.IsHidden = true;
            // Both counters are reset even when there is only one player.
            guessedBlocks[0] = guessedBlocks[1] = 0;
        }
    }
}
