/*
 * Code-behind for the profile page; its constructor only builds the controls its XAML declares.
 */
using System.Windows.Controls;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// Installation profile page.
    /// </summary>
    public partial class Dlg_userProfile : UserControl
    {
        public Dlg_userProfile()
        {
            InitializeComponent();
        }
    }
}
