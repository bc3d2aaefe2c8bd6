using Microsoft.Xna.Framework.Media;

namespace Discovery.SollaRio
{
    /// <summary>
    /// Plays songs through MediaPlayer; a different song still playing is faded out first.
    /// </summary>
    public class MusicPlayer
    {
        float mVolume = 1;
        Song mWaitingSong;
        float mWaitingVolume;
        float mFadeTime;
        float mFadeLeft;
        bool mStopping;

        /// <summary>
        /// Whether the game may play music now.
        /// </summary>
        public bool IsAllowed
        {
            get { return MediaPlayer.GameHasControl; }
        }

        /// <summary>
        /// True while a song fades out for the one that waits.
        /// </summary>
        public bool IsStopping
        {
            get { return mStopping; }
        }

        /// <summary>
        /// Plays song at volume; a different song still playing fades out over seconds first.
        /// </summary>
        public void PlaySongCheck(Song song, float volume, float seconds)
        {
            if (MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong != song)
            {
                mWaitingSong = song;
                mWaitingVolume = volume;
                mFadeTime = seconds;
                mFadeLeft = seconds;
                mStopping = true;
                return;
            }
            SetVolume(volume);
            if (MediaPlayer.State != MediaState.Playing)
            {
                MediaPlayer.Play(song);
            }
        }

        /// <summary>
        /// Carries the fade and starts the waiting song when it is done.
        /// </summary>
        public void Update(float msec)
        {
            if (!mStopping)
                return;
            mFadeLeft -= msec;
            if (mFadeLeft > 0)
            {
                MediaPlayer.Volume = mVolume * mFadeLeft / mFadeTime;
                return;
            }
            mStopping = false;
            MediaPlayer.Stop();
            PlaySongCheck(mWaitingSong, mWaitingVolume, 0);
        }

        public void SetVolume(float volume)
        {
            mVolume = volume;
            MediaPlayer.Volume = volume;
        }
    }
}
