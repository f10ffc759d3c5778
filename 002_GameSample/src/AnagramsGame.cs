/*
 * A word-scramble minigame in which each round scrambles a random word from a list, and each
 * player rebuilds it from letter blocks. The static LoadContent loads the level, the 26 letter
 * models and the word list, and it must run before the constructor, because Block and NextWord
 * read those statics. The constructor sets up the scene, the UI and the per-player block lists,
 * attaches the StateMachine and deals the first word. Each frame, PlayingState moves blocks
 * between a player's hand and word lists and checks complete words against
 * WordPuzzleGame.dictionary. It then advances currentTurn through NextWord until WordsLimit is
 * reached and GameFinishedState takes over.
 */
namespace GameSample
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using IndieEngine;
    using IndieEngine.Components;
    using IndieEngine.Components.UI;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Storage;

    using SynapseGaming.LightingSystem.Core;
    using SynapseGaming.LightingSystem.Effects;
    using SynapseGaming.LightingSystem.Lights;
    using SynapseGaming.LightingSystem.Rendering;
    using SynapseGaming.LightingSystem.Shadows;

    public class AnagramsGame : MiniGameBase
    {
        #region Inner Classes

        /// <summary>
        /// A letter block whose model is picked by its letter, so the letter must lie in 'a' to
        /// 'z'.
        /// </summary>
        private class Block : GameObject
        {
            public char letter;
            ModelComponent mc;

            public Block(char letter)
            {
                // The letter minus 'a' gives the model slot; for example, 'c' minus 'a' is 2.
                mc = new ModelComponent(this, AnagramsGame.blockModels[letter - 'a']);

                mc.SceneObject.Visibility = ObjectVisibility.RenderedAndCastShadows;

                this.letter = letter;

                this.FindComponentByType<PosRotScaleComponent>().Scale = new Vector3(1.04f);
            }
        }

        /// <summary>
        /// Holds the introduction, playing and finished states, and reaches the game's fields
        /// through mg.
        /// </summary>
        private class StateMachine : StateMachineComponent
        {
            #region Variables

            AnagramsGame mg;
            #endregion

            #region Functions

            class PlayingState : State
            {
                public PlayingState(StateMachineComponent machine)
                    : base(machine)
                {
                }

                /// <summary>
                /// Each frame runs in this order: the end check, block placement, per-player input,
                /// the controls text, the score panels, and then the give-up check.
                /// </summary>
                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);

                    AnagramsGame mg = ((StateMachine)machine).mg;

                    bool quit = false;
                    // The F5 key ends the game only while PlatformModule.IsFinal is false.
                    if (!PlatformModule.IsFinal && InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Keys.F5))
                    {
                        quit = true;
                    }
                    // currentTurn counts the finished words, so the tenth word finished ends the
                    // game.
                    if (mg.currentTurn == WordsLimit)
                    {
                        quit = true;
                    }

                    if (quit)
                    {
                        mg.messageText.SetText("");

                        // The end text reports playerScores[0] against WordsLimit.
                        machine.FindStateByType<GameFinishedState>().singlePlayerEndText =
                        "Game finished!\n" +
                        "Your score: " + mg.playerScores[0] + "/" + WordsLimit + ".";

                        Shift(typeof(GameFinishedState));
                        // Returning here keeps input from being handled after the shift.
                        return;
                    }

                    mg.UpdateHands();

                    for (int i = 0; i < mg.numPlayers; i++)
                    {
                        Controller c = TheGame.Get.Players[i];
                        // A MoveX change wins; DirectionalX is read only when MoveX gives zero, so
                        // the two never add up in one frame.
                        int delta = c.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveX);
                        if (delta != 0)
                        {
                            mg.activeLetters[i] += delta;
                        }
                        else
                        {
                            mg.activeLetters[i] += c.GetAxisChange((int)TheGame.Actions.DirectionalX);
                        }
                        // The selection wraps at both ends: with 4 letters, -1 becomes 3 and 4
                        // becomes 0. With an empty hand, Count - 1 is -1, so the index can sit at
                        // -1 until a block comes back.
                        if (mg.activeLetters[i] < 0) mg.activeLetters[i] = mg.hands[i].Count - 1;
                        if (mg.activeLetters[i] > mg.hands[i].Count - 1) mg.activeLetters[i] = 0;

                        // Accept appends the selected block to the word. activeLetters is left as
                        // is, and if it now points past the end, the wrap above resets it to 0 on
                        // the next frame.
                        if (c.getBool((int)UIMenuComponent.MenuGameActionID.Accept, true) && mg.hands[i].Count > 0)
                        {
                            Block b = mg.hands[i][mg.activeLetters[i]];
                            mg.hands[i].Remove(b);
                            mg.words[i].Add(b);
                        }
                        // Only the last placed block comes back, so words[i] works as a stack, and
                        // the block goes to the end of the hand.
                        if (c.getBool((int)WordPuzzleGame.Actions.RemoveLetter, true) && mg.words[i].Count > 0)
                        {
                            Block b = mg.words[i].Last();
                            mg.words[i].Remove(b);
                            mg.hands[i].Add(b);
                        }

                        // A word is checked only once every block has left the hand, so it is
                        // always a full rearrangement of theWord. Any rearrangement found in the
                        // dictionary scores, not only theWord itself.
                        if (c.getBool((int)WordPuzzleGame.Actions.Place, true) && mg.hands[i].Count == 0)
                        {
                            string word = "";
                            for (int j = 0; j < mg.words[i].Count; j++)
                            {
                                word += mg.words[i][j].letter;
                            }
                            if (WordPuzzleGame.dictionary.ContainsKey(word))
                            {
                                string msg = "Correct!\nThe word was " + word.ToUpper() + ".";
                                if (mg.numPlayers == 2) msg += "\n" + PlatformModule.GetGamerName(c) + " scores a point!";

                                mg.playerScores[i]++;
                                SoundModule.Get.playSingleSound(MemoryGame.MemoryGame.matchSound, 1f);

                                ShowMessage(msg);

                                mg.currentTurn ++;
                                mg.NextWord();
                            }
                            else
                            {
                                // The "Wrong!" text is shown at full alpha and then fades below.
                                mg.wrong[i].AlphaModifier = 255;
                            }
                        }
                        // The Shuffle action is the give-up button, labelled X in the controls
                        // text.
                        if (c.getBool((int)WordPuzzleGame.Actions.Shuffle, true))
                        {
                            mg.givenUp[i] = true;
                        }

                        // The fade drops by 5 per frame, from 255 to 10 in 49 frames, and then
                        // snaps to 0.
                        if (mg.wrong[i].AlphaModifier > 10) mg.wrong[i].AlphaModifier -= 5;
                        else mg.wrong[i].AlphaModifier = 0;
                    }

                    mg.UpdateControlsText();

                    for (int i = 0; i < mg.numPlayers; i++)
                    {
                        // Two players get a panel each. A single player is shown in scores[1],
                        // because the constructor hides scores[0] when there is one player.
                        if (mg.numPlayers == 2)
                        {
                            mg.scores[i].Text.Clear();
                            mg.scores[i].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[i]));
                            mg.scores[i].Text.Append("\nScore: ");
                            mg.scores[i].Text.Append(mg.playerScores[i]);
                            mg.scores[i].ProcessText();
                        }
                        else
                        {
                            mg.scores[1].Text.Clear();
                            mg.scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[i]));
                            mg.scores[1].Text.Append("\nScore: ");
                            mg.scores[1].Text.Append(mg.playerScores[0]);
                            mg.scores[1].ProcessText();
                        }
                    }

                    // The word is revealed only once every player in the game has given up.
                    if (mg.givenUp[0] && (mg.numPlayers == 1 || mg.givenUp[1]))
                    {
                        string msg = "The word was " + mg.theWord.ToUpper() + ".";

                        ShowMessage(msg);

                        mg.currentTurn ++;
                        mg.NextWord();
                    }
                }

                /// <summary>
                /// IntroductionState doubles as the message screen; the StateMachine constructor
                /// set its nextState to PlayingState, so play resumes after the message.
                /// </summary>
                void ShowMessage(string text)
                {
                    machine.FindStateByType<IntroductionState>().introductionText = text;

                    ((StateMachine)machine).mg.messageText.PositionModifier = Vector2.Zero;
                    Shift(typeof(IntroductionState));
                }
            }
            #endregion

            public StateMachine(GameObject owner)
                : base(owner)
            {
                // The owner must be the AnagramsGame itself; the cast throws otherwise.
                mg = (AnagramsGame)owner;

                AddState(new IntroductionState(this, mg));
                AddState(new PlayingState(this));

                // Both states must be added before this link, since FindStateByType looks them up.
                FindStateByType<IntroductionState>().nextState = FindStateByType<PlayingState>();
                FindStateByType<IntroductionState>().introductionText =
                "Rearrange the letters to form an actual word. You score one point for each word you guessed.";

                mg.messageText.FontSize = 0.6f;

                AddState(new GameFinishedState(this, mg));
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// One model per letter from 'a' to 'z'.
        /// </summary>
        const int NumBlockModels = 26;
        const int WordsLimit = 10;
        const int MaxPlayers = 2;

        UIText controlsText;

        /// <summary>
        /// The blocks a player has not yet placed, in on-screen order.
        /// </summary>
        List<Block>[] hands = new List<Block>[MaxPlayers];
        /// <summary>
        /// The blocks a player has placed, in the order they spell the guess.
        /// </summary>
        List<Block>[] words = new List<Block>[MaxPlayers];

        /// <summary>
        /// The raw text of the word file, which LoadContent splits into basicWordsList.
        /// </summary>
        static string basicWordsString;

        static Model[] blockModels = new Model[NumBlockModels];

        static List<string> basicWordsList = new List<string>();

        string theWord;
        UIText[] wrong = new UIText[MaxPlayers];

        /// <summary>
        /// The selected index into hands[i]; the wrap in PlayingState keeps it in range.
        /// </summary>
        int[] activeLetters = new int[MaxPlayers];
        /// <summary>
        /// Set when the player gives up; NextWord clears it.
        /// </summary>
        bool[] givenUp = new bool[MaxPlayers];

        /// <summary>
        /// A zero-based count of finished words.
        /// </summary>
        int currentTurn;

        Vector2[] activeSelections = new Vector2[MaxPlayers];

        int numPlayers;

        static Model anagramsLevel;
        static SceneEnvironment environment;
        static LightRig lightRig;
        #endregion

        #region Functions

        /// <summary>
        /// Static content is shared by every AnagramsGame, and this must run before the
        /// constructor.
        /// </summary>
        public static void LoadContent()
        {
            anagramsLevel = TheGame.Get.Content.Load<Model>("Level/level_memory");
            environment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Mahjong_environment");
            lightRig = TheGame.Get.Content.Load<LightRig>("Level/Memory_Light_Rig");

            for (int i = 0; i < NumBlockModels; i++)
            {
                // Each letter's model and texture come from files named after it; i = 0 loads
                // "Words/lettera" and "Words/a".
                blockModels[i] = TheGame.Get.Content.Load<Model>("Words/letter" + (char)('a' + i));

                foreach (ModelMesh mesh in blockModels[i].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // The cast needs every mesh part to carry a BaseMaterialEffect, or it
                        // throws InvalidCastException.
                        BaseMaterialEffect effect = (BaseMaterialEffect)part.Effect;

                        effect.DiffuseMapTexture = TheGame.Get.Content.Load<Texture2D>("Words/" + (char)('a' + i));
                    }
                }
            }

            // A read failure is caught here, which leaves basicWordsString as it was.
            try
            {
                StreamReader reader = new StreamReader(StorageContainer.TitleLocation + "/Content/Words/basiclist.txt");
                basicWordsString = reader.ReadToEnd();
                reader.Close();
            }
            catch (Exception)
            {
            }

            // parse
            {
                // start is kept two before each line's first character, so -2 makes the first line
                // begin at 0.
                int start = -2;

                // Trace for "cat\ndog": the first pass finds '\n' at 3, takes "cat" and sets start
                // to 2. The second pass finds no '\n', uses Length 7, takes "dog" and sets start
                // to 6, which ends the loop.
                while (start < basicWordsString.Length - 1)
                {
                    // The search begins at the current line's first character.
                    int end = basicWordsString.IndexOf('\n', start + 2);

                    if (end == -1)
                    {
                        end = basicWordsString.Length;
                    }

                    // The '\r' of a line that ends in "\r\n" is dropped with the '\n'.
                    string s = basicWordsString.Substring(start + 2, end - (start + 2)).TrimEnd('\r');

                    // lower
                    {
                        // Lowercasing keeps every letter inside the 'a' to 'z' range that Block
                        // needs to index blockModels. A blank line is no word.
                        string temp = s.ToLower();
                        if (temp.Length > 0)
                            basicWordsList.Add(temp);
                    }

                    // end - 1 makes the next line begin at end + 1, just past the '\n'.
                    start = end - 1;
                }
            }
        }

        /// <summary>
        /// The controls text is rebuilt every frame from currentTurn.
        /// </summary>
        void UpdateControlsText()
        {
            controlsText.Text.Clear();
            // The turn is shown one-based, so a currentTurn of 0 reads "1/10".
            controlsText.Text.Append("Current word: " + (currentTurn + 1) + "/" + WordsLimit + "\n");
            // The pad glyphs of the UI font label the controller buttons.
            controlsText.Text.Append(Fonts.XboxLeftStick + " Browse letters\n" + Fonts.XboxA + " Pick letter\n" + Fonts.XboxB + " Remove letter\n" + Fonts.XboxY + " Confirm word\n" + Fonts.XboxX + " Give up\n");
            
            // ProcessText is called after Text is edited, as the score panels also do.
            controlsText.ProcessText();
        }

        public AnagramsGame()
        {
            #region Background Music

            MusicModule.Get.CurrentSet = 1;
            MusicModule.Get.playRandomFromCurrentSet();

            #endregion

            GameObject levelGO = new GameObject();
            new ModelComponent(levelGO, anagramsLevel);

            
            GraphicsModule.Get.SceneInterface.LightManager.Submit(lightRig);
            GraphicsModule.Get.SceneEnvironment = environment;
            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1.44f;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.27f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 1.0f;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;

            controlsText = new UIText(messageComponent.Root);

            for (int i = 0; i < MaxPlayers; i++)
            {
                UIText txt = wrong[i] = new UIText(messageComponent.Root);
                txt.Color = Color.Red;
                txt.FontSize = 0.5f;
                // With two players the rows swap, so player 0 uses row 1 (y 200) and player 1 uses
                // row 0 (y -120). UpdateHands maps the rows the same way.
                int index = TheGame.Get.Players.Length == 1 ? i : (1 - i);
                txt.Position = new Vector2(-70, index == 0 ? -120 : 200);
                txt.SetText("Wrong!");
                txt.AlphaModifier = 0;
            }

            // Removing and re-adding the message background and text moves them to the end of
            // Root's children, after the texts added above.
            messageComponent.Root.RemoveChild(messageBG);
            messageComponent.Root.RemoveChild(messageText);
            messageComponent.Root.AddChild(messageBG);
            messageComponent.Root.AddChild(messageText);
            controlsText.Position = new Vector2(0, 158);
            controlsText.FontSize = 0.5f;
            controlsText.TextHorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
            controlsText.TextVerticalAlignment = UIElement.VerticalAlignmentType.Center;

            // Only scores[0] is toggled; a single player's score goes to scores[1].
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

            numPlayers = TheGame.Get.Players.Length;

            camera.PosRotScaleComponent.Position = new Vector3(-6.48f, 77.88f, 6.5f);
            camera.PosRotScaleComponent.Rotation = new Vector3(0, -1.563f, 0);
            camera.FieldOfView = 10;

            // Lists exist only for active players, and the other slots stay null, so every loop
            // over hands and words stops at numPlayers.
            for (int i = 0; i < numPlayers; i++)
            {
                hands[i] = new List<Block>();
                words[i] = new List<Block>();
            }

            // The machine takes this game as its owner, and no reference to it is kept here. It
            // reads messageText, so messageText must already exist.
            new StateMachine(this);

            // NextWord needs the lists created above.
            NextWord();
            Restart();
        }

        /// <summary>
        /// basicWordsList must hold at least one word; with zero entries the % throws
        /// DivideByZeroException.
        /// </summary>
        void NextWord()
        {
            theWord = basicWordsList[CommonTools.Random.Next() % basicWordsList.Count];

            string anagram = "";
            {
                string temp = theWord;
                
                // Each pass moves a random remaining letter to the anagram; for example, "dog"
                // with index 1 first yields "o" and leaves "dg". The result can equal theWord.
                while (temp.Length > 0)
                {
                    int i = CommonTools.Random.Next() % temp.Length;

                    anagram += temp[i];
                    temp = temp.Remove(i, 1);
                }
            }

            

            // The old blocks are removed from the game before the lists are cleared. Each player
            // then gets separate Block objects in the same scrambled order.
            for (int i = 0; i < numPlayers; i++)
            {
                foreach (Block b in hands[i])
                {
                    TheGame.Get.RemoveGameObject(b);
                }
                foreach (Block b in words[i])
                {
                    TheGame.Get.RemoveGameObject(b);
                }
                hands[i].Clear();
                words[i].Clear();

                givenUp[i] = false;

                for (int j = 0; j < anagram.Length; j++)
                {
                    hands[i].Add(new Block(anagram[j]));
                }
            }

            // The new blocks wait at (-100, -10, 0) until UpdateHands places them on the next
            // frame.
            for (int i = 0; i <numPlayers; i++)
            {
                foreach (Block b in hands[i])
                {
                    b.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-100, -10, 0);
                }
            }
        }


        /// <summary>
        /// Blocks are laid out by list index. Hand blocks sit at x = -10.5 + j (for j = 3, x is
        /// -7.5), and the selected block is pulled 0.4 toward negative z.
        /// </summary>
        void UpdateHands()
        {
            for (int i = 0; i < numPlayers; i++)
            {
                int index = numPlayers == 1 ? i : (1 - i);
                for (int j = 0; j < hands[i].Count; j++)
                {
                    Block b = hands[i][j];
                    // Row index 0 puts the hand at z 2, and row index 1 puts it at z 9.
                    b.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-10.5f + j * 1, 0, (index == 0 ? 2f :9f) + (j == activeLetters[i] ? -0.4f : 0));
                    b.FindComponentByType<PosRotScaleComponent>().Rotation = new Vector3(0, 0, 0);
                }
            }

            for (int i = 0; i < numPlayers; i++)
            {
                int index = numPlayers == 1 ? i : (1 - i);
                for (int j = 0; j < words[i].Count; j++)
                {
                    Block b = words[i][j];
                    // The word rows lie at z 4 and z 10, just behind each hand.
                    b.FindComponentByType<PosRotScaleComponent>().Position = new Vector3(-10.5f + j * 1, 0, index == 0 ? 4f : 10f);
                    // With two players, placed blocks are raised to y 1 and rotated by pi about
                    // the X axis.
                    if (numPlayers == 2)
                    {
                        b.FindComponentByType<PosRotScaleComponent>().Position =
                            b.FindComponentByType<PosRotScaleComponent>().Position.SetY(1);
                        b.FindComponentByType<PosRotScaleComponent>().Rotation = new Vector3(MathHelper.Pi, 0, 0);
                    }
                }
            }
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
        }

        public override void NewGame()
        {
            base.NewGame();

            // The game is reset through TheGame with initializeAnagrams.
            TheGame.Get.Clear(TheGame.Get.initializeAnagrams);
        }

        public override void Restart()
        {
            base.Restart();

        }
        #endregion
    }
}
