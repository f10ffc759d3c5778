/*
 * Runs a crossword-style mini-game for one or two players on a 15 by 15 grid of letter tiles.
 * LoadContent has to run first, because it loads the shared static models, fills the static
 * dictionary from the word list and registers the game's control actions. The constructor then
 * builds the scene and fills the bag from letterCounts. It deals every hand and attaches the
 * StateMachine. Each frame PlayingState.Update moves the active player's cursor and places or
 * withdraws tiles, which are tracked in newBlocks until the player confirms. Confirming runs
 * verify, which checks shape, contiguity and every crossing word through checkBlock and checkWord,
 * then scores and refills the hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using IndieEngine.Components;

using System.IO;
using Microsoft.Xna.Framework.Storage;
using IndieEngine.Components.UI;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Effects;

namespace GameSample
{
    /// <summary>
    /// Board cells live in blocks, indexed [x][y], with null for an empty cell. A tile is always in
    /// exactly one of bag, a hand or the board, and a tile that is not shown is parked at x = -100.
    /// </summary>
    public class WordPuzzleGame : MiniGameBase
    {
        /// <summary>
        /// These values are cast to int and registered as Controller action ids in LoadContent.
        /// PlayingState reads input through the same ints, alongside TheGame.Actions ids such as
        /// MainAction.
        /// </summary>
        public enum Actions
        {
            BrowseLetters = 20,
            RemoveLetter = 21,
            Place = 22,
            Shuffle = 23
        }

        /// <summary>
        /// There is one model per letter from 'a' to 'z'. Block indexes this array with letter -
        /// 'a', so a letter outside that range falls outside the array.
        /// </summary>
        private const int NumBlockModels = 26;
        private static Model[] blockModels = new Model[NumBlockModels];
        private static Model[] arrowModels = new Model[2];
        /// <summary>
        /// The cursor clamps both axes to NumRows - 1, and checkBlock uses 14 as the last index on
        /// both axes. Both sizes therefore have to stay 15 together.
        /// </summary>
        private const int NumRows = 15;
        private const int NumCols = 15;
        /// <summary>
        /// This is the deal size at the start and the redraw size after a shuffle.
        /// </summary>
        private const int MaxHandSize = 8;
        /// <summary>
        /// It matches the sum of letterCounts, which is 90 tiles in the bag before dealing.
        /// </summary>
        private const int NumLetters = 90;

        /// <summary>
        /// With two players, code switches between them with 1 - index, so these arrays are never
        /// read past index 1.
        /// </summary>
        private const int MaxPlayers = 2;
        /// <summary>
        /// A single letter tile. posX and posY are set only when the tile is put on the board, and
        /// checkBlock and the shuffle code read them back.
        /// </summary>
        class Block : GameObject
        {
            public int posX, posY;
            public char letter;
            ModelComponent mc;

            public Block(char letter)
            {
                // 'c' - 'a' gives index 2, so the tile takes the third letter model.
                mc = new ModelComponent(this, blockModels[letter - 'a']);
                mc.SceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.RenderedAndCastShadows;
                this.letter = letter;
                FindComponentByType<PosRotScaleComponent>().Scale = new Vector3(1.04f);
            }
        }

        /// <summary>
        /// The row arrays are allocated in the constructor, and every cell starts as null, meaning
        /// empty.
        /// </summary>
        Block[][] blocks = new Block[NumRows][];
        /// <summary>
        /// Only the first numPlayers entries are created. In single-player mode hands[1] stays
        /// null, and the end check skips it.
        /// </summary>
        List<Block>[] hands = new List<Block>[MaxPlayers];
        /// <summary>
        /// This is the index of the selected tile in each hand. It wraps in PlayingState.Update and
        /// can sit at -1 while the hand is empty.
        /// </summary>
        int[] activeLetters = new int[MaxPlayers];
        /// <summary>
        /// These tiles were put on the board this turn but not yet confirmed. Only these can be
        /// taken back, and verify clears the list once a word is accepted.
        /// </summary>
        List<Block> newBlocks = new List<Block>();
        /// <summary>
        /// These are per-player cursor cells in grid units, kept as floats but always whole numbers
        /// after clamping.
        /// </summary>
        Vector2[] activeSelections=new Vector2[MaxPlayers];
        GameObject[] arrows = new GameObject[MaxPlayers];
        GameObject[] markers = new GameObject[MaxPlayers];

        UIText controlsText;
        float playingTime;
        static string allWordsList;
        int activePlayer;
        int numPlayers;
        /// <summary>
        /// This becomes true after the first accepted word. Until then verify requires the centre
        /// cell (7,7) to be occupied.
        /// </summary>
        bool anyPlaced;

        /// <summary>
        /// The index is letter - 'a'. For example, index 4 ('e') gives 9 tiles and index 25 ('z')
        /// gives 1.
        /// </summary>
        int[] letterCounts=new int[]
        {
            6,2,4,3,9,1,3,2,7,1,1,5,3,6,5,3,1,6,7,6,3,1,1,1,2,1
        };
        /// <summary>
        /// Holds the tiles in no hand and not on the board. Draws take random indices from it.
        /// </summary>
        List<Block> bag = new List<Block>();

        static SceneEnvironment environment;
        static LightRig lightRig;
        static Model wordPuzzleLevel;

        /// <summary>
        /// The constructor and Block read the static models and dictionary this loads, so it must
        /// run before any WordPuzzleGame is built. dictionary.Add throws on a key it already holds,
        /// so a repeated word in the list, or a second call, throws.
        /// </summary>
        public static void LoadContent()
        {
            wordPuzzleLevel = TheGame.Get.Content.Load<Model>("Words/level");
            environment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Mahjong_environment");
            lightRig = TheGame.Get.Content.Load<LightRig>("Level/Memory_Light_Rig");
            arrowModels[0] = TheGame.Get.Content.Load<Model>("Mahjong/arrow1");
            arrowModels[1] = TheGame.Get.Content.Load<Model>("Mahjong/arrow2");

            try
            {
                StreamReader reader = new StreamReader(StorageContainer.TitleLocation + "/Content/Words/word.lst.txt");
                allWordsList = reader.ReadToEnd();
                reader.Close();
            }
            catch (Exception)
            {
            }

            // Lines are separated by "\r\n"
            int previousEnd = -2;
            // previousEnd starts at -2, so the first start index is 0. For "ab\r\ncd", the first
            // '\n' is at 3, giving "ab\r", trimmed to "ab", and previousEnd becomes 2. The next
            // start is 4. No later '\n' exists, so the line ends at 6 and yields "cd". previousEnd
            // becomes 5, which stops the loop.
            while (previousEnd < allWordsList.Length - 1)
            {
                int lineEnd = allWordsList.IndexOf('\n', previousEnd + 2);
                if (lineEnd == -1)
                    lineEnd = allWordsList.Length;
                // The word ends just before '\n'; a trailing '\r' of a line that ends in "\r\n" is
                // dropped.
                string word = allWordsList.Substring(previousEnd + 2, lineEnd - (previousEnd + 2)).TrimEnd('\r');
                dictionary.Add(word, null);
                // The next start, previousEnd + 2, equals lineEnd + 1, which is the index just
                // past '\n'. Files that use a bare '\n' are therefore read the same way.
                previousEnd = lineEnd - 1;
            }

            // Each letter model gets its matching diffuse texture. The cast throws
            // InvalidCastException if a mesh part uses any other effect type.
            for (int i = 0; i < NumBlockModels; i++)
            {
                blockModels[i] = TheGame.Get.Content.Load<Model>("Words/letter" + (char)('a' + i));
                foreach (ModelMesh mesh in blockModels[i].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        BaseMaterialEffect effect = (BaseMaterialEffect)part.Effect;
                        effect.DiffuseMapTexture = TheGame.Get.Content.Load<Texture2D>("Words/" + (char)('a' + i));
                    }
                }
            }

            // Each action is bound to several inputs. Keyboard keys are encoded as
            // ControlKey.Keyboard plus the XNA Keys value.
            Controller.DeclareGameAction((int)Actions.BrowseLetters);
            Controller.AddControlEntry((int)Actions.BrowseLetters, (int)Controller.ControlKey.PadRightStickAxisX);
            Controller.AddControlEntry((int)Actions.BrowseLetters, (int)Controller.ControlKey.PadTriggersAxis);
            Controller.AddControlEntry((int)Actions.BrowseLetters, (int)Controller.ControlKey.PadBumpersAxis);
            Controller.AddControlEntry((int)Actions.BrowseLetters, (int)Controller.ControlKey.KeyboardAD);
            Controller.DeclareGameAction((int)Actions.RemoveLetter);
            Controller.AddControlEntry((int)Actions.RemoveLetter, (int)Controller.ControlKey.PadB);
            Controller.AddControlEntry((int)Actions.RemoveLetter, (int)Controller.ControlKey.Keyboard + (int)Keys.Insert);
            Controller.DeclareGameAction((int)Actions.Place);
            Controller.AddControlEntry((int)Actions.Place, (int)Controller.ControlKey.PadY);
            Controller.AddControlEntry((int)Actions.Place, (int)Controller.ControlKey.Keyboard + (int)Keys.Delete);
            Controller.DeclareGameAction((int)Actions.Shuffle);
            Controller.AddControlEntry((int)Actions.Shuffle, (int)Controller.ControlKey.PadX);
            Controller.AddControlEntry((int)Actions.Shuffle, (int)Controller.ControlKey.Keyboard + (int)Keys.Home);
        }

        /// <summary>
        /// The order is scene, UI, board, cursor arrows, bag, hands, and then the StateMachine with
        /// Restart. Hands are dealt before the state machine starts.
        /// </summary>
        public WordPuzzleGame()
            : base()
        {
            MusicModule.Get.CurrentSet = 1;
            MusicModule.Get.playRandomFromCurrentSet();

            GameObject level = new GameObject();
            ModelComponent modelComp = new ModelComponent(level, wordPuzzleLevel);

            GraphicsModule.Get.SceneInterface.LightManager.Submit(lightRig);
            GraphicsModule.Get.SceneEnvironment = environment;

            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1.44f;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.27f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 1f;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;

            // Both cursors start on the centre cell, which the first word has to cover.
            activeSelections[0]=activeSelections[1]=new Vector2(7, 7);
            this.controlsText = new UIText(this.messageComponent.Root);
            // Removing and re-adding the message background and text places them after
            // controlsText in the root's child list.
            this.messageComponent.Root.RemoveChild(this.messageBG);
            this.messageComponent.Root.RemoveChild(this.messageText);
            this.messageComponent.Root.AddChild(this.messageBG);
            this.messageComponent.Root.AddChild(this.messageText);
            this.controlsText.Position = new Vector2(0, 158);
            this.controlsText.FontSize = 0.5f;
            this.controlsText.TextHorizontalAlignment = IndieEngine.Components.UI.UIElement.HorizontalAlignmentType.Right;
            this.controlsText.TextVerticalAlignment = IndieEngine.Components.UI.UIElement.VerticalAlignmentType.Center;
            // A single player's score is written to scores[1] by PlayingState, so slot 0 and its
            // background are hidden.
            if(TheGame.Get.Players.Length==1)
            {
                scoresBackgrounds[0].IsHidden = true;
                scores[0].IsHidden = true;
            }
            else
            {
                scoresBackgrounds[0].IsHidden = false;
                scores[0].IsHidden = false;
            }

            numPlayers = TheGame.Get.Players.Length;
            for (int i = 0; i < NumRows; i++)
            {
                blocks[i] = new Block[NumCols];
            }
            // With two players the starter is random. Otherwise activePlayer keeps its default of
            // 0.
            if (numPlayers == 2)
                activePlayer = CommonTools.Random.Next() % 2;

            for (int i = 0; i < numPlayers; i++)
            {
                GameObject go = new GameObject();
                ModelComponent mc = new ModelComponent(go, arrowModels[i]);

                go.FindComponentByType<PosRotScaleComponent>().Scale = new Vector3(0.6f, 0.6f, 0.6f);
                go.FindComponentByType<PosRotScaleComponent>().Rotation = new Vector3(MathHelper.PiOver2, 0f, 0);
                arrows[i] = go;
            }

            camera.PosRotScaleComponent.Position = new Vector3(3.13f, 104.93f, 32.96f);
            camera.PosRotScaleComponent.Rotation = new Vector3(0, -1.33f, 0);
            camera.FieldOfView = 10f;

            // Builds the 90 tiles, for example 6 'a' tiles first. Each one is parked off-screen at
            // x = -100.
            for (char letter = 'a'; letter <= 'z'; letter++)
            {
                for (int k = 0; k < letterCounts[letter - 'a']; k++)
                {
                Block block = new Block(letter);
                bag.Add(block);
                block.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-100, 0, 0);
                }
            }
            // Deals 8 tiles to each player. With two players this leaves 74 in the bag.
            for (int i = 0; i < numPlayers; i++)
            {
                hands[i] = new List<Block>();
                for (int j = 0; j < MaxHandSize; j++)
                {
                    PickRandomLetterFromBag(i);
                }
            }

            // The machine is created with this game as its owner, and the reference is not kept
            // here.
            new StateMachine(this);
            this.Restart();
        }

        /// <summary>
        /// Does nothing when the bag is empty, so refills near the end can leave a hand with fewer
        /// than 8 tiles. The drawn tile stays parked until UpdateHands moves it.
        /// </summary>
        void PickRandomLetterFromBag(int player)
        {
            if (bag.Count == 0)
                return;
            int k = CommonTools.Random.Next() % bag.Count;
            Block letter = bag[k];
            bag.RemoveAt(k);
            hands[player].Add(letter);
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
        }

        public override void NewGame()
        {
            base.NewGame();
            TheGame.Get.Clear(TheGame.Get.initializeWordPuzzle);
        }

        public override void Restart()
        {
            base.Restart();
        }

        /// <summary>
        /// Keys are words and values are always null, so the dictionary serves as a set for
        /// checkWord.
        /// </summary>
        public static Dictionary<string, object> dictionary = new Dictionary<string, object>();

        /// <summary>
        /// The caller passes bag.Count == 0. Once the bag is empty, Shuffle discards the hand
        /// instead of redrawing, which is why the X label changes.
        /// </summary>
        private void UpdateControlsText(bool endGame)
        {
            controlsText.Text.Clear();
            controlsText.Text.Append("Letters left: " + bag.Count + "\n");
            controlsText.Text.Append(Fonts.XboxLeftStick + " Navigate\n"
                + Fonts.XboxRightStick + " Browse letters\n"
                + Fonts.XboxA + " Place letter\n"
                + Fonts.XboxB + " Remove letter\n"
                + Fonts.XboxY + " Confirm word\n");
            if (!endGame)
                controlsText.Text.Append(Fonts.XboxX + " Shuffle letters");
            else
                controlsText.Text.Append(Fonts.XboxX + " End game");
            controlsText.ProcessText();
        }

        /// <summary>
        /// Holds introduction, playing and finished states. The introduction's nextState is
        /// PlayingState, so messages shown through it lead back to play.
        /// </summary>
        class StateMachine : StateMachineComponent
        {
            WordPuzzleGame mg;

            public StateMachine(GameObject owner)
                : base(owner)
            {
                mg = owner as WordPuzzleGame;
                this.AddState(new IntroductionState(this, mg));
                this.AddState(new PlayingState(this));
                this.FindStateByType<IntroductionState>().nextState = this.FindStateByType<PlayingState>();
                this.FindStateByType<IntroductionState>().introductionText = "Create a crossword using provided letters. You score 1 point for each letter you placed. You get some extra score when you place more than 3 letters at once.";
                mg.messageText.FontSize = 0.6f;
                this.AddState(new GameFinishedState(this, mg));
            }

            class PlayingState : State
            {
                public PlayingState(StateMachineComponent machine)
                    : base(machine)
                {
                }

                /// <summary>
                /// Runs once per frame. Only the active player's input is read, and the other
                /// player's arrow is parked off-screen.
                /// </summary>
                public override void Update(TimeSpan timeSpan)
                {
                    WordPuzzleGame mg = (machine as StateMachine).mg;
                    mg.playingTime += timeSpan.TotalSecondsF();
                    base.Update(timeSpan);
                    for (int I = 0; I < mg.numPlayers; I++)
                    {
                        if (mg.activePlayer != I)
                        {
                            mg.arrows[I].FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-100, 0, 0);
                            continue;
                        }
                        Controller controller=TheGame.Get.Players[I];
                        // Controller navigation
                        int dX = controller.GetAxisChange((int)TheGame.Actions.DirectionalX);
                        // The sign is flipped so the stick's Y direction matches the board's y
                        // axis. The sum is then clamped to 0..14 on both axes.
                        int dY = -controller.GetAxisChange((int)TheGame.Actions.DirectionalY);
                        // Check navigation boundaries
                        mg.activeSelections[I] = new Vector2(
                            MathHelper.Clamp((dX + mg.activeSelections[I].X), 0f, NumRows - 1),
                            MathHelper.Clamp((dY + mg.activeSelections[I].Y), 0f, NumRows - 1));

                        Vector3 selectMove = mg.activeSelections[I].ToVector3Y(0);

                        mg.arrows[I].FindComponentByType<PosRotScaleComponent>().Position = selectMove + new Vector3(.5f, 1.25f, 1.25f);
                        mg.arrows[I].FindComponentByType<PosRotScaleComponent>().Rotation = new Vector3(MathHelper.Pi / 100, MathHelper.Pi, 0f);

                        int actX = mg.activeSelections[I].IntX();
                        int actY = mg.activeSelections[I].IntY();
                        // An empty cell accepts the selected hand tile. An occupied cell can only
                        // give back a tile placed this turn.
                        if (mg.blocks[actX][actY] == null)
                        {
                            if (controller.getBool((int)TheGame.Actions.MainAction, true) && mg.hands[I].Count > 0)
                            {
                                Block block = mg.hands[I][mg.activeLetters[I]];
                                mg.hands[I].Remove(block);
                                mg.blocks[actX][actY] = block;

                                // Keeps the selection in range after removal. For example, a hand
                                // of 3 with index 2 drops to 2 tiles, so the index becomes 1. An
                                // emptied hand gets index -1, and the Count check above blocks
                                // placement.
                                if (mg.activeLetters[I] >= mg.hands[I].Count)
                                    mg.activeLetters[I] = mg.hands[I].Count - 1;

                                block.posX = actX;
                                block.posY = actY;
                                // The grid x maps to world X and the grid y maps to world Z,
                                // shifted by one, with the tile raised to 0.75.
                                block.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(actX - 0.02f, 0.75f, actY + 1 + 0.02f);
                                mg.newBlocks.Add(block);
                            }
                        }
                        else
                        {
                            // Tiles confirmed in earlier turns are permanent. A withdrawn tile
                            // goes to the end of the hand and is moved there by UpdateHands at the
                            // end of this frame.
                            if (mg.newBlocks.Contains(mg.blocks[actX][actY]))
                            {
                                if (controller.getBool((int)WordPuzzleGame.Actions.RemoveLetter, true) ||
                                    controller.getBool((int)TheGame.Actions.MainAction, true))
                                {
                                    Block block = mg.blocks[actX][actY];
                                    mg.blocks[actX][actY] = null;
                                    mg.hands[I].Add(block);
                                    mg.newBlocks.Remove(block);
                                }
                            }
                        }

                        if (controller.getBool((int)WordPuzzleGame.Actions.Place, true))
                        {
                            if (mg.newBlocks.Count > 0)
                                verify();
                        }

                        bool endTurn = false;
                        // Pending tiles return to the hand, the whole hand goes back to the bag,
                        // and 8 tiles are drawn at random from the refilled bag. Some of the same
                        // tiles can therefore come back. The turn ends with no score.
                        if (controller.getBool((int)WordPuzzleGame.Actions.Shuffle, true) && mg.bag.Count > 0)
                        {
                            while (mg.newBlocks.Count > 0)
                            {
                                mg.blocks[mg.newBlocks.First().posX][mg.newBlocks.First().posY] = null;
                                mg.hands[I].Add(mg.newBlocks.First());
                                mg.newBlocks.RemoveAt(0);
                            }
                            foreach (Block block in mg.hands[I])
                            {
                                block.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-100, 0, 0);
                            }
                            while (mg.hands[I].Count > 0)
                            {
                                mg.bag.Add(mg.hands[I].First());
                                mg.hands[I].RemoveAt(0);
                            }
                            for (int k = 0; k < MaxHandSize; k++)
                            {
                                mg.PickRandomLetterFromBag(I);
                            }
                            endTurn = true;
                        }

                        else if (controller.getBool((int)WordPuzzleGame.Actions.Shuffle, true) && mg.bag.Count == 0)
                        {
                            // With an empty bag, Shuffle drops the hand entirely. The tiles are
                            // parked and returned to neither the bag nor the board, which lets the
                            // end condition below be reached.
                            while (mg.newBlocks.Count > 0)
                            {
                                mg.blocks[mg.newBlocks.First().posX][mg.newBlocks.First().posY] = null;
                                mg.hands[I].Add(mg.newBlocks.First());
                                mg.newBlocks.RemoveAt(0);
                            }
                            foreach (Block block in mg.hands[I])
                            {
                                block.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-100, 0, 0);
                            }
                            mg.hands[I].Clear();
                            endTurn = true;
                            
                        }

                        // Only a shuffle ends the turn here. An accepted word switches players
                        // inside verify.
                        if (mg.numPlayers > 1)
                        {
                            if (endTurn)
                            {
                                mg.activePlayer = 1 - mg.activePlayer;
                                ShowMessage("Next turn: " + PlatformModule.GetGamerName(TheGame.Get.Players[mg.activePlayer]));
                            }
                        }

                        // Browsing wraps at both ends. With 5 tiles, index 4 + 1 becomes 0 and
                        // index 0 - 1 becomes 4.
                        mg.activeLetters[I] += controller.GetAxisChange((int)WordPuzzleGame.Actions.BrowseLetters);
                        if (mg.activeLetters[I] < 0)
                            mg.activeLetters[I] = mg.hands[I].Count - 1;
                        if (mg.activeLetters[I] > mg.hands[I].Count - 1)
                            mg.activeLetters[I] = 0;

                        mg.UpdateControlsText(mg.bag.Count == 0);
                    }

                    // With two players each score goes in its own slot. A single player's score is
                    // drawn in scores[1] from playerScores[0].
                    for (int I = 0; I < mg.numPlayers; I++)
                    {
                        if (mg.numPlayers == 2)
                        {
                            mg.scores[I].Text.Clear();
                            mg.scores[I].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[I]));
                            mg.scores[I].Text.Append("\nScore: ");
                            mg.scores[I].Text.Append(mg.playerScores[I]);
                            mg.scores[I].ProcessText();
                        }
                        else
                        {
                            mg.scores[1].Text.Clear();
                            mg.scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[I]));
                            mg.scores[1].Text.Append("\nScore: ");
                            mg.scores[1].Text.Append(mg.playerScores[0]);
                            mg.scores[1].ProcessText();
                        }
                    }

                    {
                        bool endGame = false;
                        // When PlatformModule.IsFinal is false, the keyboard R key ends the game
                        // immediately.
                        if (!PlatformModule.IsFinal && InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Keys.R))
                            endGame = true;
                        // The natural end needs an empty bag, every existing hand empty and no
                        // pending tiles. hands[1] is read only when there are two players.
                        if (mg.bag.Count == 0 && mg.hands[0].Count == 0)
                        {
                            if (mg.numPlayers == 1 || mg.hands[1].Count == 0)
                            {
                                if (mg.newBlocks.Count == 0)
                                    endGame = true;
                            }
                        }
                        if (endGame)
                        {
                            // The end text always reports playerScores[0], whatever the player
                            // count.
                            machine.FindStateByType<GameFinishedState>().singlePlayerEndText = "Game finished! Your score: " + mg.playerScores[0] + ".";
                            this.Shift(typeof(GameFinishedState));
                        }
                        // Runs after input handling every frame, so hand tiles always show their
                        // current order and selection.
                        UpdateHands();
                    }
                }

                /// <summary>
                /// Reuses the introduction state as a message box. Its nextState is PlayingState.
                /// </summary>
                void ShowMessage(string text)
                {
                    (machine as StateMachine).FindStateByType<IntroductionState>().introductionText = text;
                    (machine as StateMachine).mg.messageText.PositionModifier = Vector2.Zero;
                    Shift(typeof(IntroductionState));
                }

                /// <summary>
                /// Checks run in a fixed order and stop at the first failure: one line, first-word
                /// rule, no gaps, dictionary. Only then does it score, refill and pass the turn. A
                /// failure leaves the pending tiles on the board for the player to fix.
                /// </summary>
                void verify()
                {
                    WordPuzzleGame mg = (machine as StateMachine).mg;
                    Vector2 valoreMinimo = new Vector2(mg.newBlocks[0].posX, mg.newBlocks[0].posY);
                    Vector2 valoreMassimo = valoreMinimo;
                    for (int i = 1; i < mg.newBlocks.Count; i++)
                    {
                        Vector2 v = new Vector2(mg.newBlocks[i].posX, mg.newBlocks[i].posY);
                        valoreMinimo.X = Math.Min(valoreMinimo.X, v.X);
                        valoreMassimo.X = Math.Max(valoreMassimo.X, v.X);
                        valoreMinimo.Y = Math.Min(valoreMinimo.Y, v.Y);
                        valoreMassimo.Y = Math.Max(valoreMassimo.Y, v.Y);
                    }
                    // The bounding box of the pending tiles must be flat on one axis. For example,
                    // (5,7) and (6,8) differ on both axes and are rejected.
                    if (valoreMinimo.X != valoreMassimo.X && valoreMinimo.Y != valoreMassimo.Y)
                    {
                        ShowMessage("All placed letters have to form a diagonal or vertical line.");
                        return;
                    }
                    // This tests whether the centre cell is occupied, not whether a new tile is on
                    // it. Before any accepted word, only pending tiles can be there.
                    if (!mg.anyPlaced && mg.blocks[7][7] == null)
                    {
                        ShowMessage("The first word has to be placed on the center tile.");
                        return;
                    }
                    // "orizzontale" is true when every tile shares one y, so x varies. A single
                    // tile counts as horizontal and checks only its own cell.
                    bool orizzontale = (valoreMinimo.Y == valoreMassimo.Y);
                    bool isCompact = true;
                    // The span is walked across the board, so earlier tiles can fill gaps. For
                    // example, new tiles at x = 5, 6 and 8 pass only if (7, y) already holds a
                    // tile.
                    if (orizzontale)
                    {
                        for (int x = (int)valoreMinimo.X; x <= valoreMassimo.X; x++)
                        {
                            if (mg.blocks[x][(int)valoreMinimo.Y] == null)
                                isCompact = false;
                        }
                    }
                    else
                    {
                        for (int y = (int)valoreMinimo.Y; y <= valoreMassimo.Y; y++)
                        {
                            if (mg.blocks[(int)valoreMinimo.X][y] == null)
                                isCompact = false;
                        }
                    }
                    if (!isCompact)
                    {
                        ShowMessage("Letters have to form a continuous line.");
                        return;
                    }

                    string incorrectWord = null;
                    for (int i = 0; i < mg.newBlocks.Count; i++)
                    {
                        incorrectWord = checkBlock(mg.newBlocks[i]);
                        if (incorrectWord != null)
                            break;
                    }
                    if (incorrectWord != null)
                    {
                        ShowMessage("Word " + incorrectWord.ToUpper() + " not found in dictionary.");
                        return;
                    }

                    // Only newly placed tiles score. For example, 5 tiles give 5 plus a bonus of 5
                    // - 3 = 2, for 7 in total.
                    int wordScore = mg.newBlocks.Count;
                    int longWordBonus = Math.Max(0, mg.newBlocks.Count - 3);

                    {
                        string message = "Word score: " + wordScore;
                        if (longWordBonus > 0)
                            message += "\nLong word bonus: " + longWordBonus;
                        mg.playerScores[mg.activePlayer] += wordScore + longWordBonus;
                        message += "\nYour total score: " + mg.playerScores[mg.activePlayer];

                        SoundModule.Get.playSingleSound(MemoryGame.MemoryGame.matchSound, 1f);

                        // Draws one tile per tile placed, limited by what is left in the bag.
                        for (int k = 0; k < mg.newBlocks.Count; k++)
                        {
                            mg.PickRandomLetterFromBag(mg.activePlayer);
                        }
                        mg.newBlocks.Clear();

                        // The turn passes only if the other player still holds tiles. Otherwise
                        // the same player goes again.
                        if (mg.numPlayers == 2)
                        {
                            if (mg.hands[1 - mg.activePlayer].Count > 0)
                                mg.activePlayer = 1 - mg.activePlayer;
                            message += "\n\nNext turn: " + PlatformModule.GetGamerName(TheGame.Get.Players[mg.activePlayer]);
                        }
                        ShowMessage(message);
                        mg.anyPlaced = true;
                    }
                }

                /// <summary>
                /// Builds the longest horizontal run and the longest vertical run through the tile,
                /// counting both new and earlier tiles. For example, 'a' at (6,7) between 'c' at
                /// (5,7) and 't' at (7,7) gives "cat". It returns the first run not found, or null
                /// if both pass.
                /// </summary>
                string checkBlock(Block block)
                {
                    WordPuzzleGame mg = (machine as StateMachine).mg;
                    string horizontalWord = block.letter.ToString();
                    // The bounds x > 0 and x < 14 keep x - 1 and x + 1 inside the 15-cell row.
                    for (int x = block.posX; x > 0 && mg.blocks[x - 1][block.posY] != null; x--)
                    {
                        horizontalWord = mg.blocks[x - 1][block.posY].letter + horizontalWord;
                    }

                    for (int x = block.posX; x < 14 && mg.blocks[x + 1][block.posY] != null; x++)
                    {
                        horizontalWord = horizontalWord + mg.blocks[x + 1][block.posY].letter;
                    }
                    string verticalWord = block.letter.ToString();
                    for (int y = block.posY; y > 0 && mg.blocks[block.posX][y - 1] != null; y--)
                    {
                        verticalWord = mg.blocks[block.posX][y - 1].letter + verticalWord;
                    }

                    for (int y = block.posY; y < 14 && mg.blocks[block.posX][y + 1] != null; y++)
                    {
                        verticalWord = verticalWord + mg.blocks[block.posX][y + 1].letter;
                    }
                    if (!checkWord(horizontalWord))
                        return horizontalWord;
                    if (!checkWord(verticalWord))
                        return verticalWord;
                    return null;
                }

                /// <summary>
                /// A run of one letter, meaning the tile has no neighbour on that axis, always
                /// passes. Longer runs must match a key exactly, including case.
                /// </summary>
                bool checkWord(string word)
                {
                    if (word.Length <= 1)
                        return true;
                    // The lookup is exact: board letters are lowercase, and so must the stored words
                    // be.
                    return dictionary.ContainsKey(word);
                }

                /// <summary>
                /// Lays each hand out in a row at x = -10.5 + j. With two players, player 0 goes to
                /// the far row at z = 13 and player 1 to z = 2.5. A single player uses z = 2.5. The
                /// selected tile is pulled 0.4 toward z = 0.
                /// </summary>
                void UpdateHands()
                {
                    WordPuzzleGame mg = (machine as StateMachine).mg;
                    for (int I = 0; I < mg.numPlayers; I++)
                    {
                        int actualI = mg.numPlayers == 1 ? I : 1 - I;
                        for (int j = 0; j < mg.hands[I].Count; j++)
                        {
                            Block block = mg.hands[I][j];
                            block.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-10.5f + j * 1, 0, (actualI == 0 ? -0.5f : 10f) + 3f + (j == mg.activeLetters[I] ? -0.4f : 0f));
                        }
                    }
                }
            }
        }
    }
}
