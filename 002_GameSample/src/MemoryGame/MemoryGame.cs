/*
 * A four-by-four memory card mini-game. The static LoadContent must run before the constructor,
 * because the constructor reads the models, environment and light rig it stores. The constructor
 * builds the scene and deals sixteen tiles so that each of the eight tile models appears exactly
 * twice. Update then runs the introduction, the tile lift and flip animation, cursor movement, the
 * two-pick turn cycle and the scores, and shows a closing message once every pair is found. The
 * turn cycle shares four fields across frames: selected, previouslySelected, canUncover and
 * timeAfterUncovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
namespace GameSample.MemoryGame
{
	public class MemoryGame:MiniGameBase
	{
		const int horizontalBlocks = 4;
		const int verticalBlocks = 4;
		/// <summary>
		/// Sixteen tiles is twice the eight models, so each model fills exactly two tiles. With
		/// more tiles than twice the model count, the dealing loop's redraw would never find a free
		/// model.
		/// </summary>
		const int NumBlocks = 16;
		/// <summary>
		/// A tile's position in this array becomes its Block.Index, and two tiles match when their
		/// indexes are equal.
		/// </summary>
		public static Model[] blockModels = new Model[8];
		private static Model memoryLevel;
		public static SoundEffect turnSound;
		public static SoundEffect matchSound;
		
		List<Block> blocks = new List<Block>();
		
		private static SceneEnvironment environment;
		private static LightRig lightRig;
		int selected;
		int activePlayer;
		bool canUncover;
		float timeAfterUncovered;
		bool matchSoundPlayed;
		/// <summary>
		/// Counts completed two-pick attempts, which are shown to a single player as steps.
		/// </summary>
		float totalSteps;
		bool introductionSkipped;
		/// <summary>
		/// Holds -1 while no first pick of a pair is open.
		/// </summary>
		int previouslySelected;
		
		public static void LoadContent()
		{
			blockModels[0] = TheGame.Get.Content.Load<Model>("Emoticons/Block");
			blockModels[1] = TheGame.Get.Content.Load<Model>("Emoticons/Block_c");
			blockModels[2] = TheGame.Get.Content.Load<Model>("Emoticons/Block_e");
			blockModels[3] = TheGame.Get.Content.Load<Model>("Emoticons/Block_i");
			blockModels[4] = TheGame.Get.Content.Load<Model>("Emoticons/Block_l");
			blockModels[5] = TheGame.Get.Content.Load<Model>("Emoticons/Block_L_");
			blockModels[6] = TheGame.Get.Content.Load<Model>("Emoticons/Block_o");
			blockModels[7] = TheGame.Get.Content.Load<Model>("Emoticons/Block_p");
			memoryLevel = TheGame.Get.Content.Load<Model>("Level/level_memory");
			environment = TheGame.Get.Content.Load<SceneEnvironment>("Level/Memory_environment");
			lightRig = TheGame.Get.Content.Load<LightRig>("Level/Memory_Light_Rig");
			matchSound = TheGame.Get.Content.Load<SoundEffect>("Emoticons/match");
			turnSound = TheGame.Get.Content.Load<SoundEffect>("Emoticons/turn");
		}
		
		public MemoryGame()
		{
			GameObject level = new GameObject();
			MusicModule.Get.CurrentSet = 1;
			MusicModule.Get.playRandomFromCurrentSet();
			new ModelComponent(level, memoryLevel);
			
			GraphicsModule.Get.SceneInterface.LightManager.Submit(lightRig);
			GraphicsModule.Get.SceneEnvironment = environment;
			GraphicsModule.Get.bloom.Settings.BaseIntensity = 1.44f;
			GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
			GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.27f;
			GraphicsModule.Get.bloom.Settings.BloomSaturation = 1f;
			GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
			GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;
			
			// Tracks how many tiles have been dealt each model so far.
			int[] counts = new int[blockModels.Length];
			
			activePlayer = 0;
			// With one player, the first score panel is hidden and Update writes that player's
			// steps into scores[1] instead.
			if (TheGame.Get.Players.Length == 1)
			{
				scoresBackgrounds[0].IsHidden = true;
				scores[0].IsHidden = true;
			} else {
				scoresBackgrounds[0].IsHidden = false;
				scores[0].IsHidden = false;
			}
			
			for(int i = 0; i < NumBlocks; i++)
			{
				Block b = new Block();
				blocks.Add(b);
				int index;
				// Redraws until it finds a model used fewer than two times. For the last tile,
				// exactly one slot is left, and the loop keeps drawing until it hits that slot.
				do{
					index = CommonTools.Random.Next() % blockModels.Length;
				} while(counts[index] >= 2);
				counts[index]++;
				b.Index = index;
				new ModelComponent(b, blockModels[index]);
				PosRotScaleComponent prs = b.FindComponentByType<PosRotScaleComponent>();
				// Lays out a grid with 2-unit spacing. For example, i=5 gives column 1 and row 1,
				// which places the tile at x=-4.5, z=-3.3.
				prs.Position = new Vector3(-6.5f + 2 * (i % 4), 0.73f, -5.3f + 2 * (i / 4));
				prs.Rotation = b.FindComponentByType<PosRotScaleComponent>().Rotation.SetY(MathHelper.Pi);
				prs.Scale = new Vector3(0.2f, 0.2f, 0.2f);
			}
			
			camera.PosRotScaleComponent.Position = new Vector3(-5.26f, 13.01f, -1.8f);
			camera.PosRotScaleComponent.Rotation = new Vector3(0, -1.55f, 0);
			previouslySelected = -1;
			
			messageText.PositionModifier += new Vector2(0, 60);
			messageText.Text.Clear();
			messageText.Text.Append("Find two matching tiles to clear them. Uncover them all to win the game. Use " + Fonts.XboxLeftStick + " left stick to navigate the board and " + Fonts.XboxA + " to select tiles.");
			messageText.ProcessText();
			messageComponent.PlayAnimationSet("show2");

			
			Restart();
		}
		
		public override void  Update(TimeSpan timeSpan)
		{
			base.Update(timeSpan);
			
			// Until Accept is pressed on the main controller, Update returns early, so no tile
			// animates or can be picked.
			if (!introductionSkipped)
			{
				if (InputModule.Get.MainController.getBool((int)UIMenuComponent.MenuGameActionID.Accept, true))
				{
					introductionSkipped = true;
					messageComponent.PlayAnimationSet("hide");
				}
				return;
			}
			
			// Each increment of playerScores is one cleared pair, so play continues while fewer
			// than 8 pairs are found.
			if(playerScores[0] + playerScores[1] < blocks.Count / 2)
			{
				for(int i = 0; i < blocks.Count; i++)
				{
					Block b = blocks[i];
					if (i == selected || i == previouslySelected)
					{
						// At 4 per second, a tile lifts fully in 0.25 s. The value is clamped to
						// the 0..1 range below.
						b.SelectionValue += 4 * timeSpan.TotalSecondsF();
						if (canUncover)
						{
							// While input is open, SelectionTime cycles through 0..1.2 s and
							// drives a bobbing motion.
							b.SelectionTime += timeSpan.TotalSecondsF();
							if (b.SelectionTime >= 1.2f)
								b.SelectionTime = 0;
						}
					} else {
						b.SelectionValue -= 4 * timeSpan.TotalSecondsF();
						// The bob phase on a deselected tile winds down and snaps to 0 once it
						// leaves the 0..1.2 range.
						if (b.SelectionTime != 0)
						{
							if (b.SelectionTime < 0.6f)
							{
								b.SelectionTime -= timeSpan.TotalSecondsF() * 4;
							} else {
								b.SelectionTime -= timeSpan.TotalSecondsF() * 4;
							}
							if (b.SelectionTime < 0 || b.SelectionTime > 1.2f)
								b.SelectionTime = 0;
						}
					}
					b.SelectionValue = MathHelper.Clamp(b.SelectionValue, 0, 1);
					float value = b.SelectionValue;
					PosRotScaleComponent prs = b.FindComponentByType<PosRotScaleComponent>();
					// The expression eases the lift: sin(-π/2 + π·v) maps v in 0..1 onto -1..1,
					// and the shift and halving bring that back to 0..1. The bob then adds up to
					// 0.3; for example, a SelectionTime of 0.3 s gives sin(π/2)=1, which adds the
					// full 0.3.
					float val = ((float)Math.Sin(-MathHelper.PiOver2 + (2 * value * MathHelper.Pi * 0.5f)) + 1) * 0.5f;
					val += 0.3f * (((float)Math.Sin(2 * (b.SelectionTime / 1.2f) * MathHelper.Pi) + 1) * 0.5f);
					prs.Position = prs.Position.SetY(0.73f + 0.8f * val);
					prs.Scale = new Vector3(0.2f + val * 0.06f);
					if (b.Uncovered && prs.Rotation.Z < MathHelper.Pi)
					{
						// Rotation about Z advances 2π per second, so a tile flips face up in 0.5
						// s and is clamped at π.
						prs.Rotation = prs.Rotation.SetZ(prs.Rotation.Z + MathHelper.Pi * timeSpan.TotalSecondsF() * 2);
						if (prs.Rotation.Z > MathHelper.Pi)
							prs.Rotation = prs.Rotation.SetZ(MathHelper.Pi);
					}
					if (!b.Uncovered && prs.Rotation.Z > 0)
					{
						// A covering tile keeps turning the same way from π to 2π and then wraps
						// to 0, instead of turning back.
						prs.Rotation = prs.Rotation.SetZ(prs.Rotation.Z + MathHelper.Pi * timeSpan.TotalSecondsF() * 2);
						if (prs.Rotation.Z > MathHelper.Pi * 2)
							prs.Rotation = prs.Rotation.SetZ(0);
					}
				}
				
				// Only the active player's controller moves the cursor and picks tiles.
				Controller c = TheGame.Get.Players[activePlayer];
				
				//move selection
				if(canUncover)
				{
					int axisChange = c.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveX);
					selected += axisChange;
					// Moving right off column 3 steps back one row; for example, 7 becomes 8 and
					// then 4. Moving left from 4 gives 3, which is column 3, so 4 is added to
					// reach 7. positiveMod also handles 0 becoming -1, which it treats as column
					// 3.
					if(axisChange > 0 && CommonTools.positiveMod(selected, horizontalBlocks) == 0)
					{
						selected -= horizontalBlocks;
					}
					if(axisChange < 0 && CommonTools.positiveMod(selected, horizontalBlocks) == verticalBlocks - 1)
					{
						selected += horizontalBlocks;
					}
					// The vertical axis is negated and moves one whole row per step. Moving down
					// from row 3, for example 13 to 17, subtracts 16 to give 1. Moving up past row
					// 0, for example 2 to -2, adds 16 to give 14.
					int axisChange2 = -c.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveY);
					selected += axisChange2 * horizontalBlocks;
					if(axisChange2 > 0 && selected / horizontalBlocks == horizontalBlocks)
					{
						selected -= NumBlocks;
					}
					if(axisChange2 < 0 && selected < 0)
					{
						selected += NumBlocks;
					}
				}
				
				//select tile
				if (canUncover)
				{
					// Accept on a tile that is already uncovered is ignored. This stops a tile
					// being paired with itself and keeps matched tiles out of play.
					if (c.getBool((int)UIMenuComponent.MenuGameActionID.Accept, true) && blocks[selected].Uncovered == false)
					{
						SoundModule.Get.playSingleSound(turnSound, 1);
						// The first pick only records the tile. The second pick locks input and
						// starts the reveal timer.
						if(previouslySelected == -1)
						{
							previouslySelected = selected;
							blocks[selected].Uncovered = true;
						} else {
							totalSteps++;
							blocks[selected].Uncovered = true;
							canUncover = false;
							timeAfterUncovered = 0;
						}
						matchSoundPlayed = false;
					}
				} else {
					timeAfterUncovered += timeSpan.TotalSecondsF();
					// The match sound plays at most once per reveal, because each pick resets
					// matchSoundPlayed.
					if (blocks[previouslySelected].Index == blocks[selected].Index && !matchSoundPlayed)
					{
						SoundModule.Get.playSingleSound(matchSound, 1);
						matchSoundPlayed = true;
					}
					// After a 2-second reveal, a match scores for the active player and both tiles
					// stay face up. A mismatch covers both tiles again and, with two players,
					// passes the turn.
					if (timeAfterUncovered > 2)
					{
						canUncover = true;
						timeAfterUncovered = 0;
						if(blocks[previouslySelected].Index == blocks[selected].Index)
						{
							playerScores[activePlayer]++;
						} else {
							blocks[previouslySelected].Uncovered = false;
							blocks[selected].Uncovered = false;
							if (TheGame.Get.Players.Length == 2)
							{
								activePlayer = 1 - activePlayer;
							}
						}
						previouslySelected = -1;
					}
				}
				
				//update scores
				if (TheGame.Get.Players.Length == 1)
				{
					scores[1].Text.Clear();
					scores[1].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
					scores[1].Text.Append("\nSteps: ");
					scores[1].Text.Append(totalSteps);
					scores[1].ProcessText();
				} else {
					for (int i = 0; i < TheGame.Get.Players.Length; i++)
					{
						scores[i].Text.Clear();
						scores[i].Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[i]));
						scores[i].Text.Append("\nScore: ");
						scores[i].Text.Append(playerScores[i]);
						scores[i].ProcessText();
					}
				}
			} else {
				// gameFinished makes sure the closing message is built only once.
				if (gameFinished == false)
				{
					if(TheGame.Get.Players.Length == 1)
					{
						messageText.Text.Clear();
						messageText.Text.Append("You finished the game in ");
						messageText.Text.Append(totalSteps);
						messageText.Text.Append(" steps!");
						messageText.ProcessText();
						messageComponent.PlayAnimationSet("show2");
					} else {
						messageText.Text.Clear();
						// The three comparisons exclude one another, so exactly one result is
						// appended.
						if(playerScores[0] > playerScores[1])
						{
							messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
							messageText.Text.Append(" wins the game!");
						}
						if(playerScores[0] < playerScores[1])
						{
							messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[1]));
							messageText.Text.Append(" wins the game!");
						}
						if(playerScores[0] == playerScores[1])
						{
							messageText.Text.Append("The game ended in a draw!");
						}
						messageText.ProcessText();
						messageComponent.PlayAnimationSet("show2");
					}
					gameFinished = true;
				}
			}
			
			// In non-final builds, F5 on the keyboard sets the score to 8 pairs, which ends play
			// on the next frame.
			if (!PlatformModule.IsFinal && InputModule.Get.MainController.getBoolByControlKey((int)Controller.ControlKey.Keyboard + (int)Keys.F5))
			{
				playerScores[0] = horizontalBlocks * verticalBlocks / 2;
			}
		}
		public override void NewGame()
		{
			base.NewGame();
			TheGame.Get.Clear(TheGame.Get.initializeMemory);
		}
		public override void Restart()
		{
			base.Restart();
			// Opens input for the first pick and clears all pair state. Restart covers the tiles
			// again but does not reshuffle them.
			foreach (Block b in blocks)
				b.Uncovered = false;
			canUncover = true;
			// Both scores are reset even in single player, because the end-of-game check sums
			// them.
			playerScores[0] = playerScores[1] = 0;
			selected = 0;
			previouslySelected = -1;
			totalSteps = 0;
		}
		
		
		/// <summary>
		/// SelectionValue is the lift amount in 0..1, SelectionTime is the bob phase in 0..1.2 s,
		/// Uncovered is the target flip state, and Index is the model index this tile shares with
		/// its twin.
		/// </summary>
		class Block:GameObject
		{
			public float SelectionValue { get; set; }
			public float SelectionTime { get; set; }
			public bool Uncovered { get; set; }
			public int Index { get; set; }
		}
	}
}
