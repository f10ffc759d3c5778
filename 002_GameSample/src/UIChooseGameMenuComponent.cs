/*
 * Shows the list of games to pick from, with a preview image that follows the highlighted option.
 * The constructor assigns the static mahjong texture to the preview, so the static LoadContent
 * must have run first. ProcessAction hands game-start and back actions to the owner and stops
 * there; "selected_option_" actions swap the preview texture by index and then, like every other
 * action, reach the base menu.
 */
using System;
using IndieEngine.Components.D2;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameSample
{    
	public class UIChooseGameMenuComponent : UIChoiceMenuComponent
	{
		private D2Image gameImage;
		private static Texture2D mahjong, words, memory, anagrams, sequence, zombies;
		public static void LoadContent()
		{
			mahjong = TheGame.Get.Content.Load<Texture2D>( "menu/screen_mahjong" );
			words = TheGame.Get.Content.Load<Texture2D>( "menu/screen_words" );
			memory = TheGame.Get.Content.Load<Texture2D>( "menu/screen_memory" );
			anagrams = TheGame.Get.Content.Load<Texture2D>( "menu/screen_anagrams" );
			sequence = TheGame.Get.Content.Load<Texture2D>( "menu/screen_sequence" );
			zombies = TheGame.Get.Content.Load<Texture2D>( "menu/screen_zombies" );
		}	
		public UIChooseGameMenuComponent(GameObject owner )
			: base( owner, UIMainMenuComponent.optionBackground)
		{
			this.SelectionSound = UIMainMenuComponent.selectionEffect;
			AddOption( "Mahjong", "mahjong", ""  );
			AddOption( "Crossing Words", "wordPuzzle", ""  );
			AddOption( "Memory", "memory", ""  );
			AddOption( "Anagrams", "anagrams", ""  );
			AddOption( "Sequence", "sequence", ""  );
			AddOption( "Zombies", "zombies", "" );
			// The preview starts on mahjong to match option 0, the first one added.
			gameImage = new D2Image(Root, mahjong);
			gameImage.Position = new Vector2( 240, 0 );
		}
		protected override void ProcessAction(string action)
		{
			// These actions are passed to the owner and never reach the base menu because of the
			// return.
			if( action.Equals( "memory") || action.Equals( "tennis" )
				 || action.Equals( "sequence" )|| action.Equals( "zombies" ) || action.Equals( "mahjong" )
				 || action.Equals( "wordPuzzle" ) || action.Equals( "menu_back" ) || action.Equals( "anagrams" ))
			{
				owner.ProcessAction( action );
				return;
			}
			if( action.StartsWith("selected_option_"))
			{
				int index = CommonTools.ParseInt( action );

				// Indices 0 to 5 follow the AddOption order above; any other index leaves the
				// preview unchanged.
				if( index == 0 )
				{
					gameImage.Image = mahjong;
				}
				if( index == 1 )
				{
					gameImage.Image = words;
				}
				if( index == 2 )
				{
					gameImage.Image = memory;
				}
				if( index == 3 )
				{
					gameImage.Image = anagrams;
				}
				if( index == 4 )
				{
					gameImage.Image = sequence;
				}
				if( index == 5 )
				{
					gameImage.Image = zombies;
				}
			}
			base.ProcessAction( action );
		}



	}
}
