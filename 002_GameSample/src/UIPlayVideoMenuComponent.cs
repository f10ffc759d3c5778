/*
 * Shows a video full-screen over a black backdrop in the UI by copying each playing frame into an
 * image. Play starts the video at the user's music volume and sets the game music volume to 0.
 * Stop returns the image to a black square and sets the game music volume back to 1. Clear
 * disposes the video player.
 */
using IndieEngine.Components;
using IndieEngine.Components.UI;

using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using IndieEngine;

namespace GameSample
{
	public class UIPlayVideoMenuComponent : UIComponent
	{
		UIImage videoImage;
        UIImage bgImage;
		Video video;
		VideoPlayer videoPlayer;

		/// <summary>
		/// Muestra los creditos del juego una vez terminado
		/// </summary>
		public UIPlayVideoMenuComponent(GameObject owner, Video video) : base(owner)
		{
			this.bgImage = new UIImage(this.Root, RenderTools.WhiteSquareTexture);
            this.bgImage.Color = Color.Black;
            this.bgImage.Size = GraphicsModule.Get.ViewportSize;

			// Both images cover the viewport. The video image stays black until Play turns it
			// white, so the frame texture is shown untinted.
			this.videoImage = new UIImage(this.Root, RenderTools.WhiteSquareTexture);
            this.videoImage.Color = Color.Black;
			this.videoImage.Size = GraphicsModule.Get.ViewportSize;

			videoPlayer = new VideoPlayer();

			this.video = video;
		}

		public override void PreUpdate()
		{
			base.PreUpdate();

			if (videoPlayer.State == MediaState.Playing)
			{
                // A frame is fetched on each update only while the video is playing, so after
                // playback ends the last frame remains on screen until Stop.
                videoImage.Image = videoPlayer.GetTexture();
			}
		}

        public void Play()
        {
            videoPlayer.Volume = MusicModule.Get.UserMusicVolume;

            videoPlayer.Play(video);

            this.videoImage.Color = Color.White;

            MusicModule.Get.GameMusicVolume = 0;
        }

        public void Stop()
        {
            videoPlayer.Stop();

            videoImage.Image = RenderTools.WhiteSquareTexture;
            this.videoImage.Color = Color.Black;

            MusicModule.Get.GameMusicVolume = 1;
        }

        public override void Clear()
        {
            base.Clear();
            videoPlayer.Dispose();
        }
    }
}
