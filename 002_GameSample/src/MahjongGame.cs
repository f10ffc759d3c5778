/*
 * Runs a tile-matching minigame on a 3D board of 8 columns by 4 rows, where each cell holds a
 * stack of tiles. The static LoadContent must run before construction, because the constructor and
 * every Block read the static models. The constructor sets up the scene, deals 32 random pairs
 * into the stacks, creates an arrow and a marker per player and starts the nested StateMachine.
 * The StateMachine runs an introduction, then PlayingState, then GameFinishedState. PlayingState
 * reads each controller every frame, moves that player's cursor to an uncovered stack top, and
 * removes two matching tops when Accept confirms a pair; the game ends when every stack is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Lights;
using GameSample.MemoryGame;
using IndieEngine;
using SynapseGaming.LightingSystem.Rendering;
using System.Diagnostics;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using SynapseGaming.LightingSystem.Core;

namespace GameSample
{
    public class MahjongGame : MiniGameBase
    {
        #region Static Stuff

        /// <summary>
        /// Each model index is dealt exactly twice, so the 32 models give the 64 tiles the
        /// constructor places.
        /// </summary>
        private const int NumBlockModels = 32;
        private const int NumRows = 4;
        private const int NumCols = 8;
        private const int MaxPlayers = 2;

        static Model[] blockModels = new Model[NumBlockModels];
        static Model[] arrowModels = new Model[MaxPlayers];
        static Model[] markerModels = new Model[MaxPlayers];
        static Model blockBack;
        static Model mahjongLevel;
        static SceneEnvironment environment;
        static LightRig lightRig;

        /// <summary>
        /// Loads the shared models and scene settings into static fields. Each tile model i gets
        /// the texture "Mahjong/t(i+1)" as the diffuse map of every mesh part, which needs every
        /// part effect to be a BaseMaterialEffect, or the cast throws.
        /// </summary>
        public static void LoadContent()
        {
            mahjongLevel = TheGame.Get.Content.Load<Model>("Level/level_Memory");
            environment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Mahjong_environment");
            lightRig = TheGame.Get.Content.Load<LightRig>("Level/Memory_Light_Rig");
            blockBack = TheGame.Get.Content.Load<Model>("Mahjong/box");
            arrowModels[0] = TheGame.Get.Content.Load<Model>("Mahjong/arrow1");
            arrowModels[1] = TheGame.Get.Content.Load<Model>("Mahjong/arrow2");
            markerModels[0] = TheGame.Get.Content.Load<Model>("Mahjong/marker1");
            markerModels[1] = TheGame.Get.Content.Load<Model>("Mahjong/marker2");
            for (int i = 0; i < NumBlockModels; i++)
            {
                blockModels[i] = TheGame.Get.Content.Load<Model>("Mahjong/tile" + (i+1));
                foreach (ModelMesh mesh in blockModels[i].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        var material = (SynapseGaming.LightingSystem.Effects.BaseMaterialEffect)part.Effect;
                        material.DiffuseMapTexture = TheGame.Get.Content.Load<Texture2D>("Mahjong/t" + (i + 1));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Seconds spent in PlayingState; it is shown to a single player and used in the end text.
        /// </summary>
        float playingTime = 0f;

        public MahjongGame() : base()
        {
            // Music
            MusicModule.Get.CurrentSet = 1;
            MusicModule.Get.playRandomFromCurrentSet();

            // Level

            GameObject level = new GameObject();
            ModelComponent levelModelComponent = new ModelComponent(level, mahjongLevel);

            GraphicsModule.Get.SceneInterface.LightManager.Submit(lightRig);

            GraphicsModule.Get.SceneEnvironment = environment;

            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1.44f;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.27f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 1f;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;

            // With one player the first score panel is hidden and only scores[1] is updated,
            // showing elapsed time instead of a score.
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

            // Mahjong
            numPlayers = TheGame.Get.Players.Length;

            // blocks[column][row] is a stack of tiles: index 0 is the bottom and Count - 1 is the
            // top, the only tile that can be selected or removed.
            for (int i = 0; i < NumCols; i++)
            {
                blocks[i] = new List<Block>[NumRows];
                for (int j = 0; j < NumRows; j++)
                {
                    blocks[i][j] = new List<Block>();
                }
            }

            for (int i = 0; i < numPlayers; i++)
            {
                GameObject arrow = new GameObject();
                new ModelComponent(arrow, arrowModels[i]);
                arrow.FindComponentByType<PosRotScaleComponent>().Scale = new Vector3(0.6f, 0.6f, 0.6f);
                arrows[i] = arrow;
                GameObject marker = new GameObject();
                new ModelComponent(marker, markerModels[i]);
                marker.FindComponentByType<PosRotScaleComponent>().Scale = new Vector3(0.6f, 0.6f, 0.6f);
                markers[i] = marker;
                // (-1, -1, -1) marks that the player has nothing picked; PlayingState compares
                // against it.
                pickedItems[i] = new Vector3(-1, -1, -1);
            }

            // Deals tiles in pairs. On even iterations a model index not used yet is drawn and
            // remembered in doubleNum; on odd iterations that index is reused and doubleNum is
            // reset. After 64 iterations all 32 indices are used exactly twice. The redraw loop
            // always ends because an unused index remains until the last pair.
            int doubleNum = -1;
            bool[] wasCreated = new bool[NumBlockModels];

            for (int i = 0; i < 64; i++)
            {
                int index;
                if (doubleNum == -1)
                {
                    do
                    {
                        index = CommonTools.Random.Next() % NumBlockModels;
                    } while (wasCreated[index]);
                    wasCreated[index] = true;
                    doubleNum = index;
                }
                else
                {
                    index = doubleNum;
                    doubleNum = -1;
                }
                Block block = new Block(index);
                int x, y, z;
                bool wasCorrect;
                // Retries random cells until the new tile can sit on top of column x's stack in
                // row y.
                do
                {
                    x = CommonTools.Random.Next() % NumCols;
                    y = CommonTools.Random.Next() % NumRows;
                    z = blocks[x][y].Count;
                    wasCorrect = true;
                    // A tile at height z is drawn half a column further right per level (see
                    // GetBlockPosition), so it bridges the height z - 1 tiles of columns x and x +
                    // 1. The tests keep x + z on the board and require column x + 1 to be at least
                    // as tall as column x, so the bridge has support. They also forbid resting on
                    // a tile of the same model. Example: x = 2, z = 1 passes only if column 3
                    // already holds a tile and neither top matches the index. With z > 0 the first
                    // test forces x <= 6, so x + 1 stays in range.
                    if (z + x >= NumCols || (z > 0 && blocks[x][y].Count > blocks[x + 1][y].Count || (z > 0 && blocks[x][y].Count > 0 && blocks[x + 1][y].Count > 0 && (blocks[x][y].Last().index == index || blocks[x+1][y].Last().index == index))))
                    {
                        wasCorrect = false;
                    }
                    else
                    {
                        block.posX = x;
                        block.posY = y;
                        block.posZ = z;
                    }
                } while (!wasCorrect);
                blocks[x][y].Add(block);
            }

            camera.PosRotScaleComponent.Position = new Vector3(3.37f, 59.31f, 22.5f);
            camera.PosRotScaleComponent.Rotation = new Vector3(0, -1.26f, 0);
            camera.FieldOfView = 10f;

            // Constructed only for its side effect of attaching itself to this game object; the
            // reference is not kept.
            new StateMachine(this);
            Restart();
        }

        private List<Block>[][] blocks = new List<Block>[NumCols][];

        /// <summary>
        /// Per-player cursor: X is the column, Y the row, and Z the height of the stack top under
        /// it (0 for an empty stack).
        /// </summary>
        private Vector3[] activeSelections = new Vector3[MaxPlayers];
        /// <summary>
        /// Per-player picked tile in the same form, or (-1, -1, -1) when none is picked.
        /// </summary>
        private Vector3[] pickedItems = new Vector3[MaxPlayers];
        private GameObject[] arrows = new GameObject[MaxPlayers];
        private GameObject[] markers = new GameObject[MaxPlayers];
        private int numPlayers;

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
        }

        public override void NewGame()
        {
            base.NewGame();
            TheGame.Get.Clear(TheGame.Get.initializeMahjong);
        }

        public override void Restart()
        {
            base.Restart();
        }

        /// <summary>
        /// A single tile that stays at its grid coordinates and, once removed is set, plays a
        /// grow-then-shrink animation before deleting itself.
        /// </summary>
        class Block : GameObject
        {
            public int posX;
            public int posY;
            public int posZ;
            public int index;
            public bool removed = false;
            private float removingTime = 0f;

            ModelComponent mc;

            public Block(int index)
                : base()
            {
                // Adds the face model for this index and the shared box model; mc keeps the box
                // component, whose scene object is set to be rendered.
                mc = new ModelComponent(this, blockModels[index]);
                mc = new ModelComponent(this, blockBack);
                this.index = index;
                mc.SceneObject.Visibility = ObjectVisibility.Rendered;
            }

            /// <summary>
            /// Maps grid coordinates to world space: each level up shifts a tile 0.75 to the right,
            /// half the 1.5 column spacing, and 0.3 higher. Example: (2, 1, 1) gives (3.75, 0.3,
            /// 2), midway between the level-0 tiles of column 2 (at 3.0) and column 3 (at 4.5).
            /// </summary>
            public static Vector3 GetBlockPosition(int x, int y, int z)
            {
                return new Vector3(x * 1.5f + z * 0.75f, z * 0.3f, y * 2f);
            }

            public override void Update(TimeSpan timeSpan)
            {
                base.Update(timeSpan);

                PosRotScaleComponent posRotScale = FindComponentByType<PosRotScaleComponent>();
                if (removed)
                {
                    // The animation runs four times faster than real time. The scale grows from 1
                    // to 1.4 while removingTime is under 0.5, then shrinks linearly to 0 by 1.5
                    // (for example 0.7 at 1.0). The block is deleted after about 0.375 real
                    // seconds.
                    removingTime += timeSpan.TotalSecondsF() * 4f;
                    if (removingTime < 0.5f)
                    {
                        posRotScale.Scale = new Vector3(1 + 0.4f * removingTime / 0.5f);
                    }
                    else if (removingTime < 1.5f)
                    {
                        posRotScale.Scale = new Vector3(1.4f - (removingTime - 0.5f) * 1.4f);
                    }
                    else
                    {
                        TheGame.Get.RemoveGameObject(this);
                    }
                }
                // Position is recomputed every frame from the grid coordinates, which are only set
                // while dealing.
                posRotScale.Position = GetBlockPosition(posX, posY, posZ);
            }

        }

        /// <summary>
        /// Builds the game flow: the introduction with its help text leads to PlayingState, and the
        /// finished state is the one PlayingState shifts to.
        /// </summary>
        class StateMachine : StateMachineComponent
        {
            MahjongGame mahjong;

            public StateMachine(GameObject owner)
                : base(owner)
            {
                mahjong = (owner as MahjongGame);

                AddState(new IntroductionState(this, mahjong));
                AddState(new PlayingState(this));
                FindStateByType<IntroductionState>().nextState = FindStateByType<PlayingState>();
                FindStateByType<IntroductionState>().introductionText = "Find two matching tiles to remove them. Clear the board to win the game. Use " + Fonts.XboxLeftStick + " left stick to navigate the board and " + Fonts.XboxA + " to select tiles.";
                AddState(new GameFinishedState(this, mahjong));
            }

            private class PlayingState : StateMachineComponent.State
            {
                public PlayingState(StateMachineComponent machine) : base(machine) { }

                public override void Update(TimeSpan timeSpan)
                {
                    MahjongGame mahjong = (machine as MahjongGame.StateMachine).mahjong;
                    mahjong.playingTime += timeSpan.TotalSecondsF();
                    base.Update(timeSpan);

                    // Players are handled in turn on the same board, so a tile the first player
                    // removes this frame is already gone for the second.
                    for (int ii = 0; ii < mahjong.numPlayers; ii++)
                    {
                        Controller controller = TheGame.Get.Players[ii];

                        int offsetX = controller.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveX);
                        int offsetY = -controller.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveY);
                        Vector3 activeSelection = mahjong.activeSelections[ii];
                        Vector3 temp = mahjong.activeSelections[ii];
                        bool found;
                        // Moves the cursor by the offsets, clamped to the board, and sets Z to the
                        // top of the stack there. A non-empty stack shorter than its left
                        // neighbour is covered by the neighbour's top tile bridging into it, so it
                        // cannot be selected. The loop then keeps stepping: a vertical move turns
                        // into a step left, no move also becomes a step left, and a horizontal
                        // move continues in its direction.
                        do
                        {
                            activeSelection.X = MathHelper.Clamp(offsetX + activeSelection.X, 0f, NumCols - 1);
                            activeSelection.Y = MathHelper.Clamp(offsetY + activeSelection.Y, 0f, NumRows - 1);
                            found = true;
                            if (mahjong.blocks[(int)activeSelection.X][(int)activeSelection.Y].Count > 0)
                            {
                                activeSelection.Z = mahjong.blocks[(int)activeSelection.X][(int)activeSelection.Y].Count - 1;
                                mahjong.activeSelections[ii] = activeSelection;
                            }
                            else
                            {
                                activeSelection.Z = 0;
                                mahjong.activeSelections[ii] = activeSelection;
                            }
                            if (activeSelection.X != 0 && mahjong.blocks[activeSelection.IntX()][activeSelection.IntY()].Count > 0 && mahjong.blocks[activeSelection.IntX()][activeSelection.IntY()].Count < mahjong.blocks[activeSelection.IntX() - 1][activeSelection.IntY()].Count)
                            {
                                found = false;
                                if (offsetY != 0)
                                {
                                    offsetY = 0;
                                    offsetX = -1;
                                }
                                if(offsetX == 0)
                                {
                                    offsetX = -1;
                                }
                            }
                        } while (!found && (activeSelection.IntX() < NumCols - 1 || offsetX == -1));
                        if (!found)
                        {
                            activeSelection = temp;
                            mahjong.activeSelections[ii] = activeSelection;
                        }

                        // A picked tile whose stack has shrunk to Z or fewer tiles has been
                        // removed by either player, so the pick is cleared; new Vector3(-1) equals
                        // the (-1, -1, -1) sentinel. Otherwise the marker sits on the picked tile,
                        // shifted left for player 0 and right for player 1, so both markers can
                        // show on one tile.
                        if (mahjong.pickedItems[ii] != new Vector3(-1, -1, -1))
                        {
                            if (mahjong.blocks[(int)mahjong.pickedItems[ii].X][(int)mahjong.pickedItems[ii].Y].Count <= mahjong.pickedItems[ii].Z)
                            {
                                mahjong.pickedItems[ii] = new Vector3(-1);
                            }
                            else
                            {
                                mahjong.markers[ii].FindComponentByType<PosRotScaleComponent>().Position = Block.GetBlockPosition((int)mahjong.pickedItems[ii].X, (int)mahjong.pickedItems[ii].Y, (int)mahjong.pickedItems[ii].Z) + new Vector3(ii == 0 ? -0.32f : 0.32f, 0.2f, 0.6f);
                            }
                        }
                        else
                        {
                            // With nothing picked, the marker is moved far from the board rather
                            // than hidden.
                            mahjong.markers[ii].FindComponentByType<PosRotScaleComponent>().Position = new Vector3(100, 0, 0);
                        }

                        if (controller.getBool((int)UIMenuComponent.MenuGameActionID.Accept, true))
                        {
                            // Needs an earlier pick and a tile under the cursor. first is the tile
                            // at the cursor and second the picked tile; two different blocks of
                            // the same model are a match.
                            if (mahjong.pickedItems[ii] != new Vector3(-1, -1, -1) && mahjong.blocks[(int)activeSelection.X][activeSelection.IntY()].Count > 0)
                            {
                                Block first = mahjong.blocks[(int)activeSelection.X][activeSelection.IntY()][activeSelection.IntZ()];
                                Block second = mahjong.blocks[(int)mahjong.pickedItems[ii].X][mahjong.pickedItems[ii].IntY()][mahjong.pickedItems[ii].IntZ()];
                                if (first.index == second.index && first != second)
                                {
                                    SoundModule.Get.playSingleSound(MemoryGame.MemoryGame.matchSound, 1f);
                                    first.removed = true;
                                    second.removed = true;
                                    mahjong.playerScores[ii]++;
                                    // Both stacks drop their last element, the top tile. The Block
                                    // objects stay in the scene until their removal animation
                                    // deletes them.
                                    mahjong.blocks[(int)activeSelection.X][activeSelection.IntY()].RemoveAt(mahjong.blocks[(int)activeSelection.X][activeSelection.IntY()].Count - 1);
                                    mahjong.blocks[(int)mahjong.pickedItems[ii].X][mahjong.pickedItems[ii].IntY()].RemoveAt(mahjong.blocks[(int)mahjong.pickedItems[ii].X][mahjong.pickedItems[ii].IntY()].Count - 1);
                                }
                            }
                            // The cursor becomes the new pick whether or not a match happened.
                            // After a match it points at a removed tile, so the check above clears
                            // it on the next frame. The same happens when Accept is pressed on an
                            // empty stack, where Z is 0 and Count is 0.
                            mahjong.pickedItems[ii] = activeSelection;
                        }

                        // The arrow floats above the cursor tile with the same per-player left or
                        // right offset as the marker.
                        Vector3 currentPosition = Block.GetBlockPosition((int)activeSelection.X, (int)activeSelection.Y, (int)activeSelection.Z);
                        mahjong.arrows[ii].FindComponentByType<PosRotScaleComponent>().Position = currentPosition + new Vector3(ii == 0 ? -0.32f : 0.32f, 1.6f, 1.5f);
                        mahjong.arrows[ii].FindComponentByType<PosRotScaleComponent>().Rotation = new Vector3(0f, MathHelper.Pi, 0f);

                        // With two players, each sees name and score in their own panel. A single
                        // player sees name and elapsed time in scores[1], the panel the
                        // constructor leaves visible.
                        if (mahjong.numPlayers == 2)
                        {
                            mahjong.scores[ii].Text.Clear();
                            mahjong.scores[ii].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[ii]));
                            mahjong.scores[ii].Text.Append("\nScore: ");
                            mahjong.scores[ii].Text.Append(mahjong.playerScores[ii]);
                            mahjong.scores[ii].ProcessText();
                        }
                        else
                        {
                            mahjong.scores[1].Text.Clear();
                            mahjong.scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[ii]));
                            mahjong.scores[1].Text.Append("\nTime: ");
                            CommonTools.AddTimeToString(mahjong.scores[1].Text, mahjong.playingTime);
                            mahjong.scores[1].ProcessText();
                        }
                    }

                    // The board counts as cleared once every stack is empty; removed Blocks may
                    // still be animating.
                    bool empty = true;
                    for (int i = 0; i < MahjongGame.NumCols; i++)
                    {
                        for (int j = 0; j < MahjongGame.NumRows; j++)
                        {
                            if (mahjong.blocks[i][j].Count > 0)
                            {
                                empty = false;
                            }
                        }
                    }

                    // Outside final builds, F5 on the main controller ends the round as if the
                    // board were cleared.
                    if (!PlatformModule.IsFinal && InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Microsoft.Xna.Framework.Input.Keys.F5))
                    {
                        empty = true;
                    }

                    if (empty)
                    {
                        var timeStr = new StringBuilder();
                        CommonTools.AddTimeToString(timeStr, mahjong.playingTime);
                        // The end text is set before the shift so the finished state can show the
                        // time taken.
                        machine.FindStateByType<GameFinishedState>().singlePlayerEndText = "You cleared the board in " + timeStr + "!";
                        Shift(typeof(GameFinishedState));
                    }
                }

            }
        }
    }
}
