/*
 * Code-behind for the finished page; its constructor only builds the controls its XAML declares.
 */
using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Setup finished page.
    /// </summary>
    public partial class Dlg_finished : UserControl
    {
        public Dlg_finished()
        {
            InitializeComponent();
        }
    }
}
