using Microsoft.Xna.Framework.Audio;

namespace AkaneTheKunoichi
{
    /// <summary>
    /// Sound effects and music, both loaded as SoundEffect. A sound effect owns a few copies so
    /// that it can overlap itself; only one music plays at a time. Ids equal MainPRG's
    /// id_*_sound and id_*_music constants, since the game plays sounds by number too.
    /// </summary>
    public class MSound
    {
        public readonly int SFX_MENU_MOVE = 1;
        public readonly int SFX_MENU_ENTER = 2;
        public readonly int SFX_MENU_LOCKED = 3;
        public readonly int SFX_MENU_BACK = 4;
        public readonly int SFX_MANEKINEKO_BROKEN = 5;
        public readonly int SFX_KIMONO_PIECE_TAKEN = 6;
        public readonly int SFX_SHURIKEN = 7;
        public readonly int SFX_JUMP_GRAB = 8;
        public readonly int SFX_LEVEL_COMPLETED = 9;
        public readonly int SFX_MITAVAN = 10;
        public readonly int SFX_ENEMY_BOUNCE_A = 11;
        public readonly int SFX_ENEMY_BOUNCE_B = 12;
        public readonly int SFX_AKANE_JUMP = 13;
        public readonly int SFX_AKANE_WOUND = 14;
        public readonly int SFX_AKANE_DIE = 15;
        public readonly int SFX_NINJUTSU = 16;
        public readonly int SFX_DOGS_BARKING = 17;
        public readonly int SFX_BONUS_TAKEN = 18;
        public readonly int SFX_KUNAI_HITTING = 19;
        public readonly int SFX_AMBUSH = 20;
        public readonly int SFX_GET_READY = 30;

        public readonly int MUSIC_ATRACT = 1;
        public readonly int MUSIC_INGAME = 2;
        public readonly int MUSIC_BOSS = 3;
        public readonly int MUSIC_LEVEL_COMPLETED = 4;
        public readonly int MUSIC_INTRO = 5;

        /// <summary>
        /// Volume change per frame while the music eases toward its target.
        /// </summary>
        const float VOLUME_MUSIC_STEP = 0.01f;

        public bool isPlayMusicAllowed = true;
        public bool isPlaySoundFXAllowed = true;

        private MainPRG main_prg;
        private SoundEffectInstance[][] sfx = new SoundEffectInstance[32][];
        private int[] sfx_next = new int[32];
        private SoundEffect[] music = new SoundEffect[8];
        private SoundEffectInstance music_playing;
        private float volume_music = 1;
        private float volume_music_target = 1;

        public MSound(MainPRG main_prg)
        {
            this.main_prg = main_prg;
        }

        public void LoadSoundFX(int id, string asset, int instances = 1)
        {
            SoundEffect effect = main_prg.Content.Load<SoundEffect>(asset);
            sfx[id] = new SoundEffectInstance[instances];
            for (int i = 0; i < instances; i++)
            {
                sfx[id][i] = effect.CreateInstance();
            }
        }

        public void LoadMusic(int id, string asset)
        {
            music[id] = main_prg.Content.Load<SoundEffect>(asset);
        }

        /// <summary>
        /// Plays on a free copy. When every copy is busy, a forced sound restarts them in turn;
        /// an unforced one is skipped.
        /// </summary>
        public void PlaySoundFX(int id, bool isForced = true)
        {
            if (!isPlaySoundFXAllowed) return;

            SoundEffectInstance[] copies = sfx[id];
            for (int i = 0; i < copies.Length; i++)
            {
                if (copies[i].State == SoundState.Stopped)
                {
                    copies[i].Play();
                    return;
                }
            }
            if (isForced)
            {
                SoundEffectInstance copy = copies[sfx_next[id]];
                sfx_next[id] = (sfx_next[id] + 1) % copies.Length;
                copy.Stop();
                copy.Play();
            }
        }

        public void StopSoundFX(int id)
        {
            foreach (SoundEffectInstance copy in sfx[id])
            {
                copy.Stop();
            }
        }

        /// <summary>
        /// Stops the music playing and starts this one from its beginning.
        /// </summary>
        public void PlayMusic(int id, bool loop)
        {
            StopMusic();
            if (!isPlayMusicAllowed) return;

            music_playing = music[id].CreateInstance();
            music_playing.IsLooped = loop;
            music_playing.Volume = volume_music;
            music_playing.Play();
        }

        public void StopMusic()
        {
            if (music_playing == null) return;

            music_playing.Stop();
            music_playing.Dispose();
            music_playing = null;
        }

        public void PauseMusic()
        {
            if (music_playing != null) music_playing.Pause();
        }

        public void ResumeMusic()
        {
            if (music_playing != null && music_playing.State == SoundState.Paused) music_playing.Resume();
        }

        /// <summary>
        /// Sets the volume at once; the target moves with it, so no easing follows.
        /// </summary>
        public void SetVolumeMusic(float v)
        {
            volume_music = v;
            volume_music_target = v;
            if (music_playing != null) music_playing.Volume = v;
        }

        public void SetVolumeMusicTarget(float v)
        {
            volume_music_target = v;
        }

        /// <summary>
        /// Called every frame: moves the volume one step toward its target.
        /// </summary>
        public void UpdateVolumeMusic()
        {
            if (volume_music < volume_music_target)
            {
                volume_music = System.Math.Min(volume_music_target, volume_music + VOLUME_MUSIC_STEP);
            }
            else
            {
                volume_music = System.Math.Max(volume_music_target, volume_music - VOLUME_MUSIC_STEP);
            }
            if (music_playing != null) music_playing.Volume = volume_music;
        }
    }
}
