/*
 * Loads every sound effect and the song playlist, then plays them on request. Effects come in
 * three kinds: one-shot effects that may overlap, effects kept as a single instance so they never
 * overlap themselves, and looping effects that keep running and are faded in or out. Other code
 * turns loops on or off through SFXloopStatuses, and Update, called each frame, moves each loop's
 * volume toward that wish. LoadContent must run first, since every list is created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Maximinus;
using Maximinus.Audio;

namespace Boulder
{
    /// <summary>
    /// Manages the sound played by the game.
    /// </summary>
    public class AudioBoulder
    {
        /// <summary>
        /// All the sound effects in the game
        /// </summary>
        public enum SFXID
        {
            RPGLaunch = 0,
            DoorChange,
            Drown,
            Plouf,
            Crushed,
            Burnt,
            GrapplinLaunch,
            GrapplinStop,
            Error,
            Menu,
            WorldRotating,
            BlockCreating,
            TNTExplosion,
            RPGExplosion,
            ExitLocating,
            ExitReached,
            Parachute,
            Phone
        }

        public enum SFXLOOPID
        {
            Warning = 0,
            Fuse,
            JetPackThrust
        }

        public enum SFXNoDoubleID
        {
            Jumping = 0,
            Mining,
            MiningUnbreakable,
            Cash,
            ExitInSight
        }

        /// <summary>
        /// The volume of a sound effect
        /// </summary>
        const float SFXVolume = 0.35f;

        /// <summary>
        /// The volume of a song
        /// </summary>
        const float SongVolume = 0.125f;

        /// <summary>
        /// Indexed by SFXID; each Play call on a SoundEffect starts its own playback, so one effect
        /// can sound several times at once.
        /// </summary>
        static List<SoundEffect> SFX; // only single soundeffects instances!
        static List<SoundEffectInstance> SFXloops; // happen very often at once and need to be looped, so use instances where needed

        /// <summary>
        /// Indexed by SFXNoDoubleID, one instance per effect.
        /// </summary>
        static List<SoundEffectInstance> SFXNoDoubles; // prevent double instantiation
        /// <summary>
        /// Indexed by SFXLOOPID; true asks Update to fade that loop in, false to fade it out.
        /// </summary>
        public static List<bool> SFXloopStatuses;

        public static void LoadContent()
        {
            SFX = new List<SoundEffect>();
            SFXloops = new List<SoundEffectInstance>();
            SFXNoDoubles = new List<SoundEffectInstance>();
            SFXloopStatuses = new List<bool>();
            // Each loop walks the enum from 0 until a value is undefined, so enum values must stay
            // contiguous from 0 or later members are never loaded and indexing them throws. The
            // asset name is the member name, e.g. Drown loads "Audio//SFX/Drown".
            for (int i = 0; Enum.IsDefined(typeof(SFXID), i); i++)
            {
                SFX.Add(MaximinusGame.ContentManager.Load<SoundEffect>("Audio//SFX/" + ((SFXID)i).ToString()));
            }
            for (int i = 0; Enum.IsDefined(typeof(SFXNoDoubleID), i); i++)
            {
                SFXNoDoubles.Add(MaximinusGame.ContentManager.Load<SoundEffect>("Audio//SFX/" + ((SFXNoDoubleID)i).ToString()).CreateInstance());
                SFXNoDoubles[SFXNoDoubles.Count - 1].IsLooped = false;
                SFXNoDoubles[SFXNoDoubles.Count - 1].Volume = SFXVolume;
                SFXNoDoubles[SFXNoDoubles.Count - 1].Stop();
            }
            for (int i = 0; Enum.IsDefined(typeof(SFXLOOPID), i); i++)
            {
                SFXloops.Add(MaximinusGame.ContentManager.Load<SoundEffect>("Audio//SFX/" + ((SFXLOOPID)i).ToString()).CreateInstance());
                SFXloops[SFXloops.Count - 1].IsLooped = true;
                // Loops start playing at once at volume 0 and run silently until Update raises
                // their volume.
                SFXloops[SFXloops.Count - 1].Play();
                SFXloops[SFXloops.Count - 1].Volume = 0f;
                SFXloopStatuses.Add(false);
            }
            string songsPath = "Audio/";
            List<string> songNames = new List<string>();
            songNames.Add("bigblues");
            songNames.Add("AS-AcousticBlues");
            SongPlaylist.LoadContent(songsPath, songNames, SongVolume, 40);
        }

        /// <summary>
        /// Plays a sound effect.
        /// </summary>
        /// <param name="id">Which sound effect to play</param>
        /// <param name="soundingCharacter">Character emitting the sound</param>
        public static void PlaySFX(SFXID id, Character soundingCharacter)
        {
            // Sounds from characters other than the main one are skipped while they are not
            // visible.
            if (soundingCharacter != Statics.mainChar &&
                !soundingCharacter.IsVisible
                )
                return;
            SFX[(int)id].Play(SFXVolume, 0f, 0f);
        }

        public static void PlaySFX(SFXNoDoubleID noLoopID, Character soundingCharacter)
        {
            if (soundingCharacter != Statics.mainChar &&
                !soundingCharacter.IsVisible
                )
                return;
            // A request that arrives while the instance is still playing is ignored rather than
            // restarting it.
            if (SFXNoDoubles[(int)noLoopID].State != SoundState.Playing)
                SFXNoDoubles[(int)noLoopID].Play();
        }

        /// <summary>
        /// Update the SFXLOOP volume according to their status.
        /// </summary>
        public static void Update()
        {
            // Music is muted while the quit-confirmation transition is above 0, or while a level
            // is loaded and the main character is within 750 units of DoorEndPos.
            SongPlaylist.Muted = Menus.ConfirmQuit.Transition.Transition > 0 || (Boulder.Level.Instance != null && Level.Instance.Loaded && Vector2.Distance(Statics.mainChar.Position, SpecialItem.DoorEndPos) < 750);
            for (int i = 0; i < SFXloops.Count; i++)
            {
                // The fuse passes 1 to the fade helpers as its frame count; every other loop
                // passes 30.
                int fadeFrames = i == (int)SFXLOOPID.Fuse ? 1 : 30;
                // Whenever gameplay is not updating or no level is loaded, every request is
                // cleared, so all loops fade out.
                if (!Statics.UpdateGameplay || Boulder.Level.Instance == null || !Boulder.Level.Instance.Loaded) SFXloopStatuses[i] = false;
                if (SFXloopStatuses[i])
                {
                    // A loop stopped by an earlier fade-out is restarted at volume 0, so it fades
                    // in rather than jumping to full volume.
                    if (SFXloops[i].State != SoundState.Playing)
                    {
                        SFXloops[i].Play();
                        SFXloops[i].Volume = 0f;
                    }
                    if (SFXloops[i].Volume < SFXVolume)
                    {
                        SFXloops[i].Volume = Utils.incrementRatio(SFXloops[i].Volume, fadeFrames);
                        SFXloops[i].Volume = Math.Min(SFXloops[i].Volume, SFXVolume);
                    }
                }
                else if (!SFXloopStatuses[i])
                {
                    // The loop is stopped only once its volume is exactly 0, so the fade-out is
                    // heard to its end.
                    if (SFXloops[i].Volume != 0f)
                    {
                        SFXloops[i].Volume = Utils.decrementRatio(SFXloops[i].Volume, fadeFrames);
                    }
                    else if (SFXloops[i].State == SoundState.Playing)
                    {
                        SFXloops[i].Stop();
                    }
                }
            }
        }
    }
}
