/*
 * Plays a timeline of songs that is driven by setting MSec. The play list maps start times to song
 * indices, and each new time looks up its entry and starts that song through MusicPlayer when the
 * entry changes. Songs and start times must be added before CompilePlayList, which builds the list
 * and ends each song with a -1 entry. Pause and Resume remember the MediaPlayer state, so music
 * resumes only if it was playing when paused. Every playback method returns at once when
 * MusicPlayer.IsAllowed is false.
 */
using System.Collections.Generic;
using SollaRio.container;
using Microsoft.Xna.Framework.Media;
using Discovery.SollaRio;

namespace Discovery
{
    public class MusicManager
    {
        #region Music Management
        /// <summary>
        /// -1 means no song; Reset puts it back so that the next MSec assignment starts the current
        /// entry again.
        /// </summary>
        int mLastSongID = -1;
        float mMSec;

        /// <summary>
        /// The MediaPlayer state seen at the last Pause, which Resume checks.
        /// </summary>
        MediaState mLastMediaState;
        /// <summary>
        /// The state this class last put the player into.
        /// </summary>
        MediaState mActiveMediaState;
        BinaryArray<float, int> mPlayList;
        List<Song> mSongs;
        float mVolume;
        MusicPlayer mMusicPlayer;

        public MusicPlayer MusicPlayer { get { return mMusicPlayer; } }
        public float MSec
        {
            get { return mMSec; }
            // The time is stored first even when playback is not allowed. A song starts only when
            // the looked-up index differs from the last one, so setting times within the same
            // entry does not restart it. Moving onto a -1 entry starts nothing but still records
            // the change.
            set
            {
                mMSec = value;
                if (!MusicPlayer.IsAllowed)
                    return;
                Resume();
                if (MusicPlayer.IsStopping)
                    return;
                int currSongID = mPlayList.Search(mMSec);
                if (mLastSongID != currSongID)
                {
                    if (currSongID != -1)
                    {
                        Song song = mSongs[currSongID];

                        mMusicPlayer.PlaySongCheck(song, mVolume, 1f);

                        mActiveMediaState = MediaState.Playing;
                        MediaPlayer.IsRepeating = false;
                    }
                    mLastSongID = currSongID;
                }
            }
        }

        public void Pause()
        {
            if (!MusicPlayer.IsAllowed)
                return;
            // Returning when already paused stops a second Pause from recording Paused, which
            // would make Resume do nothing.
            if (MediaPlayer.State == MediaState.Paused)
                return;
            mLastMediaState = MediaPlayer.State;
            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Pause();
                mActiveMediaState = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (!MusicPlayer.IsAllowed)
                return;
            if (mActiveMediaState == MediaState.Playing)
                return;
            if (mLastMediaState == MediaState.Stopped)
                return;
            // Only a player that was Playing at Pause time is resumed.
            if (mLastMediaState == MediaState.Playing)
            {
                MediaPlayer.Resume();
                mActiveMediaState = MediaState.Playing;
            }
        }

        public void Reset()
        {
            mLastSongID = -1;
        }

        public BinaryArray<float, int> PlayList { get { return mPlayList; } }
        public List<Song> Songs { get { return mSongs; } }

        /// <summary>
        /// Adds a -1 marker 180/timeDivider after each song entry, e.g. timeDivider 1 ends a song at
        /// key + 180.
        /// </summary>
        public void CompilePlayList(float timeDivider)
        {
            // The first Build gives KeyArray and ValueArray to walk; the second Build takes in the
            // added end markers.
            mPlayList.Build();
            var keys = mPlayList.KeyArray;
            var songIDs = mPlayList.ValueArray;
            int i = 0;

            foreach (var songID in songIDs)
            {
                float key = keys[i++];
                // A -1 entry is silence already and gets no end of its own.
                if (songID == -1)
                    continue;
                Song song = mSongs[songID];
                // With timeDivider 2, a song starting at 10 gets its end marker at 100.
                float nextKey = (key + 180.0f / timeDivider);
                mPlayList.Add(nextKey, -1);
            }
            mPlayList.Build();
        }

        public float Volume
        {
            get { return mVolume; }
            set { mVolume = value; mMusicPlayer.SetVolume(mVolume); }
        }
        #endregion
        public MusicManager()
        {
            mMusicPlayer = new MusicPlayer();
            mPlayList = new BinaryArray<float, int>();
            mSongs = new List<Song>();
            mMSec = 0;
        }

        public void Update(float msec)
        {
            // Only the player is advanced here; song changes come from the MSec setter.
            MusicPlayer.Update(msec);
        }
    }
}
