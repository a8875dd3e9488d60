using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace BradeNor;

static class App {
    public const string Name = "BradeNor";
    /// <summary>
    /// Picks "pt" or "es" by the UI culture prefix, so "pt-BR" and "es-MX" both match; any other
    /// culture falls back to "en".
    /// </summary>
    public static readonly string Lang =
        CultureInfo.CurrentUICulture.Name.StartsWith("pt", StringComparison.OrdinalIgnoreCase) ? "pt"
        : CultureInfo.CurrentUICulture.Name.StartsWith("es", StringComparison.OrdinalIgnoreCase) ? "es" : "en";
    public static bool IsPortuguese => Lang == "pt";
    public static bool IsSpanish => Lang == "es";
    /// <summary>
    /// The Spanish text is used only when one is given; a null "es" falls back to the English
    /// string.
    /// </summary>
    public static string L(string pt, string en, string es = null) => IsPortuguese ? pt : IsSpanish && es != null ? es : en;

    // versão do produto: a informacional sem o sufixo "+...", senão a do assembly.
    public static string Version {
        get {
            var asm = Assembly.GetExecutingAssembly();
            var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
            // A build suffix such as "1.4.2+abc123" is cut at the plus, leaving "1.4.2".
            int plus = info.IndexOf('+');
            if (plus >= 0) info = info.Substring(0, plus);
            if (!string.IsNullOrEmpty(info)) return info;
            return asm.GetName().Version?.ToString(3) ?? "0.0.0";
        }
    }
    /// <summary>4º campo da versão: o versionCode.</summary>
    public static int Code {
        get { var v = Assembly.GetExecutingAssembly().GetName().Version; return (v != null && v.Revision > 0) ? v.Revision : 0; }
    }

    /// <summary>Nome do mutex de instância única: a versão da loja tem o seu, para as duas coexistirem.</summary>
    public static readonly bool IsStore = false;
    public static string InstanceName => IsStore ? @"Local\BradeNor.app.store" : @"Local\BradeNor.app";

    static string dataDir;

    /// <summary>Log diagnóstico em DataDir\BradeNor.log; acima de 2 MB vai para .old.</summary>
    public static string LogFile {
        get {
            // Rotation is checked only on first access per process, so a log that grows past 2 MB
            // during a run is rotated on the next start.
            if (logFile == null) {
                logFile = Path.Combine(DataDir, "BradeNor.log");
                try { // rotação acima de 2 MB
                    var fi = new FileInfo(logFile);
                    if (fi.Exists && fi.Length > 2 * 1024 * 1024) {
                        var bak = logFile + ".old";
                        // File.Move does not overwrite, so the older backup is deleted first and
                        // only one .old file is ever kept.
                        if (File.Exists(bak)) File.Delete(bak);
                        File.Move(logFile, bak);
                    }
                } catch { }
            }
            return logFile;
        }
    }
    static string logFile;
    // lock global: o log pode ser chamado de várias threads.
    static readonly object logLock = new object();
    public static void Log(string msg) {
        try {
            lock (logLock) {
                // Failures are swallowed so that logging can never throw into the caller.
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + msg + Environment.NewLine, Encoding.UTF8);
            }
        } catch { }
    }

    /// <summary>Pasta de dados em LocalAppData; criada se faltar.</summary>
    public static string DataDir {
        get {
            if (dataDir == null) {
                dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Name);
            }
            // Runs on every access so the folder is recreated even if it was deleted after the
            // path was cached.
            Directory.CreateDirectory(dataDir);
            return dataDir;
        }
    }

    public static string InstallDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", Name);

    public static string InstalledExe => Path.Combine(InstallDir, "BradeNor.exe");

    /// <summary>A exe que está rodando.</summary>
    public static string ExePath => Environment.ProcessPath ?? Application.ExecutablePath;
}
