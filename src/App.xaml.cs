using System.Windows;
using InkOverlay.Core;

namespace InkOverlay.App;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The controller creates and shows the windows, which keep it alive.
        _ = new AppController(Settings.Load());
    }
}
