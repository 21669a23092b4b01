/*
 * Drives the installer's view model end to end through Session. Session builds the engine over a
 * temporary XML state file, creates the application and model, builds the view model on a thread
 * of its own and runs Detect. Each test presses commands as the wizard would, then checks the page
 * shown, the texts set, the plan reported through engine events and the model variables written.
 * The state file carries an install from one Session to the next within a test, and Dispose
 * deletes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SpinnakerInstaller.Model;
using SpinnakerInstaller.ViewModel;
using Xunit;

namespace SpinnakerInstaller.Tests
{
    public class InstallViewModelTests : IDisposable
    {
        /// <summary>
        /// A GUID file name per test instance keeps tests from reading each other's state.
        /// </summary>
        private readonly string statePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so this also covers tests that never
            // wrote state and those whose state was removed.
            File.Delete(this.statePath);
        }

        private static string[] ShownPages(InstallViewModel viewModel)
        {
            // Any public property whose name starts with Dlg and ends with Enabled counts as a
            // page, and it is shown when true. The temp-link flag is excluded because it marks the
            // log link on the finished page, not a page of its own.
            return typeof(InstallViewModel).GetProperties()
                .Where(property => property.Name.StartsWith("Dlg") && property.Name.EndsWith("Enabled") && property.Name != "DlgFinishedTempLinkEnabled")
                .Where(property => (bool)property.GetValue(viewModel)).Select(property => property.Name).ToArray();
        }

        [Fact]
        public void Detect_OnANewMachine_ShowsTheWelcomePageOnly()
        {
            Session session = new Session(this.statePath);

            Assert.Equal(new[] { "DlgWelcomeEnabled" }, ShownPages(session.ViewModel));
            Assert.Equal("Welcome to the Spinnaker SDK Setup", session.ViewModel.DlgWelcomeHeaderText);
            Assert.Equal("Ready to install Spinnaker SDK", session.ViewModel.VerifyReadyHeaderText);
        }

        [Fact]
        public void Detect_WithANewerBundleInstalled_ShowsTheNewerVersionPageAndGoesNoFurther()
        {
            // Writing a state file with a newer bundle version before the Session is built means
            // Detect sees that version already installed.
            new XElement("StandInState", new XAttribute("BundleVersion", "9.1.0.0")).Save(this.statePath);

            Session session = new Session(this.statePath);
            // One Next from the welcome page goes to the newer-version page instead of the
            // licence, and no further.
            session.ViewModel.NextCommand.Execute(null);

            Assert.Equal(new[] { "DlgNewerDetectedEnabled" }, ShownPages(session.ViewModel));
            Assert.Contains("9.1.0.0", session.ViewModel.DlgVersionDetectedText);
        }

        [Fact]
        public void Detect_WhenInstalled_PlansModifyAndKeepsTheInstalledFeaturesChecked()
        {
            Session first = new Session(this.statePath);
            first.Node(FeatureTreeModel.Feature_CSrc2015).IsChecked = true;
            // The first install records its features in the state file, and the second Session's
            // Detect reads them back.
            first.Install();

            Session second = new Session(this.statePath);
            // Choosing a profile after Detect must not replace the detected selection: CSrc stays
            // checked and VB source stays unchecked.
            second.ViewModel.UserProfile_StandardUser = true;

            Assert.Contains("already installed", second.ViewModel.DlgWelcomeBodyText);
            Assert.True(second.Node(FeatureTreeModel.Feature_CSrc2015).IsChecked);
            Assert.False(second.Node(FeatureTreeModel.Feature_VBSrc2015).IsChecked);
            second.Install();
            Assert.Equal(LaunchAction.Modify, second.Model.PlannedAction);
            Assert.Equal("Spinnaker SDK was modified successfully.", second.ViewModel.FinishedTextBody);
        }

        [Fact]
        public void Uninstall_StartsOnTheVerifyReadyPageAndRemovesTheBundle()
        {
            new Session(this.statePath).Install();

            Session remove = new Session(this.statePath, LaunchAction.Uninstall);
            // Back is pressed first, to show that an uninstall stays on the verify-ready page.
            remove.ViewModel.BackCommand.Execute(null);
            Assert.True(remove.ViewModel.DlgVerifyReadyEnabled);
            Assert.Equal("Ready to remove Spinnaker SDK", remove.ViewModel.VerifyReadyHeaderText);
            remove.ViewModel.InstallCommand.Execute(null);

            Assert.Equal("Spinnaker SDK was removed successfully.", remove.ViewModel.FinishedTextBody);
            Assert.Equal(new[] { "1", "1", "1" }, new[] { remove.Model.UninstallUSBCam3Signed, remove.Model.UninstallUSBCamSigned, remove.Model.UninstallPGRLWFSigned });
            // A fresh Session after removal no longer sees the bundle, so its header goes back to
            // installing.
            Assert.Equal("Ready to install Spinnaker SDK", new Session(this.statePath).ViewModel.VerifyReadyHeaderText);
        }

        [Fact]
        public void Navigation_FollowsTheWizardOrder_AndTheLicenceMustBeAccepted()
        {
            InstallViewModel viewModel = new Session(this.statePath).ViewModel;
            List<string> pages = new List<string>();
            // Trace of eight Nexts: welcome to licence; licence again, because the box is still
            // unticked; then, once it is ticked at i == 2, deprecation, profile, feature
            // selection, interface selection and verify-ready. The last Next stays on
            // verify-ready, and Back returns to interface selection. Session.Install's six Nexts
            // follow the same path.
            for (int i = 0; i < 8; i++)
            {
                if (i == 2)
                    viewModel.DlgLicenseCheckBox = true;
                viewModel.NextCommand.Execute(null);
                // Single() fails the test if no page, or more than one, is shown.
                pages.Add(ShownPages(viewModel).Single());
            }

            viewModel.BackCommand.Execute(null);
            pages.Add(ShownPages(viewModel).Single());

            Assert.Equal(new[]
            {
                "DlgLicenseEnabled", "DlgLicenseEnabled", "DlgDeprecationEnabled", "DlgUserProfileEnabled", "DlgFeatureSelectionEnabled",
                "DlgInterfaceSelectionEnabled", "DlgVerifyReadyEnabled", "DlgVerifyReadyEnabled", "DlgInterfaceSelectionEnabled",
            }, pages);
        }

        [Fact]
        public void UserProfile_SelectingOneClearsTheOtherAndAppliesItToTheTree()
        {
            Session session = new Session(this.statePath);
            // On a new machine Developer is the default profile, and it checks C# source.
            Assert.True(session.ViewModel.UserProfile_Developer);
            Assert.True(session.Node(FeatureTreeModel.Feature_CSharpSrc2015).IsChecked);

            session.ViewModel.UserProfile_StandardUser = true;
            // Clearing Developer after choosing StandardUser must not clear StandardUser as well,
            // so exactly one profile stays set.
            session.ViewModel.UserProfile_Developer = false;

            Assert.False(session.ViewModel.UserProfile_Developer);
            Assert.True(session.ViewModel.UserProfile_StandardUser);
            Assert.False(session.Node(FeatureTreeModel.Feature_CSharpSrc2015).IsChecked);
        }

        [Fact]
        public void FeatureSelection_DecidesThePlan()
        {
            Session session = new Session(this.statePath);
            session.Node(FeatureTreeModel.Feature_APIDocs).IsChecked = false;
            session.Node(FeatureTreeModel.Feature_USBDriversLegacy).IsChecked = false;
            Dictionary<string, string> planned = new Dictionary<string, string>();
            // The handlers key each planned state by package or feature ID, and a later event for
            // the same ID overwrites an earlier one.
            session.Application.PlanPackageBegin += (sender, e) => planned[e.PackageId] = e.State.ToString();
            session.Application.PlanMsiFeature += (sender, e) => planned[e.FeatureId] = e.State.ToString();

            session.Install();

            Assert.Equal("None", planned["NetFx48Web"]);
            Assert.Equal("Present", planned["SpinnakerSDK"]);
            Assert.Equal("Absent", planned[FeatureTreeModel.Feature_APIDocs]);
            Assert.Equal("Local", planned[FeatureTreeModel.Feature_Runtimes2015]);
            Assert.Equal("Local", planned[FeatureTreeModel.Feature_VCRedist2015]);
            Assert.Equal("Absent", planned[FeatureTreeModel.Feature_VBSrc2015]);
            // Only the legacy USB drivers were unchecked, and only the middle of the three driver
            // variables is "0".
            Assert.Equal(new[] { "1", "0", "1" }, new[] { session.Model.InstallUSBCam3Signed, session.Model.InstallUSBCamSigned, session.Model.InstallPGRLWFSigned });
        }

        [Fact]
        public void InterfaceSelection_SetsEnableGEVInterfaces()
        {
            Session session = new Session(this.statePath);
            Assert.True(session.ViewModel.GigEInterfaceEnable);

            session.ViewModel.GigEInterfaceEnable = false;

            // The checkbox is stored in the model as the string "0", not as a bool.
            Assert.Equal("0", session.Model.EnableGEVInterfaces);
        }

        [Fact]
        public void Install_FromTheVerifyReadyPage_InstallsIntoTheChosenFolderAndFinishes()
        {
            Session session = new Session(this.statePath);
            // The default path is the formatted 64-bit Program Files folder, as ModelTests shows
            // for InstallDirectory.
            Assert.Equal(@"C:\Program Files\Spinnaker", session.ViewModel.InstallPath);
            session.ViewModel.InstallPath = @"D:\Cameras";

            session.Install();

            Assert.Equal(@"D:\Cameras", session.Model.InstallDirectory);
            Assert.True(session.ViewModel.DlgFinishedEnabled);
            Assert.Equal("Setup complete", session.ViewModel.FinishedTextHeader);
            Assert.Equal(0, session.Model.FinalResult);
            Assert.True(session.ViewModel.ShowDocsOption);
            Assert.True(session.ViewModel.ShowLaunchAdapterConfigGUIOption);
            Assert.False(session.ViewModel.ShowRebootText);
            // The finished page keeps the UI up until Finish is pressed. UIEnded reads
            // HasShutdownStarted on the UI thread's dispatcher.
            Assert.False(session.UIEnded);

            session.ViewModel.FinishCommand.Execute(null);

            Assert.True(session.UIEnded);
        }

        [Fact]
        public void Progress_FollowsTheEngineDuringApply()
        {
            Session session = new Session(this.statePath);
            List<string> seen = new List<string>();
            session.Application.ExecuteProgress += (sender, e) => seen.Add(string.Format("{0} {1} {2} {3}",
                session.ViewModel.DlgShowProgressEnabled, session.ViewModel.Message, session.ViewModel.Progress, session.ViewModel.PercentMessage));

            session.Install();

            Assert.Equal(new[] { "True Spinnaker SDK 50 50%", "True Spinnaker SDK 100 100%" }, seen);
        }

        [Fact]
        public void Finish_AfterAFailedApply_ReportsTheErrorAndShowsTheLogLink()
        {
            // The state path given is an existing directory, so writing state there fails and the
            // apply reports an error.
            Directory.CreateDirectory(this.statePath + ".dir");
            Session session = new Session(this.statePath + ".dir");

            session.Install();

            Assert.Equal("Setup failed", session.ViewModel.FinishedTextHeader);
            Assert.Contains("was not installed: error 0x8", session.ViewModel.FinishedTextBody);
            Assert.True(session.ViewModel.DlgFinishedTempLinkEnabled);
            Assert.NotEqual(0, session.Model.FinalResult);
            Assert.False(session.ViewModel.ShowDocsOption);
            // Dispose deletes only the file path, so this test removes its own directory.
            Directory.Delete(this.statePath + ".dir");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Cancel_DuringApply_CancelsTheEngineAndEndsTheUIOnlyOnceTheWindowHasClosed(bool windowClosed)
        {
            Session session = new Session(this.statePath);
            // Cancel is pressed inside the first package's begin event, which is during apply. A
            // non-null parameter tells the command that the window has already closed.
            session.Application.ExecutePackageBegin += (sender, e) => session.ViewModel.CancelCommand.Execute(windowClosed ? new object() : null);

            session.Install();

            Assert.Equal("Setup cancelled", session.ViewModel.FinishedTextHeader);
            // unchecked is needed because 0x800704C7 is larger than int.MaxValue, so it only fits
            // an int as a negative value.
            Assert.Equal(unchecked((int)0x800704C7), session.Model.FinalResult);
            Assert.False(File.Exists(this.statePath));
            // The UI is shut down only in the case where the window had closed.
            Assert.Equal(windowClosed, session.UIEnded);
        }

        [Fact]
        public void Cancel_OutsideApply_EndsTheUI()
        {
            Session session = new Session(this.statePath);

            // Outside apply, Cancel ends the UI straight away, even with a null parameter.
            session.ViewModel.CancelCommand.Execute(null);

            Assert.True(session.UIEnded);
        }
    }
}
