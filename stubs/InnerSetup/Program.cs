// Stand-in for the inner Inno Setup installer, which can't be had here. It takes the switches that the
// setup passes (/VERYSILENT, /SUPPRESSMSGBOXES and /NORESTART change nothing here, /LOG="<file>" is
// where the log goes), installs the app stand-in into the folder that the setup watches, and ends
// with 0, or with 4 as Inno Setup does after a fatal error during installation.
using System;
using System.IO;
using System.Reflection;

static class Program {
    static int Main(string[] args) {
        string log = null;
        foreach (var a in args)
            if (a.StartsWith("/LOG=", StringComparison.OrdinalIgnoreCase)) log = a.Substring(5).Trim('"');
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "Dersliko Studio");
        string text; int code = 0;
        try {
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "Dersliko Studio.exe");
            using (var src = Assembly.GetExecutingAssembly().GetManifestResourceStream("Dersliko Studio.exe"))
            using (var dst = File.Create(exe))
                src.CopyTo(dst);
            text = "Kuruldu: " + exe + " (" + new FileInfo(exe).Length + " bayt)";
        } catch (Exception ex) {
            text = "Kurulum başarısız: " + ex.Message; code = 4;
        }
        if (log != null) File.WriteAllText(log, text + Environment.NewLine);
        return code;
    }
}
