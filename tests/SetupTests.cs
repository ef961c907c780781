using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Starts the built setup as a user does, under the display that the runner has (Xvfb), with the
// install folder (XDG_DATA_HOME) and the temp folder (TMPDIR) pointed at the test's own folders.
public class SetupTests : IDisposable {
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "../../../../src/bin/Debug/net48/DerslikoSetup.exe"));
    readonly string root = Path.Combine(Path.GetTempPath(), "dersliko-test-" + Guid.NewGuid().ToString("N"));
    readonly List<Process> started = new List<Process>();
    string Data { get { return Path.Combine(root, "data"); } }
    string Temp { get { return Path.Combine(root, "temp"); } }
    string AFile { get { return Path.Combine(root, "file"); } }

    public SetupTests() {
        Directory.CreateDirectory(Data);
        Directory.CreateDirectory(Temp);
        File.WriteAllText(AFile, "");
    }

    public void Dispose() {
        foreach (var p in started) if (!p.HasExited) p.Kill();
        Directory.Delete(root, true);
    }

    Process Start(string args, string data, string temp) {
        var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        psi.EnvironmentVariables["XDG_DATA_HOME"] = data;
        psi.EnvironmentVariables["TMPDIR"] = temp;
        var p = Process.Start(psi);
        started.Add(p);
        return p;
    }

    static string Xdotool(string args) {
        var p = Process.Start(new ProcessStartInfo("timeout", "20 xdotool " + args) { UseShellExecute = false, RedirectStandardOutput = true });
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output.Trim();
    }

    static string Window() {
        string w = Xdotool("search --sync --onlyvisible --name \"^Dersliko Kurulumu$\"");
        Assert.NotEqual("", w);
        return w;
    }

    static void Press(string window, int x, int y) { Xdotool("mousemove --window " + window + " " + x + " " + y + " click 1"); }

    // After a failure the window stays open; a press beside the ✕ keeps it, a press on the ✕ ends it.
    static void AssertStaysOpenUntilClosed(Process p, string window) {
        Thread.Sleep(1500);
        Press(window, 320, 100);
        Assert.False(p.WaitForExit(1500), "a press beside the ✕ ended the setup");
        Press(window, 624, 24);
        Assert.True(p.WaitForExit(10000), "a press on the ✕ did not end the setup");
    }

    [Fact]
    public void WindowOpensBorderless640x480() {
        Start("--uitest", Data, Temp);
        Assert.Contains("Geometry: 640x480", Xdotool("getwindowgeometry " + Window()));
    }

    [Fact]
    public void UiTestFillsBarInAboutSixSecondsAndWritesNothing() {
        var clock = Stopwatch.StartNew();
        var p = Start("--uitest", Data, Temp);
        Assert.True(p.WaitForExit(30000), "the --uitest run did not end by itself");
        Assert.Equal(0, p.ExitCode);
        Assert.InRange(clock.Elapsed.TotalSeconds, 5.5, 20);
        Assert.Empty(Directory.GetFileSystemEntries(Data));
        Assert.Empty(Directory.GetFileSystemEntries(Temp));
    }

    [Fact]
    public void InstallRunsInnerInstallerThenStartsTheApp() {
        var p = Start("", Data, Temp);
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(60000), "the setup did not end by itself");
        Assert.Equal(0, p.ExitCode);
        Assert.True(File.Exists(Path.Combine(Data, "Programs", "Dersliko Studio", "Dersliko Studio.exe")));
        Assert.True(File.Exists(Path.Combine(Temp, "DerslikoSetup", "dersliko-kurulum.log")));
        Assert.Contains("Dersliko Studio başlatıldı.", output);
    }

    [Fact]
    public void InstallerFailureKeepsWindowOpenWithLogUntilClosed() {
        // The install folder can't be made under a regular file, so the inner installer fails.
        var p = Start("", Path.Combine(AFile, "x"), Temp);
        string window = Window();
        string log = Path.Combine(Temp, "DerslikoSetup", "dersliko-kurulum.log");
        for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(200);
        Assert.Contains("Kurulum başarısız", File.ReadAllText(log));
        AssertStaysOpenUntilClosed(p, window);
    }

    [Fact]
    public void SetupErrorKeepsWindowOpenUntilClosed() {
        // The temp folder can't be made under a regular file, so Install itself fails.
        var p = Start("", Data, Path.Combine(AFile, "t"));
        AssertStaysOpenUntilClosed(p, Window());
    }

    [Fact]
    public void LeftPressDuringUiTestKeepsItRunning() {
        var p = Start("--uitest", Data, Temp);
        // On the ✕'s place: before any failure it is no close button, so this press drags too.
        Press(Window(), 624, 24);
        Assert.False(p.WaitForExit(2000), "a left press ended the setup");
        Assert.True(p.WaitForExit(30000), "the --uitest run did not end by itself");
        Assert.Equal(0, p.ExitCode);
    }
}
