/*
 * Code-behind for the progress page; its constructor only builds the controls that its XAML
 * declares.
 */
using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Installation progress page.
    /// </summary>
    public partial class Dlg_showProgress : UserControl
    {
        public Dlg_showProgress()
        {
            InitializeComponent();
        }
    }
}
