using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace BradeNor;

/// <summary>A janela: o player web num WebView2 que a ocupa toda, com o bridge de DeviceInfo.NativeScript.</summary>
class MainForm : Form {
    public const string PlayerUrl = "https://bradenor.example/";
    readonly WebView2 web = new WebView2 { Dock = DockStyle.Fill };
    bool fullScreen; Rectangle normalBounds; FormWindowState normalState;

    public MainForm(string apiOverride) {
        Text = App.Name;
        ClientSize = new Size(1280, 720);
        Controls.Add(web);
        Load += async (s, e) => {
            try {
                await web.EnsureCoreWebView2Async();
                await web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(DeviceInfo.NativeScript(apiOverride));
                web.CoreWebView2.WebMessageReceived += OnWebMessage;
                web.CoreWebView2.Navigate(PlayerUrl);
            } catch (Exception ex) { App.Log("webview: " + ex); }
        };
    }

    // mensagens do bridge: F11/Alt+Enter e F5/Ctrl+R
    void OnWebMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e) {
        switch (e.TryGetWebMessageAsString()) {
            case "fullscreen": ToggleFullScreen(); break;
            case "reload": web.CoreWebView2.Reload(); break;
        }
    }

    // tela cheia sem borda sobre o monitor atual, e de volta à janela de antes
    void ToggleFullScreen() {
        fullScreen = !fullScreen;
        if (fullScreen) {
            normalState = WindowState; normalBounds = Bounds;
            WindowState = FormWindowState.Normal;
            FormBorderStyle = FormBorderStyle.None;
            Bounds = Screen.FromControl(this).Bounds;
        } else {
            FormBorderStyle = FormBorderStyle.Sizable;
            Bounds = normalBounds;
            WindowState = normalState;
        }
    }
}
