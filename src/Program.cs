using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace BradeNor;

static class Program {
    [STAThread]
    static void Main(string[] args) {
        if (args.Contains("--uninstall")) { Installer.Uninstall(quiet: args.Contains("--quiet")); return; }
        // fora da pasta de instalação: instala e passa a vez à cópia instalada (com os mesmos argumentos)
        if (!Installer.IsRunningInstalled && Installer.InstallAndRelaunch(args)) return;
        using var mutex = new Mutex(true, App.InstanceName, out bool first);
        if (!first) return;                                     // outra cópia já está aberta
        Application.EnableVisualStyles();
        Application.Run(Window(args));
    }

    /// <summary>A janela principal, com o "--api URL" da linha de comando como override do bridge.</summary>
    internal static MainForm Window(string[] args) {
        int i = Array.IndexOf(args, "--api");
        return new MainForm(i >= 0 && i + 1 < args.Length ? args[i + 1] : null);
    }
}
