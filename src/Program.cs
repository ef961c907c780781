/*
 * Shows a borderless 640×480 setup window that copies an installer embedded in the program to the
 * temp folder, runs it silently and reports progress as a bar and a percentage. Main runs
 * SetupForm, whose constructor reads the meta.txt and owl.png resources, starts a 33 ms UI timer,
 * and starts a background Install thread once the window is shown. Install writes target, status,
 * detail, failed, exitCode and installDone, and the timer's Tick eases shown toward target and
 * repaints. After a successful install the installed exe is launched and the process exits; after
 * a failure the window stays open with a close button.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// ====================================================================
//  Dersliko Studio — çerçevesiz kurulum karşılama penceresi
//  Koyu, çift PathGradient arka plan, baykuş görseli, ilerleme çubuğu ve yüzde.
// ====================================================================

static class Program {
    const string AppExeName = "Dersliko Studio.exe";
    /// <summary>
    /// DirSize polls this folder to estimate progress, and AppExePath is built from it.
    /// </summary>
    static readonly string InstallDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Programs", "Dersliko Studio");

    [System.Runtime.InteropServices.DllImport("shcore.dll")] static extern int SetProcessDpiAwareness(int v);
    [System.Runtime.InteropServices.DllImport("user32.dll")] static extern bool SetProcessDPIAware();

    [STAThread]
    static void Main(string[] args) {
        // The shcore call is tried first; if it throws, the user32 call is tried, and any failure
        // of both is ignored so the window still opens.
        try { SetProcessDpiAwareness(2); } catch { try { SetProcessDPIAware(); } catch {} }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        // "--uitest" anywhere in the arguments makes Install simulate progress without writing or
        // running anything.
        bool uiTest = Array.IndexOf(args, "--uitest") >= 0;
        Application.Run(new SetupForm(uiTest));
    }

    /// <summary>
    /// Names must match manifest resource names exactly; callers use the returned stream without a
    /// null check, so a missing resource throws in the caller.
    /// </summary>
    public static Stream Res(string name) {
        return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
    }
    public static string InstallDirPath { get { return InstallDir; } }
    public static string AppExePath { get { return Path.Combine(InstallDir, AppExeName); } }
}

class SetupForm : Form {
    readonly bool uiTest;
    readonly Image owl;
    readonly string version;
    readonly long expectedBytes;
    /// <summary>
    /// shown is the drawn value, eased toward target, which only the install thread writes; both
    /// run from 0 to 1.
    /// </summary>
    double shown = 0, target = 0;       // 0..1 — bar gerçek kopyalamaya bağlı
    /// <summary>
    /// Volatile because the install thread writes these and the UI timer reads them.
    /// </summary>
    volatile bool installDone = false;
    volatile int exitCode = -1;
    string status = "Kurulum başlatılıyor…", detail = "";
    bool failed = false;
    string tempSetupPath, logPath;

    readonly Font fStatus = new Font("Segoe UI", 9.5f);
    readonly Font fDetail = new Font("Segoe UI", 8f);
    readonly Font fPct = new Font("Segoe UI", 9.5f, FontStyle.Bold);
    readonly Font fClose = new Font("Segoe UI", 10f);
    Rectangle closeRect;
    bool closeHover;

    public SetupForm(bool uiTest) {
        this.uiTest = uiTest;
        // The first non-empty line is the version and the second is the expected installed byte
        // count; Trim strips the '\r' of CRLF lines, and a missing or non-numeric second line
        // throws here before the window exists.
        string[] meta = new StreamReader(Program.Res("meta.txt")).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        version = meta[0].Trim();
        expectedBytes = long.Parse(meta[1].Trim());
        owl = Image.FromStream(Program.Res("owl.png"));

        Text = "Dersliko Kurulumu";
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(640, 480);
        BackColor = Color.FromArgb(5, 5, 16);
        DoubleBuffered = true;
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch {}

        // About 30 ticks a second drive the easing, the repaint and the exit check, all on the UI
        // thread.
        var tick = new System.Windows.Forms.Timer { Interval = 33 };
        tick.Tick += (s, e) => Tick();
        tick.Start();

        // Failures setting the window attribute are ignored; the background flag keeps the worker
        // from holding the process open after the window closes.
        Shown += (s, e) => {
            try {
                int on = 2;
                DwmSetWindowAttribute(Handle, 33, ref on, 4);
            } catch { }
            var t = new Thread(Install) { IsBackground = true };
            t.Start();
        };
    }

    [System.Runtime.InteropServices.DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int val, int size);

    void Install() {
        if (uiTest) {
            // Fifty-one steps of 120 ms, about six seconds, with no files touched.
            for (int i = 0; i <= 100; i += 2) { target = i / 100.0; SetStatus("UI testi — kurulum yapılmıyor (%" + i + ")"); Thread.Sleep(120); }
            installDone = true; exitCode = 0; return;
        }
        try {
            SetStatus("Kurulum dosyaları hazırlanıyor…");
            string workDir = Path.Combine(Path.GetTempPath(), "DerslikoSetup");
            Directory.CreateDirectory(workDir);
            tempSetupPath = Path.Combine(workDir, "dersliko-inner-setup.exe");

            // inner.exe'yi embedded stream'den kopyala (%0-%10 bandı)
            using (var src = Program.Res("inner.exe"))
            using (var dst = File.Create(tempSetupPath)) {
                // Copying in 64 KiB chunks moves target linearly from 0 to 0.10 with the bytes
                // copied.
                byte[] buf = new byte[65536]; int n;
                long total = src.Length, done = 0;
                while ((n = src.Read(buf, 0, buf.Length)) > 0) {
                    dst.Write(buf, 0, n);
                    done += n;
                    target = 0.10 * (done / (double)total);
                }
            }

            // Progress bandı 0.10–0.95 arası: kurulum klasöründeki bayt / expectedBytes.
            SetStatus("Tahtanız hazırlanıyor…");
            logPath = Path.Combine(workDir, "dersliko-kurulum.log");
            // The log path is quoted so a temp folder containing spaces still forms one argument.
            var psi = new System.Diagnostics.ProcessStartInfo {
                FileName = tempSetupPath,
                Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /LOG=\"" + logPath + "\"",
                UseShellExecute = false, CreateNoWindow = true
            };
            var p = System.Diagnostics.Process.Start(psi);
            // Every 400 ms the install folder is measured: with expectedBytes 200,000,000 and
            // 100,000,000 on disk, ratio 0.5 gives target 0.10 + 0.425 = 0.525; the 0.95 cap keeps
            // the bar short of full until the exit code is known.
            while (!p.WaitForExit(400)) {
                long onDisk = DirSize(Program.InstallDirPath);
                double ratio = expectedBytes > 0 ? (double)onDisk / expectedBytes : 0;
                target = Math.Min(0.95, 0.10 + 0.85 * ratio);
            }
            exitCode = p.ExitCode;
            // Setting target to 1 is what lets Tick's easing pass 0.995 and trigger the launch.
            if (exitCode == 0) { target = 1; SetStatus("Tamamlandı — Dersliko başlatılıyor…"); }
            else {
                failed = true;
                SetStatus("Kurulum tamamlanamadı (kod " + exitCode + ").");
                // With no log file, a fixed hint is shown instead of a path.
                detail = File.Exists(logPath) ? "Günlük: " + logPath : "Günlük oluşmadı — Windows sürümü (Win7 için SP1 şart) ve diski denetleyin.";
            }
        } catch (Exception ex) {
            // Any exception from resources, file I/O or starting the process ends here, marking
            // failure so Tick never auto-exits.
            failed = true; exitCode = -1;
            SetStatus("Hata: " + ex.Message);
            if (logPath != null && File.Exists(logPath)) detail = "Günlük: " + logPath;
        }
        installDone = true;
    }

    /// <summary>
    /// Sums all files under dir recursively; a folder that doesn't exist yet yields 0, and files
    /// that vanish or can't be read mid-scan are skipped.
    /// </summary>
    static long DirSize(string dir) {
        try {
            long s = 0;
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                try { s += new FileInfo(f).Length; } catch {}
            return s;
        } catch { return 0; }
    }

    void SetStatus(string s) { status = s; }

    void Tick() {
        // bar yumuşak yol alsın (gerçek hedefe doğru)
        shown += (target - shown) * 0.12;
        // A failed install never reaches this branch, so the window stays until the close button
        // is used.
        if (installDone && !failed && shown > 0.995) {
            // kurulum hatasız bitti — uygulamayı aç ve çık
            if (!uiTest) {
                // Launch errors are ignored; the setup window exits either way.
                try { System.Diagnostics.Process.Start(Program.AppExePath); } catch { }
            }
            Application.Exit();
            return;
        }
        Invalidate();
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")] static extern bool ReleaseCapture();
    [System.Runtime.InteropServices.DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

    protected override void OnPaint(PaintEventArgs e) {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

        // 1) Çift PathGradient arka plan
        int W = ClientSize.Width, H = ClientSize.Height;
        using (var path1 = new GraphicsPath()) {
            // The blue ellipse is centered at (0, H/6), the top-left corner, and the teal one at
            // (W, 7H/6), below the lower right; both fade to fully transparent at their edge.
            path1.AddEllipse(-W / 2, -H / 3, W, H);
            using (var brushBlue = new PathGradientBrush(path1)) {
                brushBlue.CenterColor = Color.FromArgb(46, 59, 130, 246); // Mavi ışıma
                brushBlue.SurroundColors = new[] { Color.FromArgb(0, 5, 5, 16) };
                e.Graphics.FillRectangle(brushBlue, 0, 0, W, H);
            }
        }
        using (var path2 = new GraphicsPath()) {
            path2.AddEllipse(W / 2, H * 2 / 3, W, H);
            using (var brushTeal = new PathGradientBrush(path2)) {
                brushTeal.CenterColor = Color.FromArgb(28, 45, 212, 191); // Turkuaz ışıma
                brushTeal.SurroundColors = new[] { Color.FromArgb(0, 5, 5, 16) };
                e.Graphics.FillRectangle(brushTeal, 0, 0, W, H);
            }
        }

        // Kapatma Butonu
        closeRect = new Rectangle(W - 40, 8, 32, 32);
        // closeRect is set on every paint so hover and clicks are tracked, but the glyph is drawn
        // only after a failure.
        if (failed) {
            Color fg = closeHover ? Color.FromArgb(180, 239, 68, 68) : Color.FromArgb(120, 255, 255, 255);
            using (var b = new SolidBrush(fg))
                e.Graphics.DrawString("✕", fClose, b, closeRect, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
        }

        // 2) gerçek baykuş (240px geniş)
        int owlW = 240;
        // Keeps the image's aspect ratio: a 480×360 image is drawn 240×180.
        int owlH = owlW * owl.Height / owl.Width;
        e.Graphics.DrawImage(owl, (W - owlW) / 2, 168, owlW, owlH);

        // 3) ince başlık (punto 9.5, koyu zemin üstünde)
        DrawCentered(e.Graphics, "Dersliko Studio  •  v" + version, fStatus, Color.FromArgb(150, 147, 197, 253), 168 + owlH + 20);

        // 4) ince progress çizgisi (8 px, kenarlardan 130 px içeride)
        int barX = 130, barW = W - 260, barY = 356, barH = 8;
        using (var track = Rounded(barX, barY, barW, barH, 4))
        using (var br = new SolidBrush(Color.FromArgb(26, 255, 255, 255)))
            e.Graphics.FillPath(br, track);
        // barW is 380, so the 2% floor gives 7 px, which the next check skips; fill first appears
        // when shown reaches about 0.024 (9 px).
        int fillW = (int)(barW * Math.Max(0.02, Math.Min(1, shown)));
        // Widths under 8 would be narrower than the two 4 px corner arcs of Rounded.
        if (fillW > 8) {
            using (var fillPath = Rounded(barX, barY, fillW, barH, 4))
            using (var lg = new LinearGradientBrush(new Rectangle(barX, barY, fillW, barH), Color.FromArgb(59, 130, 246), Color.FromArgb(45, 212, 191), LinearGradientMode.Horizontal))
                e.Graphics.FillPath(lg, fillPath);
        }

        // 5) yüzde punto 9.5 bold
        Color pctColor = failed ? Color.FromArgb(252, 165, 165) : Color.FromArgb(200, 255, 255, 255);
        // The cast truncates, so 0.996 shows %99.
        DrawCentered(e.Graphics, failed ? "!" : ("%" + (int)(shown * 100)), fPct, pctColor, 378);
        DrawCentered(e.Graphics, status, fStatus, Color.FromArgb(140, 255, 255, 255), 418);
        if (detail.Length > 0) DrawCentered(e.Graphics, detail, fDetail, Color.FromArgb(110, 255, 255, 255), 442);
    }

    /// <summary>
    /// Centers horizontally using measured width; y is the text's top edge.
    /// </summary>
    void DrawCentered(Graphics g, string s, Font f, Color c, int y) {
        using (var b = new SolidBrush(c)) {
            SizeF z = g.MeasureString(s, f);
            g.DrawString(s, f, b, (ClientSize.Width - z.Width) / 2, y);
        }
    }

    /// <summary>
    /// Four quarter arcs, clockwise from the top-left, joined by straight edges; w and h must each
    /// be at least 2r.
    /// </summary>
    static GraphicsPath Rounded(int x, int y, int w, int h, int r) {
        var p = new GraphicsPath();
        p.AddArc(x, y, r * 2, r * 2, 180, 90);
        p.AddArc(x + w - r * 2, y, r * 2, r * 2, 270, 90);
        p.AddArc(x + w - r * 2, y + h - r * 2, r * 2, r * 2, 0, 90);
        p.AddArc(x, y + h - r * 2, r * 2, r * 2, 90, 90);
        p.CloseFigure();
        return p;
    }

    protected override void OnMouseDown(MouseEventArgs e) {
        // Clicks on the close area exit only after a failure; otherwise they fall through like any
        // other press.
        if (closeRect.Contains(e.Location) && failed) {
            Application.Exit();
            return;
        }
        if (e.Button == MouseButtons.Left) {
            ReleaseCapture();
            // Left presses elsewhere release mouse capture and send these constants to the
            // window's own handle; other buttons do nothing.
            SendMessage(Handle, 0xA1, 0x2, 0);
        }
    }

    protected override void OnMouseMove(MouseEventArgs e) {
        bool h = closeRect.Contains(e.Location);
        if (h != closeHover) {
            closeHover = h;
            // Only the close area is repainted when hover changes.
            Invalidate(closeRect);
        }
        base.OnMouseMove(e);
    }
}
