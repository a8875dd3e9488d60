/*
 * Runs the installer for real against HKCU and the install and data folders, using relaunch: false
 * so the test process carries on. Uninstall removes the registry entry at once. Removal of the
 * folders is done later by a cmd process, so the tests poll for it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace BradeNor.Tests;

public class InstallerTests {
    const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BradeNor";

    /// <summary>
    /// Returns null both when the uninstall key is missing and when the name is missing.
    /// </summary>
    static object Entry(string name) { using var k = Registry.CurrentUser.OpenSubKey(UninstallKey); return k?.GetValue(name); }

    [Fact]
    public void InstallCopiesTheExeAndRegistersItKeepingTheFirstInstallDate() {
        // Removing the key first means the InstallDate written below is today's date and not one
        // left by an earlier run.
        Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
        _ = App.DataDir;                                        // recria a pasta de dados, se uma desinstalação a apagou
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        Assert.True(File.Exists(App.InstalledExe));
        Assert.Equal("\"" + App.InstalledExe + "\" --uninstall", Entry("UninstallString"));
        Assert.Equal("\"" + App.InstalledExe + "\" --uninstall --quiet", Entry("QuietUninstallString"));
        Assert.Equal(App.Version, Entry("DisplayVersion"));
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Entry("InstallDate"));
        Assert.Contains("instalado em " + App.InstalledExe, File.ReadAllText(App.LogFile));

        // Planting an older date shows that a reinstall keeps the first InstallDate and does not
        // overwrite it.
        using (var k = Registry.CurrentUser.CreateSubKey(UninstallKey)) k.SetValue("InstallDate", "20200101");
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        Assert.Equal("20200101", Entry("InstallDate"));
    }

    [Fact]
    public void QuietUninstallDropsTheEntryThenBothFolders() {
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        Installer.Uninstall(quiet: true);
        Assert.Null(Entry("DisplayName"));
        AssertBothFoldersGo();
    }

    // o cmd apaga as pastas de programa e de dados depois da sua espera
    static void AssertBothFoldersGo() {
        var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.Name);
        // Polls up to 100 × 100 ms, about 10 s, for the delayed cmd to delete both folders.
        for (int i = 0; i < 100 && (Directory.Exists(App.InstallDir) || Directory.Exists(data)); i++) Thread.Sleep(100);
        Assert.False(Directory.Exists(App.InstallDir));
        Assert.False(Directory.Exists(data));
    }

    [Fact]
    public void UninstallDeletesNothingWhileTheFinalBoxIsOpen() {
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        bool exeWhileBoxOpen = false; int ticks = 0;
        // Sim na pergunta; a caixa final fica aberta 4 s (mais que a espera do cmd) antes do OK
        using var timer = new System.Windows.Forms.Timer { Interval = 500 };
        // A WinForms Timer ticks on the UI thread while Uninstall's dialogs run modally. Tick 1
        // answers Yes, and tick 9, about 4 s later, checks the exe and then presses OK. The box is
        // taken as the last entry of OpenForms.
        timer.Tick += (s, e) => {
            var box = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (++ticks == 1) box.DialogResult = DialogResult.Yes;
            else if (ticks == 9) { exeWhileBoxOpen = File.Exists(App.InstalledExe); box.DialogResult = DialogResult.OK; }
        };
        timer.Start();
        Installer.Uninstall(quiet: false);
        timer.Stop();
        // The exe was still there while the final box stayed open, so deletion waits until after
        // OK.
        Assert.True(exeWhileBoxOpen);
        AssertBothFoldersGo();
    }
}
