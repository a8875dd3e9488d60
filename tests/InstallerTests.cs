using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace BradeNor.Tests;

public class InstallerTests {
    const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BradeNor";

    static object Entry(string name) { using var k = Registry.CurrentUser.OpenSubKey(UninstallKey); return k?.GetValue(name); }

    [Fact]
    public void InstallCopiesTheExeAndRegistersItKeepingTheFirstInstallDate() {
        Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        Assert.True(File.Exists(App.InstalledExe));
        Assert.Equal("\"" + App.InstalledExe + "\" --uninstall", Entry("UninstallString"));
        Assert.Equal("\"" + App.InstalledExe + "\" --uninstall --quiet", Entry("QuietUninstallString"));
        Assert.Equal(App.Version, Entry("DisplayVersion"));
        Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), Entry("InstallDate"));
        Assert.Contains("instalado em " + App.InstalledExe, File.ReadAllText(App.LogFile));

        using (var k = Registry.CurrentUser.CreateSubKey(UninstallKey)) k.SetValue("InstallDate", "20200101");
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        Assert.Equal("20200101", Entry("InstallDate"));
    }

    [Fact]
    public void QuietUninstallDropsTheEntryThenBothFolders() {
        Assert.True(Installer.InstallAndRelaunch(new string[0], relaunch: false));
        var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), App.Name);
        Installer.Uninstall(quiet: true);
        Assert.Null(Entry("DisplayName"));
        for (int i = 0; i < 100 && (Directory.Exists(App.InstallDir) || Directory.Exists(data)); i++) Thread.Sleep(100);
        Assert.False(Directory.Exists(App.InstallDir));
        Assert.False(Directory.Exists(data));
    }
}
