/*
 * Code-behind for the ready-to-install page, created with the view model; the constructor builds
 * its XAML-declared controls.
 */
using System.Windows.Controls;
using SpinnakerInstaller.ViewModel;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Ready-to-install page.
    /// </summary>
    public partial class Dlg_verifyReady : UserControl
    {
        public Dlg_verifyReady(InstallViewModel viewModel)
        {
            InitializeComponent();
        }
    }
}
