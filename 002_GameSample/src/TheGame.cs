/*
 * Acts as the sample's top-level game: it names the storage application, exposes itself through a
 * typed static accessor, loads each menu's and mini-game's content plus the music, and on start
 * builds a global UI object, a UIMenu and the controller action bindings. The static LoadContent
 * calls fill static texture fields that later constructors read, so LoadContent has to run before
 * those menus are built. Each game-specific initialize method constructs one mini-game and then a
 * UIMenu(true), while initializeMenu builds only a UIMenu(false).
 */
using System;
using System.Collections.Generic;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
	public class TheGame : IndieGame
	{
		public bool[] IsPlayerFemale;
		public TheGame( String[] args ) : base( args )
		{
			StorageModule.Get.ApplicationName = "SampleGame";
		}
		public static TheGame Get
		{
			get
			{
				// The cast throws InvalidCastException when the engine's current game is some
				// other IndieGame type.
				return (TheGame)IndieGame.Get;
			}
		}
		public Controller[] Players
		{
			get;
			set;
		}
		protected override void LoadContent()
		{
			base.LoadContent();
			// Each static loader stores textures in static fields; for example the
			// UIChooseGameMenuComponent constructor reads the mahjong texture its LoadContent
			// loads, so these calls must come before those components are built.
			UIMenu.LoadContent();
			UIMainMenuComponent.LoadContent();
			UIPlayerSetupMenu.LoadContent();
			UIOptionsMenuComponent.LoadContent();
			UICreditsMenuComponent.LoadContent();
			MemoryGame.MemoryGame.LoadContent();
			SequenceGame.LoadContent();
			MahjongGame.LoadContent();
			WordPuzzleGame.LoadContent();
			AnagramsGame.LoadContent();
			TennisGame.TennisGame.LoadContent();
			TennisGame.TennisPlayer.LoadContent();

			UIChooseGameMenuComponent.LoadContent();
			// Songs are registered under a key, and the "games" key receives two songs.
			MusicModule.Get.AddSong( Content.Load<Song>( "Music/Happy Alley" ), "menu" );
			MusicModule.Get.AddSong( Content.Load<Song>( "Music/Peppy Pepe" ), "games" );
			MusicModule.Get.AddSong( Content.Load<Song>( "Music/Feelin Good" ), "games" );
		}
		//Starts the game
		protected override void StartGame ()
		{
			base.StartGame();
			GameObject globals = new GameObject();
			new UIComponent( globals );

			new UIMenu(false);
			// Each of the six actions is declared before its entries are added and gets exactly
			// two bindings; enum values are cast to int because these Controller calls take ints.
			Controller.DeclareGameAction((int)Actions.Movement);
			Controller.AddControlEntry( (int)Actions.Movement, (int)KeyMapping.LeftStick );
			Controller.AddControlEntry( (int)Actions.Movement, (int)KeyMapping.Arrows );
			Controller.DeclareGameAction((int)Actions.MainAction);
			Controller.AddControlEntry( (int)Actions.MainAction, (int)KeyMapping.RightTrigger );
			Controller.AddControlEntry( (int)Actions.MainAction, (int)KeyMapping.A );
			Controller.DeclareGameAction((int)Actions.DirectionalX);
			Controller.AddControlEntry( (int)Actions.DirectionalX, (int)KeyMapping.ArrowsLeftRight );
			Controller.AddControlEntry( (int)Actions.DirectionalX, (int)KeyMapping.DPadAxisX );
			Controller.DeclareGameAction((int)Actions.DirectionalY);
			Controller.AddControlEntry( (int)Actions.DirectionalY, (int)KeyMapping.ArrowsUpDown );
			Controller.AddControlEntry( (int)Actions.DirectionalY, (int)KeyMapping.DPadAxisY );
			Controller.DeclareGameAction((int)Actions.Target);
			Controller.AddControlEntry( (int)Actions.Target, (int)KeyMapping.Q );
			Controller.AddControlEntry( (int)Actions.Target, (int)KeyMapping.W );
			Controller.DeclareGameAction((int)Actions.Buy);
			Controller.AddControlEntry( (int)Actions.Buy, (int)KeyMapping.C );
			Controller.AddControlEntry( (int)Actions.Buy, (int)KeyMapping.Start );



		}
		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}
		public void initializeMenu()
		{
			new UIMenu(false);
		}

		/// <summary>
		/// Builds the game first and the UIMenu(true) second; the other game initializers follow
		/// the same two steps.
		/// </summary>
		public void initializeTennis()
		{
			new TennisGame.TennisGame();
			new UIMenu(true);
		}

		public void initializeMemory()
		{
			new MemoryGame.MemoryGame();
			new UIMenu(true);
		}

		public void initializeMahjong()
		{
			new MahjongGame();
			new UIMenu(true);
		}

		public void initializeWordPuzzle()
		{
			new WordPuzzleGame();
			new UIMenu(true);
		}

		public void initializeSequence()
		{
			new SequenceGame();
			new UIMenu(true);
		}

		public void initializeAnagrams()
		{
			new AnagramsGame();
			new UIMenu(true);
		}

		public List<GameObject> GameObjects
		{
			get
			{
				return gameObjects;
			}
		}
		/// <summary>
		/// IDs run from 10 to 15, and StartGame binds all six.
		/// </summary>
		public enum Actions
		{
			MainAction = 10,
			Movement = 11,
			DirectionalX = 12,
			DirectionalY = 13,
			Target = 14,
			Buy = 15
		}

	}
}
