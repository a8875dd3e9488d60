/*
 * Exercises the script the WebView gets, the device id, the model name and the log against the
 * real HKLM registry and the data folder. WithMachineValue sets a registry value only for the
 * length of one check and then puts back what was there, so the machine is left as it was found.
 * Parallel runs are turned off because the tests share those registry values, the data folder and
 * the log file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BradeNor.Tests;

public class BridgeTests {
    const string Crypto = @"SOFTWARE\Microsoft\Cryptography";

    /// <summary>
    /// Expected device id: the SHA-256 of the UTF-8 bytes of the prefix plus raw, as lowercase hex,
    /// cut to its first 32 characters (16 bytes).
    /// </summary>
    static string Code(string raw) =>
        BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("bradenor-win|" + raw))).Replace("-", "").ToLowerInvariant().Substring(0, 32);

    // grava um valor em HKLM (o registro do Mono) só durante act, e devolve o que havia
    static void WithMachineValue(string key, string name, string value, Action act) {
        // CreateSubKey opens the key, and creates it if it is missing. The 64-bit view is used on
        // every run, so the restore in finally always writes back to the same place.
        using var k = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(key);
        var old = k.GetValue(name);
        // A null value deletes the name, which shows how DeviceId behaves when there is no
        // MachineGuid.
        try { if (value == null) k.DeleteValue(name, false); else k.SetValue(name, value); act(); }
        finally { if (old == null) k.DeleteValue(name, false); else k.SetValue(name, old); }
    }

    [Fact]
    public void ScriptCarriesDeviceInfoAndSetsOrClearsTheApiOverride() {
        // The override has spaces around it and quotes inside it, so the check shows that it is
        // trimmed and that the quotes survive JSON encoding.
        string js = DeviceInfo.NativeScript("  http://localhost:1/x?q=\"a\"  ");
        var first = js.Split('\n')[0];
        Assert.StartsWith("window.TP_NATIVE = ", first);
        // The first line is the TP_NATIVE assignment, so the JSON comes after the prefix once the
        // final ';' is stripped.
        var info = JsonDocument.Parse(first.Substring("window.TP_NATIVE = ".Length).TrimEnd(';')).RootElement;
        Assert.Equal("windows", info.GetProperty("platform").GetString());
        Assert.DoesNotContain("+", App.Version);
        Assert.Equal(App.Version, info.GetProperty("version").GetString());
        Assert.Matches("^[0-9a-f]{32}$", info.GetProperty("id").GetString());
        Assert.Equal(App.Lang, info.GetProperty("lang").GetString());
        var set = Regex.Match(js, @"localStorage\.setItem\('tp\.api',JSON\.stringify\((.*)\)\);");
        Assert.Equal("http://localhost:1/x?q=\"a\"", JsonSerializer.Deserialize<string>(set.Groups[1].Value));
        Assert.DoesNotContain("removeItem", js);

        // An override that is only whitespace counts as none and clears the saved key instead of
        // setting it.
        string blank = DeviceInfo.NativeScript(" ");
        Assert.Contains("localStorage.removeItem('tp.api');", blank);
        Assert.DoesNotContain("setItem", blank);
    }

    [Fact]
    public void DeviceCodeHashesTheMachineGuidInAnyCaseElseAKeptGuidFile() {
        const string guid = "3F2504E0-4F89-11D3-9A0C-0305E82C3301";
        string upper = null, lower = null;
        WithMachineValue(Crypto, "MachineGuid", guid, () => upper = DeviceInfo.DeviceId());
        WithMachineValue(Crypto, "MachineGuid", guid.ToLowerInvariant(), () => lower = DeviceInfo.DeviceId());
        // The upper-case and lower-case forms of the same GUID give the same id, which is the hash
        // of the lower-case form.
        Assert.Equal(Code(guid.ToLowerInvariant()), upper);
        Assert.Equal(upper, lower);

        var file = Path.Combine(App.DataDir, "aparelho.id");
        // Deleting the file first makes DeviceId create a new one when the registry value is
        // absent.
        File.Delete(file);
        WithMachineValue(Crypto, "MachineGuid", null, () => {
            string id = DeviceInfo.DeviceId();
            Assert.Equal(Code(File.ReadAllText(file).Trim().ToLowerInvariant()), id);
            // A second call gives the same id, so the file is reused and not written again.
            Assert.Equal(id, DeviceInfo.DeviceId());
        });
    }

    [Fact]
    public void ModelIsCutToFortyCharacters() =>
        WithMachineValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Windows 10 Enterprise LTSC Edition Nameplate Long",
            () => Assert.Equal("Windows 10 Enterprise LTSC Edition Namep", DeviceInfo.Model()));

    [Fact]
    public void LogMovesOverTwoMegabytesToOldAtFirstUseAndTakesLinesFromAnyThread() {
        string log = Path.Combine(App.DataDir, "BradeNor.log");
        File.WriteAllText(log + ".old", "antigo");
        File.WriteAllText(log, new string('x', 2 * 1024 * 1024 + 1));
        // Nulling the private static logFile makes the next Log act as if it were the first use,
        // which is the point where rotation is checked.
        typeof(App).GetField("logFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); // primeiro uso
        App.Log("novo");
        // The 2,097,153-byte log, one byte over 2 MB, replaced the old ".old" file whole.
        Assert.Equal(2 * 1024 * 1024 + 1, new FileInfo(log + ".old").Length);
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}  novo\r?\n$", File.ReadAllText(log));

        Parallel.For(0, 40, i => App.Log("linha " + i));
        // 40 concurrent lines plus "novo" make 41, so no line was lost or merged.
        Assert.Equal(41, File.ReadAllLines(log).Length);
    }
}
