// Stand-in do renderer WebView2 (pacote Microsoft.Web.WebView2) para compilar e rodar fora do Windows, onde o
// runtime nativo não existe. Só os membros que a MainForm chama, nos namespaces do pacote. Não tem motor de
// script: guarda os scripts de documento, pinta o endereço mostrado, conta as cargas, e quem chama faz o papel
// da página com RaiseWebMessage.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core {
    public class CoreWebView2 {
        readonly Control view;
        internal CoreWebView2(Control view) { this.view = view; }
        public List<string> DocumentScripts { get; } = new List<string>();
        public string Source { get; private set; } = "about:blank";
        public int Loads { get; private set; }
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript) {
            DocumentScripts.Add(javaScript);
            return Task.FromResult(DocumentScripts.Count.ToString());
        }
        public void Navigate(string uri) { Source = uri; Reload(); }
        public void Reload() { Loads++; view.Invalidate(); }
        /// <summary>O que a página faz com window.chrome.webview.postMessage(message).</summary>
        public void RaiseWebMessage(string message) => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(message));
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs {
        readonly string message;
        internal CoreWebView2WebMessageReceivedEventArgs(string message) { this.message = message; }
        public string TryGetWebMessageAsString() => message;
    }
}

namespace Microsoft.Web.WebView2.WinForms {
    public class WebView2 : Control {
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async() {
            CoreWebView2 ??= new CoreWebView2(this);
            return Task.CompletedTask;
        }
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            if (CoreWebView2 != null)
                TextRenderer.DrawText(e.Graphics, CoreWebView2.Source + " (" + CoreWebView2.Loads + ")", Font, ClientRectangle, ForeColor);
        }
    }
}
