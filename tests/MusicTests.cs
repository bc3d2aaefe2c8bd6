/*
 * Drives a MusicManager built from two songs that share one silent track, and checks the effect on
 * the static MediaPlayer. xunit creates a fresh test instance, and so a fresh manager, for each
 * test. Dispose stops playback so that the next test starts with the player stopped.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// MediaPlayer plays on the game's audio device.
    /// </summary>
    [Collection("Game")]
    public class MusicTests : IDisposable
    {
        MusicManager mMusic = new MusicManager();

        public MusicTests(GameFixture fixture)
        {
            mMusic.Songs.Add(Load("first"));
            mMusic.Songs.Add(Load("second"));
            mMusic.PlayList.Add(0, 0);
            mMusic.PlayList.Add(10, 1);
            // Compiling adds an end marker with value -1 three time units after each song start,
            // so keys 0 and 10 become 0, 3, 10, 13.
            mMusic.CompilePlayList(60);
        }

        static Song Load(string name)
        {
            return Song.FromUri(name, new Uri(Path.Combine(AppContext.BaseDirectory, "Data", "silence.ogg")));
        }

        public void Dispose()
        {
            MediaPlayer.Stop();
        }

        [Fact]
        public void CompiledPlayListEndsEachSong()
        {
            Assert.Equal(new[] { 0f, 3f, 10f, 13f }, mMusic.PlayList.KeyArray);
            Assert.Equal(new[] { 0, -1, 1, -1 }, mMusic.PlayList.ValueArray);

            // A silence entry gets no end of its own.
            MusicManager silent = new MusicManager();
            silent.Songs.Add(mMusic.Songs[0]);
            silent.PlayList.Add(0, 0);
            silent.PlayList.Add(1, -1);
            silent.CompilePlayList(60);
            // The explicit -1 at 1 stays where it is, and song 0 still gets its own end at 3.
            Assert.Equal(new[] { 0f, 1f, 3f }, silent.PlayList.KeyArray);
        }

        [Fact]
        public void TimelinePlaysTheSongThatIsDue()
        {
            mMusic.MSec = 1;
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Same(mMusic.Songs[0], MediaPlayer.Queue.ActiveSong);

            // The same song is not started again.
            MediaPlayer.Pause();
            mMusic.MSec = 2;
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            MediaPlayer.Resume();

            // Passing song 0's end marker at 3 still leaves the player in the Playing state.
            mMusic.MSec = 4;
            Assert.Equal(MediaState.Playing, MediaPlayer.State);

            mMusic.MSec = 11;
            // Moving to the next song first puts the player into a stopping state with the old
            // song still active. Only after Update advances time, here by 1.1, does song 1 start.
            Assert.True(mMusic.MusicPlayer.IsStopping);
            Assert.Same(mMusic.Songs[0], MediaPlayer.Queue.ActiveSong);
            mMusic.Update(1.1f);
            Assert.False(mMusic.MusicPlayer.IsStopping);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Assert.Same(mMusic.Songs[1], MediaPlayer.Queue.ActiveSong);

            MediaPlayer.Stop();
            mMusic.MSec = 12;
            // A manual stop is not undone by a later time within the same entry. Reset makes the
            // next time set start the due song again.
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            mMusic.Reset();
            mMusic.MSec = 12;
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
        }

        [Fact]
        public void PauseResumeAndVolumeReachTheMediaPlayer()
        {
            mMusic.MSec = 1;
            mMusic.Pause();
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            mMusic.Resume();
            Assert.Equal(MediaState.Playing, MediaPlayer.State);

            mMusic.Volume = 0.25f;
            // Volume is passed straight through to MediaPlayer.Volume.
            Assert.Equal(0.25f, MediaPlayer.Volume);
        }
    }
}
