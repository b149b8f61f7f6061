/*
 * Runs GarviDor.exe end to end in a temporary application folder. The updater copy sits in its
 * GarviDor subfolder, and a local Python HTTP server serves the srv subfolder. The constructor
 * writes the config that points the updater at that server and places an executable script named
 * EvmeRix.exe, which leaves started.txt when run. RunUpdater starts the updater under Mono and
 * lets xdotool press Enter on its message box. The tests then check the copied files,
 * LocalVersion.xml, the logs and started.txt. The remaining tests call ZipHelper,
 * Update.CloseProcess and CusMessageBox directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using GarviDor;
using Tests.Common;
using Xunit;

namespace GarviDor.Tests
{
    /// <summary>Runs GarviDor.exe as its users do: an application folder with GarviDor/ inside, the
    /// package served by a static HTTP server on 127.0.0.1, the dialogs answered with Enter.</summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format gives each instance its own folder.
        /// </summary>
        readonly string app = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
        readonly string gd;
        readonly string srv;
        readonly Process server;

        public UpdaterTests()
        {
            Directory.CreateDirectory(app);
            gd = Path.Combine(app, "GarviDor");
            // Moving the output copy into app\GarviDor makes app the folder above the updater,
            // where the tests expect the unpacked files and EvmeRix.exe.
            Directory.Move(Stub.CopyOfOutput(), gd);
            srv = Path.Combine(app, "srv");
            Directory.CreateDirectory(srv);
            string first;
            // Port 0 lets the system pick a free port, and -u keeps Python's output unbuffered so
            // the first line can be read at once.
            server = Stub.StartPython("-u -m http.server 0 --bind 127.0.0.1 --directory \"" + srv + "\"", out first);
            // The URL is taken from inside the parentheses of the server's first line. The config
            // appends the package name to it directly.
            var url = Regex.Match(first, @"\((http://[^)]*)\)").Groups[1].Value;
            // serverV 3.2.1 is the version the successful update must write to LocalVersion.xml.
            File.WriteAllText(Path.Combine(gd, "GarviDor.exe.config"),
                "<configuration><appSettings><add key=\"requiredUpdate\" value=\"true\" />" +
                "<add key=\"url\" value=\"" + url + "CJYMAINAGENT.zip\" /><add key=\"serverV\" value=\"3.2.1\" /></appSettings></configuration>");
            // 主程序的替身：被启动时留下 started.txt
            File.WriteAllText(Path.Combine(app, "EvmeRix.exe"), "#!/bin/sh\necho started > \"$(dirname \"$0\")/started.txt\"\n");
            // Without the execute bit the updater could not start the script.
            Process.Start("chmod", "+x \"" + Path.Combine(app, "EvmeRix.exe") + "\"").WaitForExit();
        }

        public void Dispose()
        {
            // The server is stopped before its served folder is deleted.
            Stub.Stop(server);
            Directory.Delete(app, true);
        }

        /// <summary>Starts the updater, presses Enter on its message box once it shows, and returns the exit code.</summary>
        int RunUpdater()
        {
            var psi = new ProcessStartInfo("mono", "GarviDor.exe") { UseShellExecute = false, WorkingDirectory = gd };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths and case-mismatched names used
            // by the updater.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            using (var key = Process.Start("xdotool", "search --sync --onlyvisible --pid " + p.Id + " --name SysMessageBox sleep 0.5 key --window %@ Return"))
            {
                // The updater gets 60 seconds and is killed if it has not exited; the assertion
                // comes only after both processes are dealt with.
                var exited = p.WaitForExit(60000);
                if (!exited) p.Kill();
                if (!key.WaitForExit(1000)) key.Kill();
                Assert.True(exited, "the updater did not end");
                return p.ExitCode;
            }
        }

        string Version()
        {
            return XElement.Load(Path.Combine(gd, "LocalVersion.xml")).Element("version").Value;
        }

        [Fact]
        public void Update_DownloadsUnpacksCopiesWritesVersionAndStartsMainProgram()
        {
            // The directory takes the zip's name, and includeBaseDirectory is true, so every entry
            // in the archive starts with a CJYMAINAGENT.zip folder.
            var pack = Path.Combine(app, "pkg", "CJYMAINAGENT.zip");
            Directory.CreateDirectory(Path.Combine(pack, "data", "sub"));
            File.WriteAllText(Path.Combine(pack, "data", "readme.txt"), "v2");
            File.WriteAllText(Path.Combine(pack, "data", "sub", "new.txt"), "new");
            ZipFile.CreateFromDirectory(pack, Path.Combine(srv, "CJYMAINAGENT.zip"), CompressionLevel.Optimal, true);
            Directory.CreateDirectory(Path.Combine(app, "data"));
            // The v1 file must be overwritten by the package's v2.
            File.WriteAllText(Path.Combine(app, "data", "readme.txt"), "v1");

            Assert.Equal(0, RunUpdater());

            Assert.Equal("v2", File.ReadAllText(Path.Combine(app, "data", "readme.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "data", "sub", "new.txt")));
            // Neither the downloaded file nor the unpack folder may be left in GarviDor.
            Assert.False(File.Exists(Path.Combine(gd, "CJYMAINAGENT.zip.zip")));
            Assert.False(Directory.Exists(Path.Combine(gd, "CJYMAINAGENT.zip")));
            Assert.Equal("3.2.1", Version());
            var started = Path.Combine(app, "started.txt");
            // The main program starts asynchronously, so this waits at most 50 × 100 ms = 5 s for
            // its marker file.
            for (int i = 0; i < 50 && !File.Exists(started); i++) Thread.Sleep(100);
            Assert.True(File.Exists(started), "EvmeRix.exe was not started");
        }

        [Fact]
        public void FailedDownload_ShowsMessageAndEndsWithoutUpdating()
        {
            // 服务器上没有更新包：404
            Assert.Equal(0, RunUpdater());

            // The version in LocalVersion.xml stays 1.0.0, and no started.txt appears.
            Assert.Equal("1.0.0", Version());
            Assert.False(Directory.Exists(Path.Combine(gd, "CJYMAINAGENT.zip")));
            Assert.False(File.Exists(Path.Combine(app, "started.txt")));
            // The first error-*.txt in Logs must mention the failed download.
            Assert.Contains("下载失败", File.ReadAllText(Directory.GetFiles(Path.Combine(gd, "Logs"), "error-*.txt")[0]));
        }

        [Fact]
        public void CopyDirectory_OverwritesAndAddsButKeepsOtherFiles_DeleteFolder_EmptiesButKeepsFolder()
        {
            var src = Path.Combine(app, "src");
            var dest = Path.Combine(app, "dest");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            Directory.CreateDirectory(dest);
            File.WriteAllText(Path.Combine(src, "a.txt"), "new");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(dest, "a.txt"), "old");
            File.WriteAllText(Path.Combine(dest, "keep.txt"), "keep");

            ZipHelper.CopyDirectory(src, dest);

            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
            Assert.Equal("keep", File.ReadAllText(Path.Combine(dest, "keep.txt")));

            ZipHelper.DeleteFolder(dest);

            Assert.True(Directory.Exists(dest));
            Assert.Empty(Directory.GetFileSystemEntries(dest));
            // Deleting dest leaves the source tree untouched.
            Assert.True(File.Exists(Path.Combine(src, "sub", "b.txt")));
        }

        [Fact]
        public void CloseProcess_EndsTheClientProcessNamedWithExe()
        {
            // 与资源 CloseProcessName 同名的进程（这里是 sleep 的副本）
            var exe = Path.Combine(app, "CJYMAINAGENTProcess_Daemon");
            // The copy of sleep gives the process the expected name without .exe, while
            // CloseProcess is passed the name with it.
            File.Copy("/bin/sleep", exe);
            using (var p = Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false }))
            {
                GarviDor.Update.CloseProcess("CJYMAINAGENTProcess_Daemon.exe");
                Assert.True(p.WaitForExit(5000));
            }
        }
    }

    /// <summary>
    /// The Shown handler records ActiveControl's text and closes the box, so ShowDialog returns
    /// without user input; "否" is the second button of YesNo.
    /// </summary>
    public class CusMessageBoxTests
    {
        [Fact]
        public void Show_FocusesTheChosenDefaultButton()
        {
            string focused = null;
            using (var box = new CusMessageBox("提示", "继续？", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
            {
                box.Shown += delegate { focused = box.ActiveControl?.Text; box.Close(); };
                box.ShowDialog();
            }
            Assert.Equal("否", focused);
        }
    }
}
