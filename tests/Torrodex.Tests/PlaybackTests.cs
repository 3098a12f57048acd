/*
 * Tests drive the running client through the shared App fixture: app.Send feeds it server packets,
 * App.Wait polls its static state (SongHandler, Search.instance, Window.instance) until a
 * condition holds, and app.Receive reads the packets it sends back. Playback tests first call
 * StartSong to get song 7 playing. They then push position updates, pause and play, and check how
 * the ArrayPlayer reacts. Other tests click controls found by name, or call private handlers
 * through reflection, and check the packets that result.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using NAudio.Wave;
using Torrodex.UI;
using Xunit;

namespace Torrodex.Tests
{
    /// <summary>
    /// Tests in the "App" collection run one at a time and get the same App instance through the
    /// constructor, so they all act on one client and its static state.
    /// </summary>
    [Collection("App")]
    public class PlaybackTests
    {
        private readonly App app;
        private readonly string url = App.SongUrl();

        public PlaybackTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// Writes the song 7 record first and then the party's position in seconds.
        /// </summary>
        private void SendSongUpdate(int second)
        {
            app.Send(ServerPackets.partysongupdate, p => { App.WriteSong(p, 7, "Sine Song", url, 30); p.Write(second); });
        }

        /// <summary>The server starts song 7 in the party and sends its position as it goes.</summary>
        private ArrayPlayer StartSong()
        {
            // The trailing true follows the song record. The wait below expects song 7 to become
            // current while it still has no data.
            app.Send(ServerPackets.sendsongdata, p => { App.WriteSong(p, 7, "Sine Song", url, 30); p.Write(true); });
            App.Wait(() => SongHandler.currentsong != null && SongHandler.currentsong.id == 7 && !SongHandler.currentsong.hasdata);
            // The first update, at second 1, comes before the client has the song's data, and the
            // test waits for hasdata before going on.
            SendSongUpdate(1);
            App.Wait(() => SongHandler.currentsong.hasdata);
            // The second update, at second 6, is the one the test waits on to see the wave start
            // playing.
            SendSongUpdate(6);
            App.Wait(() => SongHandler.sp.ap.wave != null && SongHandler.sp.ap.wave.PlaybackState == PlaybackState.Playing);
            return SongHandler.sp.ap;
        }

        /// <summary>
        /// Calls a private instance handler by name. If no method has that name, GetMethod returns
        /// null and the call throws NullReferenceException.
        /// </summary>
        private static void Invoke(object target, string handler, params object[] args)
        {
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Writes the value to an XML string and reads it back, so a field the serializer cannot
        /// write or read comes back with its default.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (T)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void Songs_KeepTheirFields_ThroughXmlSerializer()
        {
            // The global Song takes an id first, while Torrodex.Song has none. Each is checked
            // against its own field list.
            global::Song song = RoundTrip(new global::Song(7, "Sine Song", "Tester", 30, "cache", url));
            Assert.Equal(new object[] { 7, "Sine Song", "Tester", 30, "cache", url }, new object[] { song.id, song.title, song.author, song.duration, song.location, song.url });

            Torrodex.Song other = RoundTrip(new Torrodex.Song("Sine Song", "Tester", 30, "cache", url));
            Assert.Equal(new object[] { "Sine Song", "Tester", 30, "cache", url }, new object[] { other.title, other.author, other.duration, other.location, other.url });
        }

        [Fact]
        public void Search_SendsTheText_AndTheResultsReachTheGrid()
        {
            App.Find<TextBox>(Search.instance, "tbsearch").Text = "sine";
            App.Find<Button>(Search.instance, "button1").PerformClick();
            Assert.Equal("sine", app.Receive(ClientPackets.searchquerry).ReadString());

            app.Send(ServerPackets.sendsearchqueerryresut, p => { p.Write(2); App.WriteSong(p, 1, "Sine Song", url, 30); App.WriteSong(p, 2, "Low Tremolo", url, 35); });

            DataGridView grid = App.Find<DataGridView>(Search.instance, "dataGridView1");
            App.Wait(() => Search.instance.currentlist.Count == 2);
            Assert.Equal("Sine Song", grid.Rows[0].Cells[0].Value);
            Assert.Equal(35, grid.Rows[1].Cells[2].Value);
        }

        [Fact]
        public void SongUpdate_DownloadsThePartysSong_PlaysIt_AndShowsTitleAndBar()
        {
            StartSong();

            Assert.Equal("Sine Song - Tester (30s)", Window.instance.lbsongtitle.Text);
            // After the update at 6 s of a 30 s song, the bar shows 6 / 30 = 20.
            Assert.Equal(20, App.Find<ProgressBar>(Window.instance, "pbsong").Value);
        }

        [Fact]
        public void Drift_PastMaxdifference_Seeks_AndWithinItDoesNot()
        {
            ArrayPlayer ap = StartSong();

            // The jump from about 6 s to 20 s is expected to move playback, and the wait passes
            // once the reader's position reaches 20 s.
            SendSongUpdate(20);
            App.Wait(() => ap.mp3FileReader.CurrentTime.TotalSeconds >= 20);
            Assert.Equal(PlaybackState.Playing, ap.wave.PlaybackState);

            Mp3FileReader reader = ap.mp3FileReader;
            // This update matches the current position, so there is almost no drift. Assert.Same
            // then checks that the reader was not replaced.
            SendSongUpdate((int)reader.CurrentTime.TotalSeconds);
            // Packets are handled in order, so once the pause is handled the update was too.
            app.Send(ServerPackets.pause, p => { });
            App.Wait(() => ap.wave.PlaybackState == PlaybackState.Paused);
            Assert.Same(reader, ap.mp3FileReader);
        }

        [Fact]
        public void ThePlayer_FollowsPauseAndPlayFromTheServer_AndTheVolumeSlider()
        {
            ArrayPlayer ap = StartSong();

            app.Send(ServerPackets.pause, p => { });
            App.Wait(() => ap.wave.PlaybackState == PlaybackState.Paused);
            app.Send(ServerPackets.play, p => { });
            App.Wait(() => ap.wave.PlaybackState == PlaybackState.Playing);

            App.Find<TrackBar>(Window.instance, "tbvolume").Value = 40;
            // Setting TrackBar.Value in code does not raise Scroll, so the handler is called
            // directly with null sender and args. A value of 40 is expected to give volume 0.4.
            Invoke(Window.instance, "tbvolume_Scroll", null, null);
            Assert.Equal(0.4f, ap.wave.Volume);
        }

        [Fact]
        public void Controls_SendPlayPauseNextSkipAndAddSong()
        {
            App.Find<Button>(Window.instance, "btplay").PerformClick();
            app.Receive(ClientPackets.play);
            App.Find<Button>(Window.instance, "btpause").PerformClick();
            app.Receive(ClientPackets.pause);
            App.Find<Button>(Window.instance, "btnext").PerformClick();
            app.Receive(ClientPackets.next);

            ProgressBar bar = App.Find<ProgressBar>(Window.instance, "pbsong");
            // A click at half the bar's width should send a skip fraction of 0.5, compared to two
            // decimal places.
            Invoke(Window.instance, "pbsong_MouseClick", bar, new MouseEventArgs(MouseButtons.Left, 1, bar.Width / 2, 5, 0));
            Assert.Equal(0.5f, app.Receive(ClientPackets.skip).ReadFloat(), 2);

            TextBox tburl = App.Find<TextBox>(Window.instance, "tburl");
            tburl.Text = "";
            // The click with empty text comes first. The assertion reads the first addsong packet,
            // so it passes only if that click sent none.
            App.Find<Button>(Window.instance, "btaddsong").PerformClick();
            tburl.Text = "file:///tmp/Tester%20-%20Tune.mp3";
            App.Find<Button>(Window.instance, "btaddsong").PerformClick();
            Assert.Equal(tburl.Text, app.Receive(ClientPackets.addsong).ReadString());
        }
    }
}
