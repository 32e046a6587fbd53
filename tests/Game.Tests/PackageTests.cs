/*
 * Drives the resource-update path against a local TestHttpServer and checks ZIPManager's zip and
 * unzip helpers. Env builds an app folder at ResVersion 1.0.0 and a server folder at 1.0.1 holding
 * a zipped package and its manifest. It then initialises the resource and localization managers
 * and records every UpdateManager event. Tests either drive UpdateManager or build a
 * PackageUpdater through Updater, and advance Unity frames with Run or Engine.Step until a status
 * or callback shows up. The constructor and Dispose both call Fresh and Engine.Reset, so every
 * test starts with new manager singletons and an empty frame clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BELVOLOR;
using ICSharpCode.SharpZipLib.Zip;
using MMLib;
using UnityEngine;
using Xunit;

public class PackageTests : IDisposable
{
    /// <summary>
    /// Supplies m_Root; Dispose calls its Dispose last, after the managers have been terminated and
    /// reset.
    /// </summary>
    readonly TempPaths m_Paths = new TempPaths();
    readonly string m_Root;
    /// <summary>
    /// Receives every logger line; tests search it for DataLog entries and for error or warning
    /// prefixes.
    /// </summary>
    readonly LogLines m_Logs = new LogLines();
    /// <summary>
    /// Holds copies of every UpdateManager event; Updater clears it, so each PackageUpdater run's
    /// sequence is checked on its own.
    /// </summary>
    readonly List<UpdatingEventArgs> m_Events = new List<UpdatingEventArgs>();
    /// <summary>
    /// One bool per finished PackageUpdater run, taken from its completion callback; Run polls its
    /// count to know when a run has ended.
    /// </summary>
    readonly List<bool> m_Done = new List<bool>();
    /// <summary>
    /// Becomes true once any UPDATING event fires while pkg.zip.tmp exists in the download folder,
    /// which shows the download writes into the .tmp file while it is in progress.
    /// </summary>
    bool m_TmpWhileUpdating;
    TestHttpServer m_Server;
    PackageFileEntity m_Pkg;

    /// <summary>
    /// Records ZIPManager's callbacks in order; OnPreUnzip returns false for the entry named Skip,
    /// and the tests expect that entry to be neither written nor listed in Post.
    /// </summary>
    class Unzip : IUnzipCallback
    {
        public string Skip;
        public List<string> Post = new List<string>();
        public List<int> Progress = new List<int>();
        public List<bool> Finished = new List<bool>();
        public bool OnPreUnzip(ZipEntry e) { return e.Name != Skip; }
        public void OnPostUnzip(ZipEntry e) { Post.Add(e.Name); }
        public void OnProgressUnzip(ZipEntry e, int n) { Progress.Add(n); }
        public void OnFinishedUnzip(bool ok) { Finished.Add(ok); }
    }

    // Pumps UpdateManager as GameMainUnity.Update does.
    class Pump : MonoBehaviour
    {
        void Update() { UpdateManager.Instance.OnUpdate(); }
    }

    /// <summary>
    /// Fresh runs before anything else, so manager instances left by an earlier test are dropped. A
    /// capture framerate of 10 makes each frame advance game time by a fixed 0.1 s, so
    /// frame-counted waits are repeatable.
    /// </summary>
    public PackageTests()
    {
        m_Root = m_Paths.Root;
        Fresh();
        Engine.Reset();
        Time.captureFramerate = 10;
        MMSingleton<MMLogger>.Instance.Init();
        MMSingleton<MMLogger>.Instance.AddListener(m_Logs);
    }

    /// <summary>
    /// m_Server is only set by Env, so ResourceManager is terminated only in tests that started the
    /// update environment; the engine and the managers are then reset as in the constructor.
    /// </summary>
    public void Dispose()
    {
        if (m_Server != null)
        {
            m_Server.Dispose();
            ResourceManager.Instance.Terminate();
        }
        Engine.Reset();
        Fresh();
        MMSingleton<MMLogger>.Instance.Uninit();
        m_Paths.Dispose();
    }

    /// <summary>
    /// Resets the seven singleton types these tests touch, so no manager state survives from one
    /// test to the next.
    /// </summary>
    static void Fresh()
    {
        TestState.ResetManagers(typeof(UpdateManager), typeof(ResourceManager), typeof(AssetBundleManager), typeof(ShaderManager), typeof(LocalizationHelper),
            typeof(CoroutineManager), typeof(ZIPManager));
    }

    /// <summary>
    /// App is the app's streaming contents folder and Srv the folder the server serves; Dl is
    /// ResourceManager's download folder, where packages land and are unzipped.
    /// </summary>
    string App { get { return m_Root + "/Assets/StreamingAssets/Contents"; } }
    string Srv { get { return m_Root + "/Server"; } }
    static string Dl { get { return ResourceManager.DownloadPath; } }
    /// <summary>
    /// Server-relative path of the package; it is used both to write the zip under Srv and to count
    /// requests for it on the server.
    /// </summary>
    static string PkgPath { get { return "/PackageFiles/pkg.zip"; } }
    static UpdateManager UM { get { return UpdateManager.Instance; } }

    // The app ships ResVersion 1.0.0, the server has 1.0.1 and a package 1.0.0 -> 1.0.1 (manifest BaseVersion as given).
    void Env(string baseVersion = "0.9.0")
    {
        // The server has to exist first, because GameSettings points URL_Resource at its Url.
        m_Server = new TestHttpServer(Srv);
        // Supplies the two localized keys whose English texts the failure test expects as
        // ERROR_OCCUR messages.
        Write(m_Root + "/Assets/Resources/Local_PreText.txt", "[{\"Key\":\"Local_Pre_11\",\"Chinese\":\"更新失败\",\"English\":\"Update failed\"},{\"Key\":\"Local_Pre_12\",\"Chinese\":\"解压失败\",\"English\":\"Unzip failed\"}]");
        Write(App + "/GameSettings.txt", "{\"URL_Resource\":\"" + m_Server.Url + "\"}");
        Write(App + "/AppSetting.json", "{\"AppVersion\":\"1.0.0\"}");
        Write(Srv + "/AppSetting.json", "{\"AppVersion\":\"1.0.0\"}");
        Write(App + "/ResSetting.json", "{\"ResVersion\":\"1.0.0\"}");
        Write(Srv + "/ResSetting.json", "{\"ResVersion\":\"1.0.1\"}");
        // A fixed seed gives the same 20000 random bytes every run. Random data barely compresses,
        // so the package stays large enough for the 5000-byte partial downloads and the 12000-byte
        // cut used later.
        var rnd = new System.Random(5);
        byte[] big = new byte[20000];
        rnd.NextBytes(big);
        Directory.CreateDirectory(m_Root + "/pkg/sub");
        File.WriteAllBytes(m_Root + "/pkg/big.bin", big);
        Write(m_Root + "/pkg/sub/c.txt", "sea");
        string zip = Srv + PkgPath;
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        // Zips the pkg folder without a root entry, so its entries (big.bin, sub/ and sub/c.txt)
        // unzip straight into Dl.
        Zip.Zip(m_Root + "/pkg", zip, false);
        // Size, MD5 and entry count come from the real zip, so they match what the server sends.
        // FileCount, 3 here counting the sub/ directory entry, is also the total every UNZIPPING
        // event must report.
        m_Pkg = new PackageFileEntity { FromVersion = "1.0.0", ToVersion = "1.0.1", FileName = "pkg.zip", FileSize = new FileInfo(zip).Length, MD5 = PackageUpdater.GenerateMD5(zip), FileCount = ZIPManager.FileInZipCount(zip) };
        // BaseVersion defaults to 0.9.0, which UM reports as a Normal package; FirstPackage passes
        // 1.0.0, and UM then reports Mini.
        var manifest = new PackageUpdaterManifest { AppVersion = "1.0.0", ResVersion = "1.0.1", BaseVersion = baseVersion, Files = new List<PackageFileEntity> { m_Pkg } };
        Write(Srv + "/PackageUpdaterManifest.json", JsonHelper.Serialize(manifest, false));
        ResourceManager.Instance.Initialize();
        LocalizationHelper.Instance.Initialize();
        Directory.CreateDirectory(Dl);
        // Each event is copied field by field, so a later change to the same args object cannot
        // alter what was recorded.
        UM.UpdateEvents += e =>
        {
            m_Events.Add(new UpdatingEventArgs { Status = e.Status, NowSize = e.NowSize, TotalSize = e.TotalSize, Msg = e.Msg });
            m_TmpWhileUpdating |= e.Status == UpdateStatus.UPDATING && File.Exists(Dl + "/pkg.zip.tmp");
        };
        // The pump's Update calls UM.OnUpdate once per frame, so every Engine.Step advances
        // UpdateManager.
        new GameObject("pump").AddComponent<Pump>();
    }

    /// <summary>
    /// Clears both records before constructing, because the constructor already raises the first
    /// status. Tests read m_Events[0] right after this call to see whether that status was
    /// HAVE_UPDATE or CONTINUE_UNZIP.
    /// </summary>
    PackageUpdater Updater()
    {
        m_Events.Clear();
        m_Done.Clear();
        return new PackageUpdater(m_Server.Url + "/PackageFiles", m_Pkg, ok => m_Done.Add(ok));
    }

    // Steps frames (HTTP runs on background threads) until the condition holds; false after 15 s.
    static bool Run(Func<bool> until)
    {
        // The condition is checked after each step, so even a condition that is already true costs
        // one frame.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < 15)
        {
            Engine.Step();
            if (until())
            {
                return true;
            }
            Thread.Sleep(1);
        }
        return false;
    }

    bool Has(UpdateStatus s) { return m_Events.Any(e => e.Status == s); }
    UpdatingEventArgs Last(UpdateStatus s) { return m_Events.Last(e => e.Status == s); }
    /// <summary>
    /// Duplicates are removed in order of first occurrence, so the many UPDATING and UNZIPPING
    /// events each appear once in the expected sequences.
    /// </summary>
    UpdateStatus[] Statuses() { return m_Events.Select(e => e.Status).Distinct().ToArray(); }

    // The package path as UpdateManager runs it: HAVE_UPDATE, confirm, stream, MD5, unzip, UPDATE_FINISH.
    void RunPackageUpdate()
    {
        // HAVE_UPDATE carries the package's byte size as TotalSize and the target ResVersion as
        // Msg; nothing is downloaded until StartUpdating is called.
        UM.Initialize();
        Assert.True(Run(() => Has(UpdateStatus.HAVE_UPDATE)));
        Assert.Equal((ulong)m_Pkg.FileSize, Last(UpdateStatus.HAVE_UPDATE).TotalSize);
        Assert.Equal("1.0.1", Last(UpdateStatus.HAVE_UPDATE).Msg);
        UM.StartUpdating();
        Assert.True(Run(() => Has(UpdateStatus.UPDATE_FINISH)));
    }

    [Fact]
    public void PackageUpdate_EndToEnd_ThroughUpdateManager()
    {
        Env();
        RunPackageUpdate();
        // With the default BaseVersion of 0.9.0 the package type is Normal; FirstPackage_IsMini
        // shows that 1.0.0 yields Mini.
        Assert.Equal(EPackageFileType.Normal, UM.GetPackageFileType());
        Assert.Equal(new[] { UpdateStatus.GET_CUR_VERSION, UpdateStatus.HAVE_UPDATE, UpdateStatus.UPDATING, UpdateStatus.START_UNZIP, UpdateStatus.UNZIPPING, UpdateStatus.UPDATE_FINISH }, Statuses());
        // Shows the download streamed into pkg.zip.tmp; after the update finishes, neither that
        // file nor pkg.zip is left behind.
        Assert.True(m_TmpWhileUpdating);
        Assert.Equal((ulong)m_Pkg.FileSize, Last(UpdateStatus.UPDATING).NowSize);
        var unzip = m_Events.Where(e => e.Status == UpdateStatus.UNZIPPING).ToList();
        // One UNZIPPING event per entry, with NowSize counting from 1; the three entries give
        // NowSize 1, 2, 3, each with TotalSize 3.
        Assert.Equal(Enumerable.Range(1, m_Pkg.FileCount).Select(i => (ulong)i), unzip.Select(e => e.NowSize));
        Assert.All(unzip, e => Assert.Equal((ulong)m_Pkg.FileCount, e.TotalSize));
        Assert.Equal("sea", File.ReadAllText(Dl + "/sub/c.txt"));
        Assert.Equal(20000, new FileInfo(Dl + "/big.bin").Length);
        Assert.False(File.Exists(Dl + "/pkg.zip") || File.Exists(Dl + "/pkg.zip.tmp"));
        // The ResSetting in Dl now carries the server's 1.0.1, and the package was requested
        // exactly once.
        Assert.Equal("1.0.1", JsonHelper.Deserialize<ResSetting>(File.ReadAllText(Dl + "/ResSetting.json")).ResVersion);
        Assert.Equal(1, m_Server.Count(PkgPath));
        // A Normal package logs no DataLog lines; only the Mini case records them.
        Assert.DoesNotContain(m_Logs, l => l.Contains("DataLog"));
    }

    [Fact]
    public void FirstPackage_IsMini_AndDataLogMainRecordsIt()
    {
        Env("1.0.0");
        RunPackageUpdate();
        Assert.Equal(EPackageFileType.Mini, UM.GetPackageFileType());
        // Keeps the text before the first comma of each DataLog line, so any fields after it are
        // not compared.
        var log = m_Logs.Where(l => l.Contains("DataLog")).Select(l => l.Split(',')[0]).ToList();
        Assert.Equal(new[] { "[INFO]:DataLog FirstPack download start", "[INFO]:DataLog FirstPack download finish", "[INFO]:DataLog FirstPack unzip start", "[INFO]:DataLog FirstPack unzip finish" }, log);
    }

    [Fact]
    public void Resume_PartialTmp_CompleteTmp_LeftArchive_WrongMd5()
    {
        Env();
        byte[] zip = File.ReadAllBytes(Srv + PkgPath);
        string tmp = Dl + "/pkg.zip.tmp";
        // Leaves the first 5000 bytes of the real zip in the .tmp file, as an interrupted download
        // would.
        File.WriteAllBytes(tmp, zip.Take(5000).ToArray());
        PackageUpdater up = Updater();
        // With a partial .tmp the constructor raises only HAVE_UPDATE, and its TotalSize is the
        // remaining byte count, FileSize minus 5000.
        Assert.Equal(new[] { UpdateStatus.HAVE_UPDATE }, Statuses());
        Assert.Equal((ulong)(m_Pkg.FileSize - 5000), m_Events[0].TotalSize);
        up.StartUpdating();
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { true }, m_Done);
        // Only the rest was fetched (Range: bytes=5000-), appended to the .tmp: the MD5 matched and the files are out.
        Assert.Equal((ulong)(m_Pkg.FileSize - 5000), Last(UpdateStatus.UPDATING).NowSize);
        Assert.Equal("sea", File.ReadAllText(Dl + "/sub/c.txt"));

        // A .tmp of full length is taken as a finished download: the constructor raises
        // CONTINUE_UNZIP and completes without StartUpdating being called.
        File.WriteAllBytes(tmp, zip);
        Updater();
        Assert.Equal(UpdateStatus.CONTINUE_UNZIP, m_Events[0].Status);
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { true }, m_Done);

        // A leftover pkg.zip is unzipped and then deleted. The server count stays at 1, so neither
        // this case nor the previous one downloaded anything.
        File.WriteAllBytes(Dl + "/pkg.zip", zip);
        Updater();
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { UpdateStatus.CONTINUE_UNZIP, UpdateStatus.START_UNZIP, UpdateStatus.UNZIPPING }, Statuses());
        Assert.False(File.Exists(Dl + "/pkg.zip"));
        Assert.Equal(1, m_Server.Count(PkgPath));

        // A full-length .tmp of zeros fails the MD5 check. After CONTINUE_UNZIP the updater
        // deletes the .tmp and falls back to HAVE_UPDATE for the whole FileSize.
        File.WriteAllBytes(tmp, new byte[m_Pkg.FileSize]);
        Updater();
        Assert.Equal(new[] { UpdateStatus.CONTINUE_UNZIP, UpdateStatus.HAVE_UPDATE }, Statuses());
        Assert.Equal((ulong)m_Pkg.FileSize, Last(UpdateStatus.HAVE_UPDATE).TotalSize);
        Assert.False(File.Exists(tmp));
    }

    [Fact]
    public void Failures_FourRetries_FailedUnzip_Terminate()
    {
        Env();
        // Each run makes at most five attempts. Four failures leave the fifth to succeed, so the
        // run uses 5 requests. The next run meets five failures and adds 5 more, making 10 in all,
        // then ends false with ERROR_OCCUR and the Local_Pre_11 text.
        m_Server.FailFirst(PkgPath, 4);
        Updater().StartUpdating();
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { true }, m_Done);
        Assert.Equal(5, m_Server.Count(PkgPath));

        m_Server.FailFirst(PkgPath, 5);
        Updater().StartUpdating();
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { false }, m_Done);
        Assert.Equal(10, m_Server.Count(PkgPath));
        Assert.Equal(UpdateStatus.ERROR_OCCUR, m_Events.Last().Status);
        Assert.Equal("Update failed", m_Events.Last().Msg);

        // An entry that cannot be written (a folder holds its name) fails the unzip; the zip is kept.
        File.Delete(Dl + "/pkg.zip.tmp");
        // The partial .tmp left by the failed run is removed first, so the copied pkg.zip, not a
        // resume, decides how the updater starts.
        File.Copy(Srv + PkgPath, Dl + "/pkg.zip");
        File.Delete(Dl + "/big.bin");
        Directory.CreateDirectory(Dl + "/big.bin");
        Updater();
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { false }, m_Done);
        Assert.Equal(UpdateStatus.ERROR_OCCUR, m_Events.Last().Status);
        // The message is the English text of Local_Pre_12, and the archive stays on disk for a
        // later attempt.
        Assert.Equal("Unzip failed", m_Events.Last().Msg);
        Assert.True(File.Exists(Dl + "/pkg.zip"));

        File.Delete(Dl + "/pkg.zip");
        PackageUpdater up = Updater();
        up.StartUpdating();
        // Terminate is called right after StartUpdating. Thirty frames later no completion has
        // fired and only the initial HAVE_UPDATE was raised, so terminating stops both the
        // download and its events.
        up.Terminate();
        for (int i = 0; i < 30; i++)
        {
            Engine.Step();
            Thread.Sleep(10);
        }
        Assert.Empty(m_Done);
        Assert.Equal(new[] { UpdateStatus.HAVE_UPDATE }, Statuses());

        // A resumed download whose stream ends early fails and keeps what it got for the next resume.
        File.WriteAllBytes(Dl + "/pkg.zip.tmp", File.ReadAllBytes(Srv + PkgPath).Take(5000).ToArray());
        // Cut ends the server's response after 12000 bytes of the range following the 5000 on
        // disk. The run reports false, and the .tmp keeps 5000 + 12000 = 17000 bytes.
        m_Server.Cut(PkgPath, 12000);
        Updater().StartUpdating();
        Assert.True(Run(() => m_Done.Count > 0));
        Assert.Equal(new[] { false }, m_Done);
        Assert.Equal(17000, new FileInfo(Dl + "/pkg.zip.tmp").Length);
    }

    [Fact]
    public void SimpleDownloader_FailingUrl_FiveTries_ThenFalseNull()
    {
        Env();
        var got = new List<object>();
        // none.json does not exist on the server; SimpleDownloader requests it five times and then
        // calls back with false and null data.
        new SimpleDownloader().StartDownload(m_Server.Url + "/none.json", (ok, data) => { got.Add(ok); got.Add(data); });
        Assert.True(Run(() => got.Count > 0));
        Assert.Equal(new object[] { false, null }, got);
        Assert.Equal(5, m_Server.Count("/none.json"));
    }

    /// <summary>
    /// Each entry is "type|name|size|md5"; TotalFileCount and TotalFileSize are summed from the
    /// entries, so sizes 5 and 4 give 2 files and 9 bytes.
    /// </summary>
    static string Manifest(string version, params string[] files)
    {
        var m = new UpdaterManifest { Version = version, Files = new List<UpdateFileEntity>() };
        foreach (string f in files)
        {
            string[] p = f.Split('|');
            m.Files.Add(new UpdateFileEntity { FileType = int.Parse(p[0]), FileName = p[1], FileSize = long.Parse(p[2]), MD5 = p[3] });
            m.TotalFileCount++;
            m.TotalFileSize += long.Parse(p[2]);
        }
        return JsonHelper.Serialize(m, false);
    }

    [Fact]
    public void SingleRes_RetriedDownload_LocalManifestTotals()
    {
        Env();
        // Locally a.txt is 3 bytes with an old MD5. The server has a 5-byte a.txt with a new MD5
        // and adds b.bundle of type 0, so both are fetched and HAVE_UPDATE totals 5 + 4 = 9.
        Write(App + "/UpdaterManifest.json", Manifest("1.0.0", "1|a.txt|3|old"));
        Write(Srv + "/UpdaterManifest.json", Manifest("1.0.1", "1|a.txt|5|new", "0|b.bundle|4|b"));
        Write(Srv + "/a.txt", "hello");
        // The type-0 file is served from Bundles/ and lands in DownloadBundlesPath, while type-1
        // a.txt lands directly in Dl.
        Write(Srv + "/Bundles/b.bundle", "bbbb");
        // a.txt fails twice and then succeeds, so it takes three requests in all and the update
        // still ends "True True".
        m_Server.FailFirst("/a.txt", 2);
        var done = new List<string>();
        // The escaping name ("../x" refused with ERROR_OCCUR) is ClientTests' Update_FailingDownloads "/Escape.txt" case.
        var up = new SingleResUpdater(m_Server.Url, (ok, has) => done.Add(ok + " " + has));
        Assert.True(Run(() => Has(UpdateStatus.HAVE_UPDATE)));
        Assert.Equal(9UL, Last(UpdateStatus.HAVE_UPDATE).TotalSize);
        up.StartUpdating();
        Assert.True(Run(() => done.Count > 0));
        Assert.Equal(new[] { "True True" }, done);
        Assert.Equal(3, m_Server.Count("/a.txt"));
        Assert.Equal("hello", File.ReadAllText(Dl + "/a.txt"));
        Assert.Equal("bbbb", File.ReadAllText(ResourceManager.DownloadBundlesPath + "/b.bundle"));
        // The local manifest is rewritten with the server version, and its totals are recomputed
        // over both files.
        var local = JsonHelper.Deserialize<UpdaterManifest>(File.ReadAllText(Dl + "/UpdaterManifest.json"));
        Assert.Equal("1.0.1", local.Version);
        Assert.Equal(2, local.TotalFileCount);
        Assert.Equal(9L, local.TotalFileSize);

        // An empty local manifest: every server file is fetched again and the manifest rebuilt.
        File.WriteAllText(Dl + "/UpdaterManifest.json", "");
        // done and m_Events are cleared, so the second run's HAVE_UPDATE and callback cannot be
        // confused with the first run's.
        done.Clear();
        m_Events.Clear();
        up = new SingleResUpdater(m_Server.Url, (ok, has) => done.Add(ok + " " + has));
        Assert.True(Run(() => Has(UpdateStatus.HAVE_UPDATE)));
        up.StartUpdating();
        Assert.True(Run(() => done.Count > 0));
        Assert.Equal(new[] { "True True" }, done);
        // b.bundle is requested a second time although it is already on disk, so the empty
        // manifest led to a full refetch.
        Assert.Equal(2, m_Server.Count("/Bundles/b.bundle"));
        Assert.Equal(9L, JsonHelper.Deserialize<UpdaterManifest>(File.ReadAllText(Dl + "/UpdaterManifest.json")).TotalFileSize);
    }

    static ZIPManager Zip { get { return ZIPManager.Instance; } }

    /// <summary>
    /// Creates any missing parent folders first, because File.WriteAllText does not create them.
    /// </summary>
    static void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    // A folder "src" holding a.txt, b.txt and sub/c.txt.
    string Folder()
    {
        string dir = m_Root + "/src";
        Write(dir + "/a.txt", new string('a', 2000));
        Write(dir + "/b.txt", "bee");
        Write(dir + "/sub/c.txt", "sea");
        return dir;
    }

    static List<string> Names(string zip)
    {
        // Names are sorted so the assertions do not depend on the order ZIPManager wrote the
        // entries; disposing the ZipFile releases the archive.
        using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
        {
            return z.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToList();
        }
    }

    [Fact]
    public void Zip_FolderWithAndWithoutRoot_Files_LevelAndPassword()
    {
        string dir = Folder();
        // With the root flag, the folder name prefixes every entry and is itself a directory
        // entry; without it, entries start at the folder's contents. The sub/ directory entry
        // appears in both archives.
        Assert.True(Zip.Zip(dir, m_Root + "/root.zip", true));
        Assert.Equal(new[] { "src/", "src/a.txt", "src/b.txt", "src/sub/", "src/sub/c.txt" }, Names(m_Root + "/root.zip"));
        Assert.True(Zip.Zip(dir, m_Root + "/flat.zip", false));
        Assert.Equal(new[] { "a.txt", "b.txt", "sub/", "sub/c.txt" }, Names(m_Root + "/flat.zip"));
        // A file list keeps only file names, so sub/c.txt becomes c.txt. The last argument is the
        // compression level: 2000 repeated a's at level 9 make files.zip smaller than store.zip at
        // level 0, even though files.zip holds an extra file.
        Assert.True(Zip.Zip(new[] { dir + "/a.txt", dir + "/sub/c.txt" }, m_Root + "/files.zip", 9));
        Assert.Equal(new[] { "a.txt", "c.txt" }, Names(m_Root + "/files.zip"));
        Assert.True(Zip.Zip(new[] { dir + "/a.txt" }, m_Root + "/store.zip", 0));
        Assert.True(new FileInfo(m_Root + "/files.zip").Length < new FileInfo(m_Root + "/store.zip").Length);
        // A missing input makes Zip return false, yet bad.zip is still left as an archive with no
        // entries.
        Assert.False(Zip.Zip(new[] { dir + "/missing" }, m_Root + "/bad.zip"));
        Assert.Empty(Names(m_Root + "/bad.zip"));

        // The trailing arguments are level 6 and the password "pw"; unzipping without the password
        // returns false.
        Assert.True(Zip.Zip(dir, m_Root + "/secret.zip", false, 6, "pw"));
        Assert.False(Zip.UnzipFile(m_Root + "/secret.zip", m_Root + "/nopw"));
        // Skipping b.txt through OnPreUnzip leaves it unwritten and absent from Post, while
        // Finished still reports true once.
        var cb = new Unzip { Skip = "b.txt" };
        Assert.True(Zip.UnzipFile(m_Root + "/secret.zip", m_Root + "/out", "pw", cb));
        Assert.Equal(new string('a', 2000), File.ReadAllText(m_Root + "/out/a.txt"));
        Assert.Equal("sea", File.ReadAllText(m_Root + "/out/sub/c.txt"));
        Assert.False(File.Exists(m_Root + "/out/b.txt"));
        Assert.Equal(new[] { "a.txt", "sub/c.txt" }, cb.Post.OrderBy(n => n));
        Assert.Equal(new[] { true }, cb.Finished);
    }

    [Fact]
    public void UnzipFile_FromStream_SkipsEntriesLeavingTheFolder_AndCounts()
    {
        Write(m_Root + "/plain.txt", "no zip");
        using (var zip = new ZipOutputStream(File.Create(m_Root + "/evil.zip")))
        {
            // Each entry's content is its own name, so a written file shows which entry it came
            // from. Two names climb out of the target through "..", one is a bare directory entry,
            // and no/dir/entry.txt has no directory entries before it.
            foreach (string name in new[] { "../evil.txt", "ok/../../x.txt", "dir/", "dir/good.txt", "no/dir/entry.txt" })
            {
                zip.PutNextEntry(new ZipEntry(name));
                byte[] b = Encoding.UTF8.GetBytes(name);
                zip.Write(b, 0, b.Length);
            }
        }
        var cb = new Unzip();
        using (Stream s = File.OpenRead(m_Root + "/evil.zip"))
        {
            // Unzipping from a stream still returns true. The two ".." entries are not written
            // above out/in, directory entries never reach Post, and the missing folders for
            // no/dir/entry.txt are created.
            Assert.True(Zip.UnzipFile(s, m_Root + "/out/in", null, cb));
        }
        Assert.Equal("dir/good.txt", File.ReadAllText(m_Root + "/out/in/dir/good.txt"));
        Assert.False(File.Exists(m_Root + "/out/evil.txt") || File.Exists(m_Root + "/out/x.txt"));
        Assert.Equal("no/dir/entry.txt", File.ReadAllText(m_Root + "/out/in/no/dir/entry.txt"));
        Assert.Equal(new[] { "dir/good.txt", "no/dir/entry.txt" }, cb.Post);
        Assert.Equal(new[] { true }, cb.Finished);

        // The same archive unzipped a frame per entry; a file that is no zip ends in one false.
        var async = new Unzip();
        Zip.UnzipFileAsync(m_Root + "/evil.zip", m_Root + "/async", null, async);
        // Reusing cb means its Finished list already holds the stream unzip's true, so plain.txt's
        // single false makes it { true, false }.
        Zip.UnzipFileAsync(m_Root + "/plain.txt", m_Root + "/async", null, cb);
        Engine.Step(6);
        Assert.Equal("no/dir/entry.txt", File.ReadAllText(m_Root + "/async/no/dir/entry.txt"));
        Assert.Equal(new[] { true }, async.Finished);
        Assert.Equal(new[] { true, false }, cb.Finished);

        // FileInZipCount counts directory and escaping entries alike, so evil.zip gives 5, and a
        // file that is not a zip gives 0.
        Assert.Equal(5, ZIPManager.FileInZipCount(m_Root + "/evil.zip"));
        Assert.Equal(0, ZIPManager.FileInZipCount(m_Root + "/plain.txt"));
    }

    [Fact]
    public void UnzipFileAsync_OneEntryPerFrame_ThroughCoroutineManager()
    {
        Zip.Zip(Folder(), m_Root + "/f.zip", false);
        var cb = new Unzip();
        Zip.UnzipFileAsync(m_Root + "/f.zip", m_Root + "/out", null, cb);
        // The count is taken right after the call, before any frame, so its first value shows
        // which entries were handled synchronously.
        var written = new List<int> { cb.Post.Count };
        for (int i = 0; i < 6; i++)
        {
            Engine.Step();
            written.Add(cb.Post.Count);
        }
        // sub/ and sub/c.txt inside the call, a.txt and b.txt a frame each, then the end.
        Assert.Equal(new[] { 1, 2, 3, 3, 3, 3, 3 }, written);
        // Progress counts all four entries, the sub/ directory included, while Post never lists
        // sub/; that is why Post stops at 3.
        Assert.Equal(new[] { 1, 2, 3, 4 }, cb.Progress);
        Assert.Equal(new[] { true }, cb.Finished);
        Assert.Equal("sea", File.ReadAllText(m_Root + "/out/sub/c.txt"));
        // The async unzip runs through CoroutineManager, which leaves a CoroutineBehaviour in the
        // scene.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CoroutineBehaviour>());
    }
}
