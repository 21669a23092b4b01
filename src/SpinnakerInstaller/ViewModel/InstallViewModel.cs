/*
 * Drives the setup wizard: it loads the bundle's package, feature and prerequisite records, tracks
 * the shown page, and turns engine callbacks into bindable properties. Detect callbacks fill the
 * package and feature states, and OnDetectComplete picks install, modify or uninstall and the
 * first page. Install writes the driver variables and starts planning, the plan callbacks impose
 * the feature tree's choices, and OnPlanComplete starts apply, whose callbacks feed progress and
 * end on the finished page. A cancel is only a flag that the apply and progress callbacks answer
 * with Cancel. The UI ends when the dispatcher captured at construction is shut down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SpinnakerInstaller.Model;

namespace SpinnakerInstaller.ViewModel
{
    /// <summary>
    /// Joins the model to the engine's events and to the pages of RootView. The engine may raise
    /// its events on its own thread; WPF carries the property changes over to the window.
    /// </summary>
    public class InstallViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The pages in wizard order. Each shows while its flag Dlg[name]Enabled is true.
        /// </summary>
        private enum Page
        {
            /// <summary>
            /// Order matters: Next and Back move by adding or subtracting one, so Welcome through
            /// VerifyReady must stay contiguous and in wizard order, while the last three are
            /// reached only by direct assignment. Each name also needs a matching Dlg[name]Enabled
            /// property, because CurrentPage raises change events built from these names.
            /// </summary>
            Welcome, License, Deprecation, UserProfile, FeatureSelection, InterfaceSelection,
            VerifyReady, ShowProgress, Finished, NewerDetected
        }

        /// <summary>
        /// Looked up in the application base directory, not the working directory.
        /// </summary>
        private const string BundleDataFile = "BootstrapperApplicationData.xml";
        private static readonly XNamespace BundleDataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        private const string BundleLogVariable = "WixBundleLog";
        /// <summary>
        /// Apply status that ShowFinished reports as a cancel rather than a failure.
        /// </summary>
        private const int ErrorCancelled = unchecked((int)0x800704C7);

        private readonly BootstrapperApplicationModel model;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Filled once in the constructor; FindPackage and FindFeature search it and throw when an
        /// ID is not there.
        /// </summary>
        private readonly List<Package> packages;
        private readonly List<MBAPrereqPackage> prereqPackages;
        /// <summary>
        /// Names of the checked tree features, rebuilt by Install before planning; OnPlanMsiFeature
        /// and SelectedFlag read it, so planning must follow Install.
        /// </summary>
        private readonly List<string> selectedFeatures = new List<string>();

        /// <summary>
        /// Starts at Welcome, the enum's zero value, so that page shows while detection runs,
        /// before its texts are set.
        /// </summary>
        private Page page;
        /// <summary>
        /// OnDetectComplete may change it to Modify or Uninstall; Install plans whatever it holds
        /// then.
        /// </summary>
        private LaunchAction action = LaunchAction.Install;
        /// <summary>
        /// Set only by a related bundle reported as a downgrade; when non-null, OnDetectComplete
        /// stops on the NewerDetected page.
        /// </summary>
        private Version newerVersion;
        /// <summary>
        /// Only the latest Error message is kept, and it is appended to the failure text.
        /// </summary>
        private string errorMessage;
        /// <summary>
        /// Read by CheckCancel on each apply or progress callback; cleared by Install so an earlier
        /// cancel can't stop a new run.
        /// </summary>
        private bool cancelRequested;
        /// <summary>
        /// True only when the cancel came with a non-null parameter; OnApplyComplete then ends the
        /// UI itself.
        /// </summary>
        private bool windowClosed;

        private bool userProfileDeveloper;
        private bool dlgLicenseCheckBox;
        private int progress;
        private bool finishedTextBodyEnabled;
        private bool showRebootText;
        private bool dlgFinishedTempLinkEnabled;
        private bool openDocs;
        private bool showDocsOption;
        private bool launchAdapterConfigGUI;
        private bool showLaunchAdapterConfigGUIOption;
        private string dlgWelcomeHeaderText;
        private string dlgWelcomeBodyText;
        private string dlgVersionDetectedText;
        private string verifyReadyHeaderText;
        private string message;
        private string percentMessage;
        private string finishedTextHeader;
        private string finishedTextBody;

        /// <summary>
        /// Reads the bundle data that the engine puts beside this assembly (the application base),
        /// applies the developer profile to a new feature tree and listens to the engine. Call it on
        /// the UI thread: the UI ends by shutting down that thread's dispatcher.
        /// </summary>
        public InstallViewModel(BootstrapperApplicationModel model)
        {
            this.model = model;
            this.dispatcher = Dispatcher.CurrentDispatcher;

            // A missing or malformed data file makes the load throw, so the view model is never
            // built.
            XElement bundleData = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BundleDataFile));
            this.packages = bundleData.Elements(BundleDataNamespace + "WixPackageProperties")
                .Select(element => new Package(element)).ToList();
            foreach (XElement element in bundleData.Elements(BundleDataNamespace + "WixPackageFeatureInfo"))
            {
                Feature feature = new Feature(element);
                // Each feature is attached to its parent package; a ParentPkgId with no matching
                // package makes First throw.
                this.FindPackage(feature.ParentPkgId).FeatureList.Add(feature);
            }
            this.prereqPackages = bundleData.Elements(BundleDataNamespace + "WixMbaPrereqInformation")
                .Select(element => new MBAPrereqPackage(element)).ToList();

            // The tree must exist before SetUserProfile, which works on its first root node.
            this.FeatureTreeRoot = FeatureTreeModel.InitTree();
            // Developer is the profile selected at startup; OnDetectComplete re-applies the
            // current profile once installed features are known.
            this.SetUserProfile(true);

            this.NextCommand = new RelayCommand(parameter => this.Next());
            this.BackCommand = new RelayCommand(parameter => this.Back());
            this.InstallCommand = new RelayCommand(parameter => this.Install());
            // The command parameter is passed through unchanged: a non-null value tells Cancel
            // that the window has closed.
            this.CancelCommand = new RelayCommand(this.Cancel);
            this.FinishCommand = new RelayCommand(parameter => this.Finish());
            this.OpenLogCommand = new RelayCommand(parameter => this.OpenLog());

            // Run builds the view model before calling Engine.Detect, so these handlers are
            // attached before the first detect callback.
            BootstrapperApplication ba = model.BootstrapperApplication;
            ba.DetectRelatedBundle += this.OnDetectRelatedBundle;
            // An unknown package or feature ID makes these lookups throw inside the callback.
            ba.DetectPackageComplete += (sender, e) => this.FindPackage(e.PackageId).CurrentState = e.State;
            ba.DetectMsiFeature += (sender, e) => this.FindFeature(e.PackageId, e.FeatureId).CurrentState = e.State;
            ba.DetectComplete += this.OnDetectComplete;
            ba.PlanPackageBegin += this.OnPlanPackageBegin;
            ba.PlanMsiFeature += this.OnPlanMsiFeature;
            ba.PlanComplete += this.OnPlanComplete;
            ba.ApplyBegin += (sender, e) => this.CheckCancel(e);
            ba.Progress += (sender, e) => this.CheckCancel(e);
            ba.ExecutePackageBegin += this.OnExecutePackageBegin;
            ba.ExecuteProgress += this.OnExecuteProgress;
            // Each Error overwrites the last, so the failure text carries only the most recent
            // message.
            ba.Error += (sender, e) => this.errorMessage = e.ErrorMessage;
            ba.ApplyComplete += this.OnApplyComplete;
        }

        #region Pages
        public bool DlgWelcomeEnabled { get { return this.page == Page.Welcome; } }
        public bool DlgLicenseEnabled { get { return this.page == Page.License; } }
        public bool DlgDeprecationEnabled { get { return this.page == Page.Deprecation; } }
        public bool DlgUserProfileEnabled { get { return this.page == Page.UserProfile; } }
        public bool DlgFeatureSelectionEnabled { get { return this.page == Page.FeatureSelection; } }
        public bool DlgInterfaceSelectionEnabled { get { return this.page == Page.InterfaceSelection; } }
        public bool DlgVerifyReadyEnabled { get { return this.page == Page.VerifyReady; } }
        public bool DlgShowProgressEnabled { get { return this.page == Page.ShowProgress; } }
        public bool DlgFinishedEnabled { get { return this.page == Page.Finished; } }
        public bool DlgNewerDetectedEnabled { get { return this.page == Page.NewerDetected; } }

        /// <summary>
        /// The only way to change pages that also tells bindings; writing the field directly would
        /// leave the visible page stale.
        /// </summary>
        private Page CurrentPage
        {
            set
            {
                this.page = value;
                foreach (string name in Enum.GetNames(typeof(Page)))
                {
                    // All ten flags are raised on each change, so the page that closes and the one
                    // that opens both refresh.
                    this.NotifyPropertyChanged("Dlg" + name + "Enabled");
                }
            }
        }
        #endregion

        #region Texts
        public string DlgWelcomeHeaderText
        {
            get { return this.dlgWelcomeHeaderText; }
            private set { this.Set(ref this.dlgWelcomeHeaderText, value); }
        }

        public string DlgWelcomeBodyText
        {
            get { return this.dlgWelcomeBodyText; }
            private set { this.Set(ref this.dlgWelcomeBodyText, value); }
        }

        public string DlgVersionDetectedText
        {
            get { return this.dlgVersionDetectedText; }
            private set { this.Set(ref this.dlgVersionDetectedText, value); }
        }

        public string VerifyReadyHeaderText
        {
            get { return this.verifyReadyHeaderText; }
            private set { this.Set(ref this.verifyReadyHeaderText, value); }
        }

        public string Message
        {
            get { return this.message; }
            private set { this.Set(ref this.message, value); }
        }

        public string PercentMessage
        {
            get { return this.percentMessage; }
            private set { this.Set(ref this.percentMessage, value); }
        }

        public string FinishedTextHeader
        {
            get { return this.finishedTextHeader; }
            private set { this.Set(ref this.finishedTextHeader, value); }
        }

        public string FinishedTextBody
        {
            get { return this.finishedTextBody; }
            private set { this.Set(ref this.finishedTextBody, value); }
        }

        public string GevEnableDisableText
        {
            // The leading underscore marks the WPF access key; the text is fixed and not built
            // from bundle data.
            get { return "_Enable the GigE Vision filter driver on all network adapters"; }
        }
        #endregion

        #region Values
        public bool DlgLicenseCheckBox
        {
            get { return this.dlgLicenseCheckBox; }
            set { this.Set(ref this.dlgLicenseCheckBox, value); }
        }

        /// <summary>
        /// Setting either profile true selects it and sets the other false. A false written by the
        /// radio button that loses the selection changes nothing.
        /// </summary>
        public bool UserProfile_Developer
        {
            get { return this.userProfileDeveloper; }
            // A false write does nothing, so the radio button that loses the selection can't undo
            // the one that gains it.
            set { if (value) this.SetUserProfile(true); }
        }

        public bool UserProfile_StandardUser
        {
            get { return !this.userProfileDeveloper; }
            set { if (value) this.SetUserProfile(false); }
        }

        public List<FeatureTreeModel> FeatureTreeRoot { get; private set; }

        public bool GigEInterfaceEnable
        {
            // Backed by the model's string variable: "1" reads as true, and any other value, null
            // included, reads as false.
            get { return this.model.EnableGEVInterfaces == "1"; }
            set
            {
                this.model.EnableGEVInterfaces = value ? "1" : "0";
                // CallerMemberName fills in "GigEInterfaceEnable", so the bound check box is
                // refreshed after the model is written.
                this.NotifyPropertyChanged();
            }
        }

        public string InstallPath
        {
            get { return this.model.InstallDirectory; }
            set
            {
                this.model.InstallDirectory = value;
                this.NotifyPropertyChanged();
            }
        }

        public int Progress
        {
            get { return this.progress; }
            private set { this.Set(ref this.progress, value); }
        }

        public bool FinishedTextBodyEnabled
        {
            get { return this.finishedTextBodyEnabled; }
            private set { this.Set(ref this.finishedTextBodyEnabled, value); }
        }

        public bool ShowRebootText
        {
            get { return this.showRebootText; }
            private set { this.Set(ref this.showRebootText, value); }
        }

        public bool DlgFinishedTempLinkEnabled
        {
            get { return this.dlgFinishedTempLinkEnabled; }
            private set { this.Set(ref this.dlgFinishedTempLinkEnabled, value); }
        }

        public bool OpenDocs
        {
            get { return this.openDocs; }
            set { this.Set(ref this.openDocs, value); }
        }

        public bool ShowDocsOption
        {
            get { return this.showDocsOption; }
            private set { this.Set(ref this.showDocsOption, value); }
        }

        public bool LaunchAdapterConfigGUI
        {
            get { return this.launchAdapterConfigGUI; }
            set { this.Set(ref this.launchAdapterConfigGUI, value); }
        }

        public bool ShowLaunchAdapterConfigGUIOption
        {
            get { return this.showLaunchAdapterConfigGUIOption; }
            private set { this.Set(ref this.showLaunchAdapterConfigGUIOption, value); }
        }
        #endregion

        #region Commands
        public ICommand NextCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand InstallCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand FinishCommand { get; private set; }
        public ICommand OpenLogCommand { get; private set; }

        private void Next()
        {
            // The license page can't be left forward until its check box is ticked.
            if (this.page == Page.License && !this.DlgLicenseCheckBox)
                return;

            // Stops at VerifyReady, from which only Install goes on; on the later pages Next does
            // nothing. Example: from License (1) with the box ticked, the page becomes Deprecation
            // (2).
            if (this.page < Page.VerifyReady)
                this.CurrentPage = this.page + 1;
        }

        /// <summary>
        /// Moves back one page only within License through VerifyReady; the progress, finished and
        /// newer-version pages can't be left with Back.
        /// </summary>
        private void Back()
        {
            // Remove mode starts on the verify-ready page and has no pages before it.
            if (this.page > Page.Welcome && this.page <= Page.VerifyReady && this.action != LaunchAction.Uninstall)
                this.CurrentPage = this.page - 1;
        }

        /// <summary>
        /// Writes the driver variables and plans the action. Apply follows a successful PlanComplete.
        /// </summary>
        private void Install()
        {
            if (this.action == LaunchAction.Uninstall)
            {
                // Removal asks for all three driver uninstall variables whatever the tree shows.
                this.model.UninstallUSBCam3Signed = "1";
                this.model.UninstallUSBCamSigned = "1";
                this.model.UninstallPGRLWFSigned = "1";
            }
            else
            {
                // Cleared first so names from an earlier Install don't remain selected.
                this.selectedFeatures.Clear();
                FeatureTreeModel.GetTree(this.FeatureTreeRoot[0], this.selectedFeatures);
                // Each driver install variable is "1" when its tree feature is checked and "0"
                // otherwise.
                this.model.InstallUSBCam3Signed = this.SelectedFlag(FeatureTreeModel.Feature_USBDrivers);
                this.model.InstallUSBCamSigned = this.SelectedFlag(FeatureTreeModel.Feature_USBDriversLegacy);
                this.model.InstallPGRLWFSigned = this.SelectedFlag(FeatureTreeModel.Feature_PGRLWFDrivers);
            }

            this.cancelRequested = false;
            // Switched before planning, so any cancel from now on sets the flag instead of ending
            // the UI at once.
            this.CurrentPage = Page.ShowProgress;
            this.model.LogMessage("Planning " + this.action);
            // Planning continues in the plan callbacks; apply starts only from OnPlanComplete with
            // a non-negative status.
            this.model.PlanAction(this.action);
        }

        /// <summary>
        /// During apply the engine's next callback is answered with Cancel. At any other time the
        /// UI ends. RootView passes the window when it has closed: the UI then ends once apply has.
        /// </summary>
        private void Cancel(object closedWindow)
        {
            // While on the progress page the request waits for the engine's next apply or progress
            // callback.
            if (this.page == Page.ShowProgress)
            {
                this.cancelRequested = true;
                this.windowClosed = closedWindow != null;
            }
            else
            {
                // Shutting down the dispatcher lets Dispatcher.Run in Run return, which then quits
                // the engine with FinalResult.
                this.EndUI();
            }
        }

        private void Finish()
        {
            // The documents folder opens only if ShowFinished offered the option, which needs
            // success with the API docs feature planned Local, and the box is ticked.
            if (this.ShowDocsOption && this.OpenDocs)
                Process.Start(Path.Combine(this.InstallPath, "doc"));

            if (this.ShowLaunchAdapterConfigGUIOption && this.LaunchAdapterConfigGUI)
                Process.Start(Path.Combine(this.InstallPath, "bin64", "vs2015", "AdapterConfigGUI.exe"));

            this.EndUI();
        }

        private void OpenLog()
        {
            // Nothing happens when the engine has no log variable.
            if (this.model.Engine.StringVariables.Contains(BundleLogVariable))
                Process.Start(this.model.Engine.StringVariables[BundleLogVariable]);
        }

        private void EndUI()
        {
            this.dispatcher.InvokeShutdown();
        }
        #endregion

        #region Engine events
        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // Only downgrades are kept; if several are reported, the last one wins.
            if (e.Operation == RelatedOperation.Downgrade)
                this.newerVersion = e.Version;
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            this.model.LogMessage(string.Format("Detect complete, status 0x{0:X8}", e.Status));
            string product = this.model.InstallerName;

            // A newer bundle ends the flow here: no action is chosen and that page has no way
            // forward.
            if (this.newerVersion != null)
            {
                this.DlgVersionDetectedText = string.Format(
                    "Version {0} of {1} is already installed, so this version can't be installed.", this.newerVersion, product);
                this.CurrentPage = Page.NewerDetected;
                return;
            }

            // Prerequisite packages are left out, since they are present whenever this UI runs;
            // any other present package makes this a modify.
            if (this.packages.Any(package => package.CurrentState == PackageState.Present && !this.IsPrereq(package.Id)))
                this.action = LaunchAction.Modify;
            // An uninstall command from the engine wins over the modify chosen just above.
            if (this.model.Command.Action == LaunchAction.Uninstall)
                this.action = LaunchAction.Uninstall;

            // Re-applying the profile checks the features found installed.
            this.SetUserProfile(this.userProfileDeveloper);

            this.DlgWelcomeHeaderText = string.Format("Welcome to the {0} Setup", product);
            this.DlgWelcomeBodyText = this.action == LaunchAction.Modify
                ? string.Format("{0} is already installed. Setup will change the features that are installed. Click Next to continue or Cancel to exit.", product)
                : string.Format("Setup will install {0} on your computer. Click Next to continue or Cancel to exit.", product);
            // Example: with action Modify this reads "Ready to modify " followed by the installer
            // name.
            this.VerifyReadyHeaderText = string.Format("Ready to {0} {1}", Describe(this.action, false), product);
            // Uninstall skips the earlier pages and goes straight to the ready page.
            this.CurrentPage = this.action == LaunchAction.Uninstall ? Page.VerifyReady : Page.Welcome;
        }

        private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // The managed UI runs only once its prerequisites are present: they are left alone.
            if (this.IsPrereq(e.PackageId))
                e.State = RequestState.None;

            // The state after any change is recorded on the package.
            this.FindPackage(e.PackageId).RequestedState = e.State;
        }

        private void OnPlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            // A feature that the tree shows follows its check box; any other keeps the proposed state.
            if (this.action != LaunchAction.Uninstall && Nodes(this.FeatureTreeRoot[0]).Any(node => node.FeatureName == e.FeatureId))
                e.State = this.selectedFeatures.Contains(e.FeatureId) ? FeatureState.Local : FeatureState.Absent;

            // Recorded so IsRequestedLocal can tell after apply which features were installed.
            this.FindFeature(e.PackageId, e.FeatureId).RequestedState = e.State;
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            this.model.LogMessage(string.Format("Plan of {0} complete, status 0x{1:X8}", this.model.PlannedAction, e.Status));
            // A negative HRESULT means planning failed; the finished page then shows the failure
            // and apply is not started.
            if (e.Status >= 0)
                this.model.ApplyAction();
            else
                this.ShowFinished(e.Status, ApplyRestart.None);
        }

        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // The package's name is shown as the current step.
            this.Message = this.FindPackage(e.PackageId).Name;
            this.CheckCancel(e);
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            this.Progress = e.OverallPercentage;
            // Example: 75 becomes "75%".
            this.PercentMessage = e.OverallPercentage + "%";
            this.CheckCancel(e);
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.model.LogMessage(string.Format("Apply of {0} complete, status 0x{1:X8}", this.model.PlannedAction, e.Status));
            // The finished page is set up before the UI may end, so FinalResult already holds the
            // apply status when Run quits the engine.
            this.ShowFinished(e.Status, e.Restart);
            if (this.windowClosed)
                this.EndUI();
        }

        private void CheckCancel(ResultEventArgs e)
        {
            // Without a pending cancel the engine's proposed result is left as it is.
            if (this.cancelRequested)
                e.Result = Result.Cancel;
        }
        #endregion

        #region Helpers
        private void ShowFinished(int status, ApplyRestart restart)
        {
            // Run passes this value to Engine.Quit when the UI ends.
            this.model.FinalResult = status;
            string product = this.model.InstallerName;
            // Uses the model's planned action, so texts match what actually ran.
            string done = Describe(this.model.PlannedAction, true);

            // Non-negative is success; a negative status is either the cancel code or any other
            // failure.
            if (status >= 0)
            {
                this.FinishedTextHeader = "Setup complete";
                this.FinishedTextBody = string.Format("{0} was {1} successfully.", product, done);
                // Post-install options appear only on success and only for features planned Local.
                this.ShowDocsOption = this.IsRequestedLocal(FeatureTreeModel.Feature_APIDocs);
                this.ShowLaunchAdapterConfigGUIOption = this.IsRequestedLocal(FeatureTreeModel.Feature_PGRLWFDrivers);
            }
            else if (status == ErrorCancelled)
            {
                this.FinishedTextHeader = "Setup cancelled";
                this.FinishedTextBody = string.Format("Setup was cancelled before {0} was {1}.", product, done);
            }
            else
            {
                this.FinishedTextHeader = "Setup failed";
                this.FinishedTextBody = string.Format("{0} was not {1}: error 0x{2:X8}. {3}", product, done, status, this.errorMessage);
                // A failure also shows the link that the finished page offers with the failure
                // text.
                this.DlgFinishedTempLinkEnabled = true;
            }

            this.FinishedTextBodyEnabled = true;
            // Only RestartRequired shows the reboot text; other restart values hide it.
            this.ShowRebootText = restart == ApplyRestart.RestartRequired;
            this.CurrentPage = Page.Finished;
        }

        private void SetUserProfile(bool developer)
        {
            this.userProfileDeveloper = developer;
            // The profile's default selection is applied first, then each feature detected as
            // Local is checked on top, so installed features stay checked whatever the profile.
            FeatureTreeModel.SetUserProfileTreeSelection(developer, this.FeatureTreeRoot[0]);
            foreach (Feature feature in this.packages.SelectMany(package => package.FeatureList))
            {
                if (feature.CurrentState == FeatureState.Local)
                    FeatureTreeModel.SetTreeItem(this.FeatureTreeRoot[0], feature.Name);
            }

            // Both are raised because one field backs the two radio buttons.
            this.NotifyPropertyChanged("UserProfile_Developer");
            this.NotifyPropertyChanged("UserProfile_StandardUser");
        }

        private string SelectedFlag(string featureName)
        {
            // Gives the "1" or "0" form that the model's driver variables take.
            return this.selectedFeatures.Contains(featureName) ? "1" : "0";
        }

        private bool IsRequestedLocal(string featureName)
        {
            // True if any package has a feature of that name planned Local.
            return this.packages.SelectMany(package => package.FeatureList)
                .Any(feature => feature.Name == featureName && feature.RequestedState == FeatureState.Local);
        }

        private bool IsPrereq(string packageId)
        {
            // Matches package IDs against the prerequisite records read at construction.
            return this.prereqPackages.Any(prereq => prereq.PackageId == packageId);
        }

        private Package FindPackage(string packageId)
        {
            // First throws when no package has that ID, so unknown IDs from the engine fail here.
            return this.packages.First(package => package.Id == packageId);
        }

        private Feature FindFeature(string packageId, string featureName)
        {
            return this.FindPackage(packageId).FeatureList.First(feature => feature.Name == featureName);
        }

        private static IEnumerable<FeatureTreeModel> Nodes(FeatureTreeModel node)
        {
            // Walks the tree depth-first: the node, then each child's subtree in order.
            return new[] { node }.Concat(node.Children.SelectMany(Nodes));
        }

        private static string Describe(LaunchAction action, bool done)
        {
            // Install and any other action not listed use the install wording.
            switch (action)
            {
                case LaunchAction.Uninstall:
                    return done ? "removed" : "remove";
                case LaunchAction.Modify:
                    return done ? "modified" : "modify";
                default:
                    return done ? "installed" : "install";
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Equal values raise no event, so rewriting a property with its current value is
            // silent.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            this.NotifyPropertyChanged(name);
        }

        private void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            // Nothing is raised when no view has subscribed yet.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
