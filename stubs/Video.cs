// Stand-in for XNA's Video and VideoPlayer (a video device), which MonoGame DesktopGL does not
// implement ("not implemented on this platform"). Compiled into the game, so these types take the
// place of MonoGame's: the player plays for the video's length, gives a blank frame, then stops.
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public System.TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        internal GraphicsDevice GraphicsDevice { get; set; }
    }

    /// <summary>
    /// Reads the video's length in seconds and its size.
    /// </summary>
    public sealed class VideoPlaceholderReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.Duration = System.TimeSpan.FromSeconds(input.ReadSingle());
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.GraphicsDevice = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            return video;
        }
    }

    public sealed class VideoPlayer : System.IDisposable
    {
        private Video video;
        private readonly Stopwatch clock = new Stopwatch();
        private Texture2D frame;

        public float Volume { get; set; }

        public MediaState State
        {
            get
            {
                if (video == null || !clock.IsRunning)
                    return MediaState.Stopped;
                return clock.Elapsed < video.Duration ? MediaState.Playing : MediaState.Stopped;
            }
        }

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        public void Stop()
        {
            clock.Reset();
        }

        /// <summary>
        /// A black frame of the video's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Color[] pixels = new Color[video.Width * video.Height];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = Color.Black;
                frame.SetData(pixels);
            }
            return frame;
        }

        public void Dispose()
        {
            if (frame != null)
                frame.Dispose();
        }
    }
}
