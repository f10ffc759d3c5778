using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;


namespace IndieEngine
{
    /// <summary>
    /// Plays songs from named sets through the MediaPlayer. Sets are numbered in the order their
    /// names are first added, and the volume is the user volume times the game volume.
    /// </summary>
    public class MusicModule
    {
        private static MusicModule instance;

        private List<string> setNames = new List<string>();
        private List<List<Song>> sets = new List<List<Song>>();
        private Random random = new Random();
        private Song currentSong;

        private float userMusicVolume = 0.6f;
        private float gameMusicVolume = 1.0f;

        public static MusicModule Get
        {
            get
            {
                return instance;
            }
        }

        public float UserMusicVolume
        {
            get
            {
                return userMusicVolume;
            }
            set
            {
                userMusicVolume = MathHelper.Clamp(value, 0, 1);
            }
        }
        public float GameMusicVolume
        {
            get
            {
                return gameMusicVolume;
            }
            set
            {
                gameMusicVolume = value;
            }
        }

        /// <summary>
        /// Number of the set that playRandomFromCurrentSet and update choose songs from.
        /// </summary>
        public int CurrentSet { get; set; }

        public MusicModule()
        {
            instance = this;
        }

        public void AddSong(Song song, string set)
        {
            int index = setNames.IndexOf(set);
            if (index == -1)
            {
                setNames.Add(set);
                sets.Add(new List<Song>());
                index = sets.Count - 1;
            }
            sets[index].Add(song);
        }

        public void playRandomFromCurrentSet()
        {
            List<Song> songs = sets[CurrentSet];
            currentSong = songs[random.Next(songs.Count)];
            MediaPlayer.Volume = getGlobalVolume();
            MediaPlayer.Play(currentSong);
        }

        /// <summary>
        /// Keeps the volume up to date and, once a song has ended, plays another one of the set.
        /// </summary>
        public void update(float elapsedSeconds)
        {
            MediaPlayer.Volume = getGlobalVolume();
            if (currentSong != null && MediaPlayer.State == MediaState.Stopped)
                playRandomFromCurrentSet();
        }

        private float getGlobalVolume()
        {
            return userMusicVolume * gameMusicVolume;
        }
    }
}
