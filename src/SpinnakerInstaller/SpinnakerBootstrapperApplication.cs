using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SpinnakerInstaller.Model;
using SpinnakerInstaller.View;
using SpinnakerInstaller.ViewModel;

[assembly: BootstrapperApplication(typeof(SpinnakerInstaller.SpinnakerBootstrapperApplication))]

namespace SpinnakerInstaller
{
    /// <summary>
    /// The class that the bundle engine creates. It starts the installer's window on the UI thread
    /// that OnStartup gives it.
    /// </summary>
    public class SpinnakerBootstrapperApplication : BootstrapperApplication
    {
        protected override void Run()
        {
            BootstrapperApplicationModel model = new BootstrapperApplicationModel(this);
            InstallViewModel viewModel = new InstallViewModel(model);
            RootView view = new RootView(viewModel);

            // The window has its handle once it is shown.
            view.Show();
            model.SetWindowHandle(view);

            this.Engine.Detect();

            // Returns when the view model ends the UI.
            Dispatcher.Run();

            this.Engine.Quit(model.FinalResult);
        }
    }
}
