/*
 * Builds the device identity and the startup JavaScript for the embedded player. DeviceId hashes
 * the registry MachineGuid, or a random GUID kept in the data folder, into a stable 32-hex code.
 * Model reads the Windows product name and adjusts it for Windows 11 and the CPU architecture.
 * NativeScript puts both into a global object with the version and language, sets or clears the
 * stored API override, and adds key shortcuts that post "fullscreen" or "reload" to the WebView2
 * host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Win32;

namespace BradeNor;

static class DeviceInfo {
    /// <summary>Device code: hash of the persistent MachineGuid (fallback: a GUID file when the registry is unavailable).
    /// Normalized to the pattern ^[0-9a-f]{32}$.</summary>
    public static string DeviceId() {
        // Starting empty lets any registry failure fall through to the file fallback.
        string raw = "";
        try {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var k = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            raw = (k?.GetValue("MachineGuid") as string ?? "").Trim();
        } catch (Exception ex) { App.Log("MachineGuid: " + ex.Message); }
        if (raw.Length == 0) {
            var f = Path.Combine(App.DataDir, "aparelho.id");
            try { raw = File.Exists(f) ? File.ReadAllText(f).Trim() : ""; } catch { raw = ""; }
            // The new GUID is saved so later runs reuse it; if the write fails, each run gets a
            // different id.
            if (raw.Length == 0) { raw = Guid.NewGuid().ToString(); try { File.WriteAllText(f, raw); } catch { } }
        }
        // Lower-casing makes the hash ignore the GUID's letter case; the 32-byte digest gives 64
        // hex characters, and [..32] keeps the first half.
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes("bradenor-win|" + raw.ToLowerInvariant()));
        return Convert.ToHexString(digest).ToLowerInvariant()[..32];
    }

    /// <summary>Edition · 32-bit/ARM, at most 40 characters: Windows 11 reports as "Windows 10", arch via RuntimeInformation.</summary>
    public static string Model() {
        try {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var k = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            string p = (k?.GetValue("ProductName") as string ?? "Windows").Trim();
            // On build 22000 or later, "Windows 10 Pro" becomes "Windows 11 Pro" by replacing only
            // the first ten characters.
            if (Environment.OSVersion.Version.Build >= 22000 && p.StartsWith("Windows 10")) p = "Windows 11" + p["Windows 10".Length..];
            if (!Environment.Is64BitOperatingSystem) p += " 32-bit";
            else if (RuntimeInformation.OSArchitecture == Architecture.Arm64) p += " ARM";
            return p.Length <= 40 ? p : p[..40];
        } catch { return "Windows"; }
    }

    /// <summary>O script do bridge: plataforma + versão + modelo + ID + idioma visíveis ao player, e os atalhos F11/Alt+Enter e F5/Ctrl+R.</summary>
    public static string NativeScript(string apiOverride) {
        var info = new Dictionary<string, object> {
            ["platform"] = "windows",
            ["version"] = App.Version,
            ["model"] = Model(),
            ["id"] = DeviceId(),
            ["lang"] = App.Lang
        };
        if (App.IsStore) info["store"] = "msstore";   // loja da Microsoft
        string js = "window.TP_NATIVE = " + JsonSerializer.Serialize(info) + ";\n";
        // A blank or whitespace-only override removes any stored value instead of saving an empty
        // one.
        if (!string.IsNullOrWhiteSpace(apiOverride))
            js += "try{localStorage.setItem('tp.api',JSON.stringify(" + JsonSerializer.Serialize(apiOverride.Trim()) + "));}catch(e){}\n";
        else
            js += "try{localStorage.removeItem('tp.api');}catch(e){}\n";
        // Registered in the capture phase and stopped there, so page handlers never see these
        // keys; held-key repeats are swallowed without being posted.
        js += "window.addEventListener('keydown', function (e) {\n" +
              "  var k = e.key, cmd = '';\n" +
              "  if (k === 'F11' || (e.altKey && k === 'Enter')) cmd = 'fullscreen';\n" +
              "  else if (k === 'F5' || (e.ctrlKey && (k === 'r' || k === 'R'))) cmd = 'reload';\n" +
              "  if (!cmd) return;\n" +
              "  e.preventDefault(); e.stopImmediatePropagation();\n" +
              "  if (e.repeat) return;\n" +
              "  try { window.chrome.webview.postMessage(cmd); } catch (x) {}\n" +
              "}, true);\n";
        return js;
    }
}
