/*
 * Code-behind for the welcome page; its constructor only builds its XAML-declared controls.
 */
using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Welcome page.
    /// </summary>
    public partial class Dlg_welcome : UserControl
    {
        public Dlg_welcome()
        {
            InitializeComponent();
        }
    }
}
