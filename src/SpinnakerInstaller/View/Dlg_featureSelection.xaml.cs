/*
 * Code-behind for the feature selection page, created with the installer's view model; the
 * constructor builds the controls its XAML declares.
 */
using System.Windows.Controls;
using SpinnakerInstaller.ViewModel;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Feature selection page.
    /// </summary>
    public partial class Dlg_featureSelection : UserControl
    {
        public Dlg_featureSelection(InstallViewModel viewModel)
        {
            InitializeComponent();
        }
    }
}
