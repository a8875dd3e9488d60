using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BradeNor;

static class Installer {
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern bool DeleteFileW(string name);

    const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BradeNor";
    static string StartMenuLink => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "BradeNor.lnk");
    static string DesktopLink => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "BradeNor.lnk");

    /// <summary>
    /// Compares full paths without regard to case, since Windows paths are not case-sensitive.
    /// </summary>
    public static bool IsRunningInstalled => string.Equals(Path.GetFullPath(App.ExePath), Path.GetFullPath(App.InstalledExe), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Copies the executable to the install folder and registers it. With <paramref name="relaunch"/> false
    /// it only registers (no desktop shortcut) and does not start the installed copy.
    /// </summary>
    public static bool InstallAndRelaunch(string[] args, bool relaunch = true, bool desktop = true) {
        try {
            Directory.CreateDirectory(App.InstallDir);
            CloseOtherInstances();
            Exception last = null;
            // Up to 10 attempts, 500 ms apart, give roughly 5 s before the last error is rethrown.
            for (int i = 0; i < 10; i++) {                      // o antivírus pode segurar a exe recém-copiada
                try { File.Copy(App.ExePath, App.InstalledExe, true); last = null; break; }
                catch (Exception ex) { last = ex; System.Threading.Thread.Sleep(500); }
            }
            if (last != null) throw last;
            // Deletes the alternate data stream so the installed copy carries no downloaded-file
            // mark. A missing stream is ignored because the result is not checked.
            DeleteFileW(App.InstalledExe + ":Zone.Identifier"); // não traz a marca de origem da internet
            App.Log("instalado em " + App.InstalledExe);
            // With no relaunch, the desktop shortcut is skipped and the running process stays the
            // active one.
            if (!relaunch) { Register(false); return true; }    // só registrar; o ativo é este
            Register(desktop);
            var psi = new ProcessStartInfo(App.InstalledExe) { UseShellExecute = false, WorkingDirectory = App.InstallDir };
            foreach (var a in args) psi.ArgumentList.Add(a);
            Process.Start(psi);
            return true;
        } catch (Exception ex) { App.Log("falha ao instalar: " + ex); return false; }
    }

    /// <summary>Atalhos + entrada de desinstalação (por usuário, sem exigir administrador).</summary>
    public static void Register(bool createDesktop) {
        try {
            string exe = App.InstalledExe;
            CreateShortcut(StartMenuLink, exe);
            if (createDesktop) CreateShortcut(DesktopLink, exe);
            else if (!File.Exists(StartMenuLink)) CreateShortcut(StartMenuLink, exe);
            using var k = Registry.CurrentUser.CreateSubKey(UninstallKey);
            k.SetValue("DisplayName", "BradeNor");
            k.SetValue("DisplayVersion", App.Version);
            k.SetValue("Publisher", "BradeNor");
            k.SetValue("DisplayIcon", exe + ",0");
            k.SetValue("InstallLocation", App.InstallDir);
            k.SetValue("UninstallString", "\"" + exe + "\" --uninstall");
            k.SetValue("QuietUninstallString", "\"" + exe + "\" --uninstall --quiet");
            k.SetValue("URLInfoAbout", "https://bradenor.example");
            k.SetValue("HelpLink", "https://bradenor.example/ajuda");
            k.SetValue("NoModify", 1, RegistryValueKind.DWord);
            k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            try { k.SetValue("EstimatedSize", (int)(new FileInfo(exe).Length / 1024), RegistryValueKind.DWord); } catch { }
            // InstallDate is written only once, so reinstalls and updates keep the first install
            // date.
            if (k.GetValue("InstallDate") is null) k.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
        } catch (Exception ex) { App.Log("registrar: " + ex.Message); }
    }

    static void CreateShortcut(string lnk, string target) {
        try {
            // If WScript.Shell is unavailable, no shortcut is created and nothing is logged.
            var t = Type.GetTypeFromProgID("WScript.Shell"); if (t is null) return;
            dynamic sh = Activator.CreateInstance(t);
            try {
                var link = sh.CreateShortcut(lnk);
                link.TargetPath = target;
                link.WorkingDirectory = Path.GetDirectoryName(target);
                link.IconLocation = target + ",0";
                link.Description = App.L("BradeNor - reprodutor de vídeo", "BradeNor - video player", "BradeNor - reproductor de video");
                link.Save();
                // Both COM objects are released explicitly so the shell object is not held until
                // garbage collection.
                Marshal.FinalReleaseComObject(link);
            } finally {
                Marshal.FinalReleaseComObject(sh);
            }
        } catch (Exception ex) { App.Log("atalho " + lnk + ": " + ex.Message); }
    }

    /// <summary>Fecha as outras cópias em execução (menos a da loja), para a exe não ficar presa ao copiar ou apagar.</summary>
    static void CloseOtherInstances() {
        int me = Environment.ProcessId;
        foreach (var p in Process.GetProcessesByName("BradeNor")) {
            try {
                if (p.Id == me) continue;
                // Reading MainModule can fail for processes of other bitness or rights; the path
                // then stays null and the process is closed anyway.
                string img = null; try { img = p.MainModule?.FileName; } catch { }
                if (img != null && img.Contains(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase)) continue; // loja: só ela se fecha
                p.CloseMainWindow();
                // A polite close is tried first; after 3 s the whole process tree is killed.
                if (!p.WaitForExit(3000)) { p.Kill(true); p.WaitForExit(3000); }
            } catch { } finally { p.Dispose(); }
        }
    }

    /// <summary>Desinstalador próprio: atalhos, registro, pasta de programa e pasta de dados.</summary>
    public static void Uninstall(bool quiet) {
        if (!quiet) {
            var ans = MessageBox.Show(
                App.L("Remover o BradeNor deste computador?\n\nAs listas salvas neste computador também serão apagadas.",
                      "Remove BradeNor from this computer?\n\nThe playlists saved on this computer will also be deleted.",
                      "¿Quitar BradeNor de esta computadora?\n\nLas listas guardadas en esta computadora también se borrarán."),
                "BradeNor", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (ans != DialogResult.Yes) return;
        }
        // The data folder is removed as well, so the log and aparelho.id are gone and a reinstall
        // without registry access gets a new device code.
        CloseOtherInstances();                                  // antes de apagar arquivos que a exe mantém abertos
        foreach (var lnk in new[] { StartMenuLink, DesktopLink }) { try { if (File.Exists(lnk)) File.Delete(lnk); } catch { } }
        try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); } catch { }
        // a exe não pode apagar a si própria: delega ao cmd, que espera 3 s e apaga as pastas
        var folders = new System.Collections.Generic.List<string> { App.InstallDir, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BradeNor") };
        string cmd = "timeout /t 3 /nobreak >nul";
        foreach (var d in folders) cmd += " & rmdir /s /q \"" + d + "\"";
        // o aviso vem antes do cmd: os 3 s só contam depois que o usuário o fecha
        if (!quiet) MessageBox.Show(App.L("O BradeNor foi removido.", "BradeNor was removed.", "BradeNor se quitó de esta computadora."),
            "BradeNor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        // The cmd runs from the temp folder so its working directory does not lock the folders it
        // deletes. The 3 s wait lets this process exit before rmdir runs.
        try { Process.Start(new ProcessStartInfo("cmd.exe", "/c " + cmd) { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden, WorkingDirectory = Path.GetTempPath() }); } catch { }
    }
}
