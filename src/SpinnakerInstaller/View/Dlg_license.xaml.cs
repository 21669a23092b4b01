/*
 * Code-behind for the license page; its constructor only builds the controls its XAML declares.
 */
using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// License agreement page.
    /// </summary>
    public partial class Dlg_license : UserControl
    {
        public Dlg_license()
        {
            InitializeComponent();
        }
    }
}
