// Stand-in for the maker's engine, which is not available: the background music playlist.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace Maximinus.Audio
{
    /// <summary>
    /// Plays the songs one after another and starts again after the last, fading to silence over
    /// fadeFrames while Muted.
    /// </summary>
    public static class SongPlaylist
    {
        public static bool Muted;

        private static List<SoundEffectInstance> songs;
        private static int current;
        private static bool started;
        private static float volume;
        private static float fade = 1f;
        private static int fadeFrames = 1;

        public static void LoadContent(string path, List<string> names, float songVolume, int muteFadeFrames)
        {
            List<SoundEffectInstance> loaded = new List<SoundEffectInstance>();
            foreach (string name in names)
            {
                loaded.Add(MaximinusGame.ContentManager.Load<SoundEffect>(path + name).CreateInstance());
            }
            volume = songVolume;
            fadeFrames = System.Math.Max(1, muteFadeFrames);
            current = 0;
            started = false;
            songs = loaded;
        }

        /// <summary>
        /// Called by MaximinusGame once per frame.
        /// </summary>
        internal static void Update()
        {
            if (songs == null || songs.Count == 0) return;
            fade = Muted ? fade.decrementRatio(fadeFrames) : fade.incrementRatio(fadeFrames);
            SoundEffectInstance song = songs[current];
            if (song.State == SoundState.Stopped)
            {
                // The one that ended hands over to the next, the last one to the first.
                if (started)
                {
                    current = (current + 1) % songs.Count;
                    song = songs[current];
                }
                started = true;
                song.Play();
            }
            song.Volume = volume * fade;
        }
    }
}
