/*
 * Exercises the DJ audio player against real audio: two sample files stored beside this source, a
 * WAV tone written per test, and clips created in memory. Providers turn clips, file lists,
 * folders, playlists or a saved database into Records. RecordSet and DJSet merge those records,
 * SimplePlayer drives a Turntable through a set, and the tools attach to a player or turntable.
 * Loading and playback run across frames, so tests step the engine through RunUntil until a ready
 * flag or an event is seen, and fail once a frame budget runs out. Every test gets its own
 * temporary folder, emptied cache and emptied played-record list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Crosstales.Common.Util;
using Crosstales.DJ;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Set;
using Crosstales.DJ.Tool;
using Crosstales.DJ.Util;
using UnityEngine;
using Xunit;
using Record = Crosstales.DJ.Model.Record;

namespace SellaTro.Tests
{
    /// <summary>Jobs of the audio player (Crosstales.DJ): records, providers, sets, Turntable, SimplePlayer and the tools.</summary>
    [Collection("Engine")]
    public class DjTests : IDisposable
    {
        /// <summary>
        /// The path is built from this source file's location, so the sample files are found in the
        /// data folder next to it.
        /// </summary>
        static readonly string Mp3 = DataFile("album_x - 01 - artist_x - title_x.mp3"); // tags: Sine Song / Test Artist / Test Album
        static readonly string Ogg = DataFile("night_owl - slow_tune.ogg");              // tags: Ogg Tune / Ogg Artist / Ogg Album
        /// <summary>
        /// tmp is this test's own temporary folder, and Wav is a tone file written into it.
        /// </summary>
        readonly string tmp, Wav;

        public DjTests()
        {
            Engine.Reset();
            tmp = Directory.CreateTempSubdirectory("dj").FullName;
            // Points SELLATRO_DATA into the temporary folder, so whatever is placed under that
            // variable's folder is removed with it in Dispose.
            Environment.SetEnvironmentVariable("SELLATRO_DATA", Path.Combine(tmp, "data"));
            // The cache singleton and Context's played-record list are shared across tests, so
            // both are emptied before each test.
            Singleton<GlobalCache>.Instance.ClearCache();
            Context.AllPlayedRecords.Clear();
            // A half-second tone, used as the third format next to the MP3 and the Ogg.
            Wav = WriteWav(Path.Combine(tmp, "tone.wav"), 0.5f);
        }

        public void Dispose()
        {
            Engine.Reset();
            // An IOException from the delete is ignored so that teardown cannot fail a test.
            try { Directory.Delete(tmp, true); } catch (IOException) { }
        }

        // ---------------- helpers ----------------
        static string DataFile(string name, [CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "data", name);

        /// <summary>16-bit mono 44.1 kHz sine of the given length.</summary>
        static string WriteWav(string path, float seconds)
        {
            // One sample per step at 44100 Hz: 0.5 s gives 22050 samples, which is 44100 data
            // bytes.
            int n = (int)(44100 * seconds);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // Char arrays are written as raw bytes with no length prefix, unlike
                // BinaryWriter.Write(string). The RIFF size, 36 plus the data bytes, is the file
                // length minus the first 8 bytes.
                w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk holds a length of 16, PCM format 1, one channel, 44100 Hz, 88200
                // bytes per second (44100 × 2), a block of 2 bytes and 16 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(n * 2);
                // A 440 Hz sine with a peak of 16000, inside the 16-bit range.
                for (int i = 0; i < n; i++) w.Write((short)(16000 * Math.Sin(2 * Math.PI * 440 * i / 44100)));
            }
            return path;
        }

        /// <summary>
        /// A mono clip at 8000 Hz with 8000 samples per second of length, so Clip("a", 6f) holds
        /// 48000 samples.
        /// </summary>
        static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(8000 * seconds), 1, 8000, false);
        static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

        /// <summary>
        /// Steps one frame and sleeps 1 ms per try, for at most maxFrames tries, then checks the
        /// condition once more and fails with a message if it still isn't met.
        /// </summary>
        static void RunUntil(Func<bool> done, int maxFrames = 900)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                Engine.Step();
                Thread.Sleep(1); // the streaming download runs on a worker thread
            }
            Assert.True(done(), "condition not reached in time");
        }

        /// <summary>
        /// Paths are passed as given, including empty strings, which the provider test uses.
        /// </summary>
        static RecordProviderFile Files(params string[] paths)
        {
            var p = Add<RecordProviderFile>();
            p.Files = paths.ToList();
            return p;
        }

        /// <summary>
        /// Waits until the set is ready and holds records, so callers always receive a loaded set.
        /// </summary>
        static RecordSet Set(params BaseRecordProvider[] providers)
        {
            var set = Add<RecordSet>();
            set.RecordProviders = providers;
            RunUntil(() => set.isReady && set.Records.Count > 0);
            return set;
        }

        /// <summary>A path provider set up while inactive (no auto update), so Awake sees its uid and path.</summary>
        static RecordProviderPath PathProvider(string dir, AudioFormat format, string uid, bool recursive = true)
        {
            var go = new GameObject("path");
            go.SetActive(false);
            var p = go.AddComponent<RecordProviderPath>();
            p.AutoUpdate = false;
            p.uid = uid;
            p.Path = dir;
            p.Format = format;
            p.Recursive = recursive;
            go.SetActive(true);
            return p;
        }

        /// <summary>
        /// The player gets its own Turntable and the set, and one step lets it start up before a
        /// test uses it.
        /// </summary>
        static SimplePlayer Player(BaseSet set)
        {
            var sp = Add<SimplePlayer>();
            sp.Turntable = Add<Turntable>();
            sp.Set = set;
            Engine.Step();
            return sp;
        }

        /// <summary>
        /// The handler is removed after the end so that later plays don't set this test's flag, and
        /// one more step follows the end.
        /// </summary>
        static void PlayToEnd(Turntable tt, Record record)
        {
            bool ended = false;
            PlaybackEnd end = r => ended = true;
            tt.OnPlaybackEnd += end;
            tt.Play(record);
            RunUntil(() => ended);
            tt.OnPlaybackEnd -= end;
            Engine.Step();
        }

        // ---------------- 1. Record ----------------
        [Fact]
        public void Record_FromFilePath_GivesNameOrTagInfoDurationBitrateSizeAndFormat()
        {
            // Without the extra arguments, the fields come from the file name "album_x - 01 -
            // artist_x - title_x": underscores become spaces and words are capitalised, giving
            // Album X, Artist X and Title X.
            var byName = new Record(Mp3);
            Assert.Equal(("Title X", "Artist X", "Album X"), (byName.Title, byName.Artist, byName.Album));
            Assert.Equal(AudioFormat.MP3, byName.Format);
            Assert.Equal(new FileInfo(Mp3).Length, byName.FileSize);

            // With both flags set, the record reads the tags, duration and bitrate instead of
            // using the name.
            var tagged = new Record(Mp3, true, true);
            Assert.Equal(("Sine Song", "Test Artist", "Test Album", "Ambient", 2021), (tagged.Title, tagged.Artist, tagged.Album, tagged.Genre, tagged.Year));
            Assert.InRange(tagged.Duration, 0.5f, 0.6f);
            Assert.Equal(36, tagged.Bitrate); // 2560 bytes / 0.572 s / 125, rounded up to even
            // MusicInfo puts tab-separated label lines together; the duration shows 0:00 because
            // the file is under a second long.
            string info = tagged.MusicInfo();
            foreach (string line in new[] { "Title:\t\tSine Song", "Artist:\t\tTest Artist", "Year:\t\t2021", "Track:\t\t3/9", "Duration:\t0:00", "Bitrate:\t\t36 kbit/s", "Format:\t\tMP3" })
                Assert.Contains(line, info);

            var ogg = new Record(Ogg, true);
            Assert.Equal(("Ogg Tune", "Ogg Artist", AudioFormat.OGG), (ogg.Title, ogg.Artist, ogg.Format));
        }

        [Theory]
        [InlineData("/m/Best Of - 07 - the_band - first_song.mp3", "Best Of", "The Band", "First Song")]
        [InlineData("/m/x - the_band - first_song.wav", "", "The Band", "First Song")]
        [InlineData("C:\\m\\the_band - first_song.v2.ogg", "", "The Band", "First Song")]
        [InlineData("/m/first_song.xm", "", "", "First Song")]
        public void Record_NamePattern_GivesAlbumArtistAndTitle(string path, string album, string artist, string title)
        {
            // Four parts give album, track, artist and title; three parts drop the first; two give
            // artist and title; one gives only the title. Backslash paths and the extra ".v2"
            // before the extension are handled as well.
            var r = new Record(path);
            Assert.Equal((album, artist, title), (r.Album, r.Artist, r.Title));
        }

        // ---------------- 2. Providers ----------------
        [Fact]
        public void Providers_GiveRecordsFromClipsAndFiles()
        {
            var clips = Add<RecordProviderClip>();
            clips.Clips = new List<AudioClip> { Clip("a", 1f), null, Clip("b", 1f) };
            var files = Files(Mp3, "", Ogg);
            RunUntil(() => clips.isReady && files.isReady);

            // The null clip is skipped, and so is the empty path below; the file records keep the
            // order they were given in.
            Assert.Equal(new[] { "a", "b" }, clips.Records.Select(r => r.Name));
            Assert.Equal(new[] { Mp3, Ogg }, files.Records.Select(r => r.FilePath));
        }

        [Fact]
        public void ProviderPath_ScansAFolderForItsFormat_RecursiveOrNot()
        {
            // Layout: one.mp3 at the top, and TWO.MP3 and three.ogg in the subfolder.
            string dir = Path.Combine(tmp, "music"), sub = Path.Combine(dir, "sub");
            Directory.CreateDirectory(sub);
            File.Copy(Mp3, Path.Combine(dir, "one.mp3"));
            File.Copy(Mp3, Path.Combine(sub, "TWO.MP3"));
            File.Copy(Ogg, Path.Combine(sub, "three.ogg"));

            var p = PathProvider(dir, AudioFormat.MP3, "scan");
            // With the database off, the provider scans the folder itself.
            p.UseDatabase = false;
            p.Load();
            RunUntil(() => p.isReady);
            // The upper-case .MP3 is found too, so the extension match ignores case. Names are
            // sorted because the scan order isn't fixed.
            Assert.Equal(new[] { "one.mp3", "TWO.MP3" }, p.Records.Select(r => r.Name).OrderBy(n => n));

            p.Recursive = false;
            // Load(true) rescans with the new settings; without recursion only the top-level file
            // remains.
            p.Load(true);
            RunUntil(() => p.isReady);
            Assert.Equal(new[] { "one.mp3" }, p.Records.Select(r => r.Name));

            p.Format = AudioFormat.OGG;
            p.Recursive = true;
            p.Load(true);
            RunUntil(() => p.isReady);
            Assert.Equal(new[] { "three.ogg" }, p.Records.Select(r => r.Name));
        }

        [Fact]
        public void ProviderPlaylist_ReadsM3uWithRelativePathsAndPls()
        {
            string dir = Path.Combine(tmp, "lists");
            Directory.CreateDirectory(Path.Combine(dir, "music"));
            string mp3 = Path.Combine(dir, "music", "a.mp3");
            File.Copy(Mp3, mp3);
            // The m3u has a header, an EXTINF line giving 42 s, a path relative to the playlist's
            // folder, a blank line and an absolute path. The pls gives one file with a title and a
            // length of 7.
            File.WriteAllText(Path.Combine(dir, "list.m3u"), "#EXTM3U\n#EXTINF:42,Someone - Something\nmusic/a.mp3\n\n" + Ogg + "\n");
            File.WriteAllText(Path.Combine(dir, "list.pls"), "[playlist]\nFile1=" + Ogg + "\nTitle1=Night\nLength1=7\nNumberOfEntries=1\n");

            var m3u = Add<RecordProviderPlaylist>();
            m3u.URL = Path.Combine(dir, "list.m3u");
            var pls = Add<RecordProviderPlaylist>();
            pls.URL = Path.Combine(dir, "list.pls");
            RunUntil(() => m3u.isReady && pls.isReady);

            Assert.Equal(PlayListFormat.M3U, m3u.Format);
            // The relative entry is resolved against the playlist's folder, and the blank line
            // adds no record.
            Assert.Equal(new[] { mp3, Ogg }, m3u.Records.Select(r => r.FilePath));
            Assert.Equal(42f, m3u.Records[0].Duration);
            Assert.Equal(PlayListFormat.PLS, pls.Format);
            Assert.Equal((Ogg, 7f), (pls.Records.Single().FilePath, pls.Records[0].Duration));
        }

        [Fact]
        public void ProviderDatabase_IsSavedAndLoadedAgainUntilDeleted()
        {
            string dir = Path.Combine(tmp, "db");
            Directory.CreateDirectory(dir);
            File.Copy(Mp3, Path.Combine(dir, "a.mp3"));
            File.Copy(Mp3, Path.Combine(dir, "b.mp3"));
            // Both providers use the uid "dbtest", so the second finds the database file the first
            // saved.
            var first = PathProvider(dir, AudioFormat.MP3, "dbtest");
            first.Load();
            RunUntil(() => first.isReady);
            first.SaveDB();
            Assert.True(first.hasDBFile);

            File.Delete(Path.Combine(dir, "b.mp3"));
            var second = PathProvider(dir, AudioFormat.MP3, "dbtest");
            second.Load();
            RunUntil(() => second.isReady);
            // b.mp3 was deleted from disk but is still listed, which shows the records were read
            // from the saved database.
            Assert.Equal(new[] { "a.mp3", "b.mp3" }, second.Records.Select(r => r.Name).OrderBy(n => n)); // from the DB file, not the folder
            // Both copies are the sample MP3, so either record's size must match it.
            Assert.Equal(new FileInfo(Mp3).Length, second.Records[0].FileSize);

            // Once the database is deleted, the provider loads again from the folder, where only
            // a.mp3 is left.
            second.DeleteDB();
            RunUntil(() => second.isReady);
            Assert.False(second.hasDBFile);
            Assert.Equal(new[] { "a.mp3" }, second.Records.Select(r => r.Name));
        }

        // ---------------- 3. Sets ----------------
        [Fact]
        public void RecordSetAndDJSet_MergeProvidersWithoutDuplicates()
        {
            // The Ogg appears in both providers and the Mp3 in both sets, yet each path is listed
            // once, sorted by path.
            var set = Set(Files(Mp3, Ogg), Files(Ogg, Wav));
            var other = Set(Files(Mp3));
            var dj = Add<DJSet>();
            dj.Sets = new BaseSet[] { set, other };

            string[] expected = new[] { Mp3, Ogg, Wav }.OrderBy(p => p).ToArray();
            Assert.Equal(expected, set.Records.Select(r => r.FilePath));
            Assert.Equal(expected, dj.Records.Select(r => r.FilePath));
            // RandomRecords holds the same three paths in shuffled order, so only the sorted paths
            // are compared.
            Assert.Equal(expected, dj.RandomRecords.Select(r => r.FilePath).OrderBy(p => p));
        }

        [Fact]
        public void BaseSet_FiltersSortsCountsSumsAndSteps()
        {
            var set = Set(Files(Mp3, Ogg, Wav));

            Assert.Equal(1, set.CountRecords(new RecordFilter { Format = "ogg" }));
            // Title words are matched one by one: "title slow" matches Title X and Slow Tune. The
            // Ogg's title comes from its file name, not its tag, because the file provider built
            // the record from the path.
            Assert.Equal(new[] { "Slow Tune", "Title X" }, set.GetRecords(false, new RecordFilter { Title = "title slow" }).Select(r => r.Title).OrderBy(t => t));
            // Limit caps the count at 1 even though two titles match.
            Assert.Equal(1, set.CountRecords(new RecordFilter { Title = "title slow", Limit = 1 }));
            Assert.Equal(new[] { "Slow Tune", "Title X", "Tone" }, set.RecordsByTitle().Select(r => r.Title));
            Assert.Equal(new[] { "Tone", "Title X", "Slow Tune" }, set.RecordsByTitle(true).Select(r => r.Title));
            // SizeRecords adds up the three files' sizes.
            Assert.Equal(new FileInfo(Mp3).Length + new FileInfo(Ogg).Length + new FileInfo(Wav).Length, set.SizeRecords());
            Assert.Equal(4428 / 16000.0, set.PlaytimeRecords(new RecordFilter { Format = "ogg" }), 3); // size-based estimate without a tag

            List<Record> records = set.Records;
            // Next walks records 0, 1 and 2, then wraps to 0; Previous from that point wraps back
            // to the last record.
            Assert.Equal(new[] { records[0], records[1], records[2], records[0] }, Enumerable.Range(0, 4).Select(_ => set.Next()));
            Assert.Equal(records[2], set.Previous());
            List<Record> random = set.RandomRecords;
            // Next(true) walks the shuffled list in its own order.
            Assert.Equal(random, Enumerable.Range(0, 3).Select(_ => set.Next(true)));
        }

        [Fact]
        public void BaseSet_SortWithoutFilterAfterAFilteredSort_GivesAllRecords()
        {
            var set = Set(Files(Mp3, Ogg, Wav));
            var ogg = new RecordFilter { Format = "ogg" };

            Assert.Equal(new[] { "Slow Tune" }, set.RecordsByTitle(false, ogg).Select(r => r.Title));
            Assert.Equal(new[] { "Slow Tune" }, set.RecordsByTitle(true, ogg).Select(r => r.Title));
            // After two sorts limited to the Ogg, an unfiltered sort must cover all three records
            // again, both ascending and descending.
            Assert.Equal(new[] { "Slow Tune", "Title X", "Tone" }, set.RecordsByTitle().Select(r => r.Title));
            Assert.Equal(new[] { "Tone", "Title X", "Slow Tune" }, set.RecordsByTitle(true).Select(r => r.Title));
        }

        // ---------------- 4. Turntable ----------------
        [Fact]
        public void Turntable_PlaysMp3OggAndWav_WithItsPlaybackEvents()
        {
            var tt = Add<Turntable>();
            var events = new List<string>();
            tt.OnPlaybackStart += r => events.Add("start");
            tt.OnAudioStart += r => events.Add("audio start");
            tt.OnAudioEnd += r => events.Add("audio end");
            tt.OnPlaybackEnd += r => events.Add("end");

            // Each format is decoded by its own codec: NLayer for MP3, NVorbis for OGG and FMOD
            // for WAV.
            foreach ((string path, AudioCodec codec) in new[] { (Mp3, AudioCodec.MP3_NLayer), (Ogg, AudioCodec.OGG_NVorbis), (Wav, AudioCodec.FMOD) })
            {
                events.Clear();
                tt.Play(new Record(path));
                RunUntil(() => tt.isAudioPlaying);
                Assert.Equal(codec, tt.Codec);
                Engine.RunFrames(5);
                // Position is a fraction of the record, so five frames in, it lies well inside 0
                // to 1.
                Assert.InRange(tt.Position, 0.1f, 0.9f);
                RunUntil(() => events.Contains("end"));
                // The list is cleared before each play, so these four events must arrive in this
                // order for every record.
                Assert.Equal(new[] { "start", "audio start", "audio end", "end" }, events);
                Assert.InRange(tt.Record.Duration, 0.49f, 0.56f);
                Engine.Step();
            }
        }

        [Fact]
        public void Turntable_SeeksPausesLoopsAndStops()
        {
            var tt = Add<Turntable>();
            int loops = 0, ends = 0;
            tt.OnLoopPositionReached += (r, lp) => loops++;
            tt.OnPlaybackEnd += r => ends++;
            tt.Play(new Record(Mp3));
            RunUntil(() => tt.isAudioPlaying);

            tt.Position = 0.5f; // half of 0.549 s
            // Elapsed counts seconds, so half of the record lands at about 0.27.
            Assert.InRange(tt.Elapsed, 0.25f, 0.3f);
            tt.Pause();
            int at = tt.SamplePosition;
            Engine.RunFrames(5);
            // While paused, the sample position doesn't move across five frames; after UnPause it
            // moves forward.
            Assert.Equal((true, at), (tt.isPaused, tt.SamplePosition));
            tt.UnPause();
            Engine.RunFrames(2);
            Assert.True(tt.SamplePosition > at);

            tt.Stop();
            // Stop raises OnPlaybackEnd once and clears isPlayback.
            RunUntil(() => ends == 1);
            Assert.False(tt.isPlayback);

            tt.isLoop = true;
            tt.Play(new Record(Mp3));
            RunUntil(() => tt.isAudioPlaying);
            // In 1.5 s a record of about 0.55 s wraps at least twice. With looping on, no further
            // OnPlaybackEnd is raised, so ends stays at 1.
            Engine.RunSeconds(1.5f);
            Assert.True(loops >= 2 && tt.isAudioPlaying && ends == 1, $"loops {loops}, playing {tt.isAudioPlaying}, ends {ends}");

            tt.enabled = false; // disabling the component stops the looping record
            Engine.RunFrames(2);
            Assert.False(tt.isPlayback || tt.Source.isPlaying);
        }

        [Fact]
        public void Turntable_CachePreloadsARecordWithoutPlayingIt()
        {
            var tt = Add<Turntable>();
            bool cached = false, started = false;
            tt.OnCached += r => cached = true;
            tt.OnAudioStart += r => started = true;
            // Cache stores the whole file's bytes in GlobalCache under its path and raises
            // OnCached, but not OnAudioStart.
            tt.Cache(new Record(Mp3));
            RunUntil(() => cached);
            Assert.False(started);
            Assert.Equal(new FileInfo(Mp3).Length, GlobalCache.AudioDatas[Mp3].Length);

            int hits = Context.NumberOfCachedData;
            tt.Play(new Record(Mp3));
            RunUntil(() => tt.isAudioPlaying);
            // Playing the cached path afterwards raises NumberOfCachedData by exactly one.
            Assert.Equal(hits + 1, Context.NumberOfCachedData);
        }

        // ---------------- 5. SimplePlayer ----------------
        [Fact]
        public void SimplePlayer_PlaysTheSet_NextAtTheEndAndOnError()
        {
            string missing = DataFile("missing.mp3"); // sorts between the two files
            var sp = Player(Set(Files(Mp3, missing, Ogg)));
            var started = new List<string>();
            var failed = new List<string>();
            sp.OnAudioStart += r => started.Add(r.FilePath);
            sp.OnErrorInfo += (r, info) => failed.Add(r.FilePath);

            // The missing file raises OnErrorInfo and the player moves on, so only the Mp3 and the
            // Ogg start, in set order.
            sp.Play();
            RunUntil(() => started.Count == 2);
            Assert.Equal(new[] { Mp3, Ogg }, started);
            Assert.Equal(new[] { missing }, failed);
        }

        [Fact]
        public void SimplePlayer_PlayRandom_FollowsTheShuffledOrder()
        {
            var set = Set(Files(Mp3, Ogg, Wav));
            var sp = Player(set);
            var started = new List<Record>();
            sp.OnAudioStart += r => started.Add(r);

            // With PlayRandom set, playback follows the shuffled list through each end, so the
            // three starts equal RandomRecords.
            sp.PlayRandom = true;
            sp.Next();
            RunUntil(() => started.Count == 3);
            Assert.Equal(set.RandomRecords, started);
        }

        // ---------------- 6. Tools and cache ----------------
        [Fact]
        public void RecordFader_CrossfadesFromPlayerAToPlayerB()
        {
            var clipsA = Add<RecordProviderClip>();
            // Two six-second clips per player leave room for a two-second fade before the first
            // clip ends.
            clipsA.Clips = new List<AudioClip> { Clip("a1", 6f), Clip("a2", 6f) };
            var clipsB = Add<RecordProviderClip>();
            clipsB.Clips = new List<AudioClip> { Clip("b1", 6f), Clip("b2", 6f) };
            SimplePlayer a = Player(Set(clipsA)), b = Player(Set(clipsB));
            var fader = Add<RecordFader>();
            fader.PlayerA = a;
            fader.PlayerB = b;
            fader.FadeTime = 2f;

            a.Play();
            RunUntil(() => fader.isFading, 300); // 2 s + 0.3 s before the end of A
            Assert.Equal("a1", a.Record.Name);
            Engine.RunFrames(15);
            // Fifteen frames into the fade, both volumes lie between silent and full.
            Assert.InRange(a.Volume, 0.2f, 0.8f);
            Assert.InRange(b.Volume, 0.2f, 0.8f);
            Assert.Equal("b2", b.Record.Name);

            RunUntil(() => !fader.isFading);
            Engine.RunFrames(2);
            // Once fading stops, A is no longer in playback, B is playing, and both volumes are
            // back at 1.
            Assert.Equal((false, true), (a.isPlayback, b.isAudioPlaying));
            Assert.Equal((1f, 1f), (a.Volume, b.Volume));
        }

        [Fact]
        public void Looper_LoopsASectionOfTheRecord()
        {
            var tt = Add<Turntable>();
            var looper = Add<Looper>();
            looper.Player = tt;
            // The loop runs from 0.2 s to 0.5 s of a 2 s clip. Reaching 0.5 s takes 0.5 s, and the
            // remaining 2.5 s allow about eight 0.3 s loops, so requiring five leaves slack, and
            // OnAudioEnd never fires.
            looper.Loop = new LoopPoint { Mode = PointMode.SECONDS, StartTimePosition = 0.2f, EndTimePosition = 0.5f };
            int loops = 0;
            bool ended = false;
            looper.OnLoopPositionReached += (r, lp) => loops++;
            tt.OnAudioEnd += r => ended = true;

            tt.Play(new Record(Clip("long", 2f)));
            Engine.RunSeconds(3f);
            Assert.True(loops >= 5, "loops: " + loops);
            Assert.False(ended);
            Assert.InRange(tt.Elapsed, 0.2f, 0.6f);
        }

        [Fact]
        public void Eventer_FiresOncePerPlaybackAtItsPosition()
        {
            var tt = Add<Turntable>();
            var eventer = Add<Eventer>();
            eventer.Player = tt;
            // The event sits at 0.3 s and fires once per playback; the second playback fires it
            // again.
            eventer.Event = new EventPoint { Mode = PointMode.SECONDS, EventTimePosition = 0.3f };
            var at = new List<float>();
            eventer.OnEventPositionReached += (r, ep) => at.Add(tt.Elapsed);

            var record = new Record(Clip("one", 1f));
            PlayToEnd(tt, record);
            Assert.Single(at);
            Assert.InRange(at[0], 0.3f, 0.4f);
            PlayToEnd(tt, record);
            Assert.Equal(2, at.Count);
        }

        [Fact]
        public void RecordSaver_WritesThePlayedRecordAs16BitWav()
        {
            var tt = Add<Turntable>();
            var saver = Add<RecordSaver>();
            saver.Player = tt;
            saver.OutputPath = Path.Combine(tmp, "out");
            PlayToEnd(tt, new Record(Mp3));

            // The file is named "Artist - Title" from the record's name-based fields, the same
            // Artist X and Title X the path yields.
            byte[] wav = File.ReadAllBytes(Path.Combine(tmp, "out", "Artist X - Title X.wav"));
            Assert.Equal("RIFFWAVE", System.Text.Encoding.ASCII.GetString(wav, 0, 4) + System.Text.Encoding.ASCII.GetString(wav, 8, 4));
            // In the 44-byte RIFF header, offset 22 holds the channel count 1, offset 24 the
            // sample rate, offset 34 the bits per sample and offset 40 the data length, which must
            // equal everything after the header.
            Assert.Equal((1, 44100, 16), (BitConverter.ToInt16(wav, 22), BitConverter.ToInt32(wav, 24), BitConverter.ToInt16(wav, 34)));
            int data = BitConverter.ToInt32(wav, 40);
            Assert.Equal(wav.Length - 44, data);
            Assert.InRange(data, 20000, 24192 * 2); // 16-bit samples of the decoded record
        }

        [Fact]
        public void LoadAudioClip_DecodesARecordIntoAnAudioClip()
        {
            var tt = Add<Turntable>();
            var loader = Add<LoadAudioClip>();
            loader.Player = tt;
            AudioClip clip = null;
            loader.OnLoadClipEnd += (r, c) => clip = c;

            loader.LoadClip(Ogg);
            RunUntil(() => clip != null);
            // LoadClip decodes the Ogg into a mono clip of 22050 samples at 44100 Hz, which is
            // half a second.
            Assert.Equal((22050, 1, 44100), (clip.samples, clip.channels, clip.frequency));
            float[] pcm = new float[clip.samples];
            clip.GetData(pcm, 0);
            Assert.InRange(pcm.Max(), 0.3f, 0.7f);
            // The turntable used for decoding isn't left muted afterwards.
            Assert.False(tt.isMuted);
        }

        [Fact]
        public void GlobalCache_KeepsToItsSizeAndEvictsTheOldest()
        {
            GlobalCache cache = Singleton<GlobalCache>.Instance;
            // Both limits are 16 MiB, so three entries of 8 MiB each fit only two at a time.
            cache.ClipCacheSize = 16 * 1048576;
            cache.DataCacheSize = 16 * 1048576;
            AudioClip[] clips = Enumerable.Range(0, 3).Select(i => AudioClip.Create("c" + i, 1048576, 1, 44100, false)).ToArray(); // 8 MB each by the cache's count
            for (int i = 0; i < 3; i++)
            {
                cache.AddClip("c" + i, clips[i]);
                cache.AddData("d" + i, new byte[8 * 1048576]);
            }
            Engine.Step();

            // Only the two newest entries of each kind remain; the first one added was evicted.
            Assert.Equal(new[] { "c1", "c2" }, GlobalCache.Clips.Keys.OrderBy(k => k));
            // Compared with == because Unity reports a destroyed object as equal to null while the
            // C# reference is still set.
            Assert.True(clips[0] == null); // evicted clips are destroyed
            Assert.Equal(new[] { "d1", "d2" }, GlobalCache.AudioDatas.Keys.OrderBy(k => k));
            Assert.Equal(clips[2], cache.GetClip("c2"));
        }
    }
}
