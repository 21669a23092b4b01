using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// GigE Vision interface page.
    /// </summary>
    public partial class Dlg_interfaceSelection : UserControl
    {
        public Dlg_interfaceSelection()
        {
            InitializeComponent();
        }
    }
}
