/*
 * Code-behind for the deprecation page; its constructor only builds the controls its XAML
 * declares.
 */
using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Deprecation notice page.
    /// </summary>
    public partial class Dlg_deprecation : UserControl
    {
        public Dlg_deprecation()
        {
            InitializeComponent();
        }
    }
}
