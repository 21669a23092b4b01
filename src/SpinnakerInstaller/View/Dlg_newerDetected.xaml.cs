using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Page shown when a newer version is already installed.
    /// </summary>
    public partial class Dlg_newerDetected : UserControl
    {
        public Dlg_newerDetected()
        {
            InitializeComponent();
        }
    }
}
