/*
 * Builds the main window through Program.Window with an --api override and plays the page's part
 * through the stub, checking the injected bridge, navigation, toggling full screen and reloading.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace BradeNor.Tests;

public class WindowTests {
    [Fact]
    public void WindowAddsTheBridgeShowsThePlayerAndHandlesItsMessages() {
        using var form = Program.Window(new[] { "--api", "http://localhost:1/x" });
        // Show raises Load, and its awaits finish at once on the stub's completed tasks.
        form.Show();
        Application.DoEvents();
        var core = form.Controls.OfType<WebView2>().Single().CoreWebView2;
        Assert.Equal(new[] { DeviceInfo.NativeScript("http://localhost:1/x") }, core.DocumentScripts);
        Assert.Equal(MainForm.PlayerUrl, core.Source);
        // Navigate counts one load, and the Reload below makes it 2.
        Assert.Equal(1, core.Loads);

        var normal = form.Bounds;
        core.RaiseWebMessage("fullscreen");
        Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
        Assert.Equal(Screen.FromControl(form).Bounds, form.Bounds);
        core.RaiseWebMessage("fullscreen");
        Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
        // A second toggle restores the exact bounds saved before full screen.
        Assert.Equal(normal, form.Bounds);

        core.RaiseWebMessage("reload");
        Assert.Equal(2, core.Loads);
    }
}
