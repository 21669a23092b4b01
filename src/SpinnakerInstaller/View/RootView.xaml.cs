/*
 * Builds the installer's main window. Every wizard page is created as a child control, its
 * visibility, texts and inputs are bound to one shared view model, and all pages are stacked on
 * one canvas. Which page shows depends only on the view model's boolean "enabled" properties,
 * which a shared converter turns into Visibility, so pages switch when view-model state changes
 * rather than by navigation. The window itself handles dragging, disables the install button once
 * it is clicked, and forwards window close to the view model's cancel command.
 */
using System.Windows;
using System.Windows.Data;
using SpinnakerInstaller.ViewModel;
using System.Windows.Input;

namespace SpinnakerInstaller.View
{
    /// <summary>
    /// RootView.xaml 的交互逻辑
    /// </summary>
    public partial class RootView : Window
    {
        /// <summary>
        /// Holds only the binding being built at the moment. A new Binding is created before every
        /// SetBinding because WPF seals a Binding once it is in use, and changing it afterwards
        /// would throw.
        /// </summary>
        Binding featureBinding;
        /// <summary>
        /// One converter instance serves every visibility binding: true maps to Visible and false
        /// to Collapsed, so a hidden page takes no layout space.
        /// </summary>
        System.Windows.Controls.BooleanToVisibilityConverter visibilityConverter;
        /// <summary>
        /// The view model is the DataContext, the explicit Source of every binding below, and the
        /// target of the cancel command on close, so all pages read and write the same state.
        /// </summary>
        public RootView(InstallViewModel viewModel)
        {
            // Must run first: mainCanvas and installButton come from the XAML and do not exist
            // until it has run.
            InitializeComponent();
            // Lets bindings declared in XAML resolve. The bindings set in code name their Source
            // explicitly, so they work before the pages are added to the window's tree.
            this.DataContext = viewModel;
            Title = "Spinnaker SDK 3.2.0.57 Installer";

            // Create the dialogs
            Dlg_welcome dialogWelcome = new Dlg_welcome();
            // The feature-selection and verify-ready pages get the view model in their
            // constructors. The other pages get their data only through the bindings below.
            Dlg_newerDetected dlgNewerDetected = new Dlg_newerDetected();
            Dlg_license dialogLicense = new Dlg_license();
            Dlg_deprecation dialogDeprecation = new Dlg_deprecation();
            Dlg_userProfile dlgUserProfile = new Dlg_userProfile();
            Dlg_featureSelection dialogFeatureSelection = new Dlg_featureSelection(viewModel);
            Dlg_interfaceSelection dialogInterfaceSelection = new Dlg_interfaceSelection();
            Dlg_verifyReady dialogVerifyReady = new Dlg_verifyReady(viewModel);
            Dlg_showProgress dialogProgress = new Dlg_showProgress();
            Dlg_finished dialogFinished = new Dlg_finished();

            // Visibility - bind to the enabled variables
            visibilityConverter = new System.Windows.Controls.BooleanToVisibilityConverter();
            // Each page follows the same pattern: its outer Border's visibility comes from a
            // Dlg...Enabled flag, then its texts and inputs are bound. For example,
            // DlgWelcomeEnabled = false makes the welcome Border Collapsed.
            featureBinding = new Binding("DlgWelcomeEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogWelcome.WelcomeDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("DlgWelcomeHeaderText");
            featureBinding.Source = viewModel;
            dialogWelcome.WelcomeDialog_HeaderText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);
            featureBinding = new Binding("DlgWelcomeBodyText");
            featureBinding.Source = viewModel;
            dialogWelcome.WelcomeDialog_BodyText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);

            featureBinding = new Binding("DlgNewerDetectedEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dlgNewerDetected.NewerDetectedDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("DlgVersionDetectedText");
            featureBinding.Source = viewModel;
            dlgNewerDetected.dlgVersionDetectedTextBlock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);

            featureBinding = new Binding("DlgLicenseEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogLicense.LicenseDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            // No Mode is given, so the target property's default applies. ToggleButton.IsChecked
            // binds two-way by default, so ticking the checkbox writes DlgLicenseCheckBox back to
            // the view model.
            featureBinding = new Binding("DlgLicenseCheckBox");
            featureBinding.Source = viewModel;
            dialogLicense.LicenseCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, featureBinding);

            featureBinding = new Binding("DlgDeprecationEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogDeprecation.DeprecationDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("DlgUserProfileEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dlgUserProfile.UserProfileDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);

            // The two radio buttons are bound to separate booleans. The view model receives one
            // value per button and does not get a single profile choice.
            featureBinding = new Binding("UserProfile_Developer");           
            featureBinding.Source = viewModel;
            dlgUserProfile.DeveloperRadioButton.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, featureBinding);
            featureBinding = new Binding("UserProfile_StandardUser");      
            featureBinding.Source = viewModel;
            dlgUserProfile.StandardUserRadioButton.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, featureBinding);

            //Feature Selection dialog
            featureBinding = new Binding("DlgFeatureSelectionEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogFeatureSelection.FeatureSelectionControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("FeatureTreeRoot");
            featureBinding.Source = viewModel;
            // The tree shows whatever collection FeatureTreeRoot returns. The items' templates
            // come from the page itself.
            dialogFeatureSelection.treeView1.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, featureBinding);

            //Interface Selection dialog
            featureBinding = new Binding("DlgInterfaceSelectionEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogInterfaceSelection.InterfaceSelectionDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("GigEInterfaceEnable");
            featureBinding.Source = viewModel;
            dialogInterfaceSelection.GigEEnableCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, featureBinding);

            //Verify Ready dialog
            featureBinding = new Binding("DlgVerifyReadyEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogVerifyReady.VerifyReadyDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("InstallPath");
            featureBinding.Source = viewModel;
            // TextBox.Text is two-way by default and by default updates its source only when the
            // box loses focus, so an edited path reaches InstallPath after focus leaves the box.
            dialogVerifyReady.txt_installPath.SetBinding(System.Windows.Controls.TextBox.TextProperty, featureBinding);
            featureBinding = new Binding("VerifyReadyHeaderText");
            featureBinding.Source = viewModel;
            dialogVerifyReady.HeaderText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);
           
            // Progress Dialog
            featureBinding = new Binding("DlgShowProgressEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogProgress.ProgressBarControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);

            featureBinding = new Binding("Progress");
            featureBinding.Source = viewModel;
            // Progress drives the bar's value. The two text bindings after it show the current
            // action and the percentage as separate strings.
            dialogProgress.progressBar1.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, featureBinding);
            featureBinding = new Binding("Message");
            featureBinding.Source = viewModel;
            dialogProgress.ExecuteProgressActionDataText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);
            featureBinding = new Binding("PercentMessage");
            featureBinding.Source = viewModel;
            dialogProgress.ExecuteProgressPercentText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);

            //Finished dialog
            featureBinding = new Binding("DlgFinishedEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogFinished.FinishedDialogControl.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("FinishedTextHeader");
            featureBinding.Source = viewModel;
            dialogFinished.dlgFinished_HeaderText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);
            featureBinding = new Binding("FinishedTextBodyEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            // The body TextBlock has two bindings, visibility from FinishedTextBodyEnabled and
            // text from FinishedTextBody, so it can be hidden while still holding text.
            dialogFinished.dlgFinished_BodyText.SetBinding(System.Windows.Controls.TextBlock.VisibilityProperty, featureBinding);
            featureBinding = new Binding("FinishedTextBody");
            featureBinding.Source = viewModel;
            dialogFinished.dlgFinished_BodyText.SetBinding(System.Windows.Controls.TextBlock.TextProperty, featureBinding);
            featureBinding = new Binding("ShowRebootText");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogFinished.dlgReboot_Text.SetBinding(System.Windows.Controls.TextBlock.VisibilityProperty, featureBinding);
            featureBinding = new Binding("DlgFinishedTempLinkEnabled");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogFinished.dlgTempLink.SetBinding(System.Windows.Controls.Border.VisibilityProperty, featureBinding);
            featureBinding = new Binding("OpenDocs");
            featureBinding.Source = viewModel;
            // Both finished-page checkboxes get a two-way IsChecked binding and a separate
            // visibility flag. A collapsed checkbox still keeps its checked value in the view
            // model.
            dialogFinished.OpenDocsCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, featureBinding);
            featureBinding = new Binding("ShowDocsOption");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogFinished.OpenDocsCheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.VisibilityProperty, featureBinding);
            featureBinding = new Binding("LaunchAdapterConfigGUI");
            featureBinding.Source = viewModel;
            dialogFinished.LaunchAdapterConfigGUICheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, featureBinding);
            featureBinding = new Binding("ShowLaunchAdapterConfigGUIOption");
            featureBinding.Source = viewModel;
            featureBinding.Converter = visibilityConverter;
            dialogFinished.LaunchAdapterConfigGUICheckBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.VisibilityProperty, featureBinding);

            // Miscellaneous bindings
            featureBinding = new Binding("GevEnableDisableText"); 
            featureBinding.Source = viewModel;
            // AccessText treats an underscore in the bound string as an access-key marker, so the
            // text from GevEnableDisableText can define the keyboard shortcut for this control.
            dialogInterfaceSelection.GevEnableDisableAccessText.SetBinding(System.Windows.Controls.AccessText.TextProperty, featureBinding);

            // All pages share the canvas. Later children are drawn above earlier ones with equal
            // ZIndex, which matters only if two enabled flags are true at the same time.
            mainCanvas.Children.Add(dialogWelcome);
            mainCanvas.Children.Add(dlgNewerDetected);
            mainCanvas.Children.Add(dialogLicense);
            mainCanvas.Children.Add(dialogDeprecation);
            mainCanvas.Children.Add(dlgUserProfile);
            mainCanvas.Children.Add(dialogFeatureSelection);
            mainCanvas.Children.Add(dialogInterfaceSelection);
            mainCanvas.Children.Add(dialogVerifyReady);
            mainCanvas.Children.Add(dialogProgress);
            mainCanvas.Children.Add(dialogFinished);

            // Runs on every close, whatever page is showing, including after the finished page.
            // The window itself is passed as the command parameter.
            this.Closed += (sender, e) => viewModel.CancelCommand.Execute(this);
        }

        /// <summary>
        /// Lets the user move the window by pressing the left button anywhere that does not handle
        /// the press itself.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which holds here because the call runs
            // inside the left-button-down event.
            DragMove();
        }

        /// <summary>
        /// Only turns the button off. Any install work is started elsewhere, not in this handler.
        /// </summary>
        private void install_Click(object sender, RoutedEventArgs e)
        {
            // Nothing in this code turns the button back on, so it stays disabled for the life of
            // the window.
            installButton.IsEnabled = false;
        }
    }
}
