using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using BundleHost;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SpinnakerInstaller.Model;
using SpinnakerInstaller.ViewModel;

namespace SpinnakerInstaller.Tests
{
    /// <summary>
    /// One run of the installer as the host starts it: the stand-in engine, the application from
    /// the factory, then what Run() creates, the view model on a UI thread of its own. Detect has
    /// run when the constructor returns.
    /// </summary>
    internal sealed class Session
    {
        public Session(string statePath, LaunchAction action = LaunchAction.Install)
        {
            this.Engine = new StandInEngine(statePath);
            this.Application = (BootstrapperApplication)Program.CreateApplication(this.Engine, action);
            this.Model = new BootstrapperApplicationModel(this.Application);
            Thread ui = new Thread(() =>
            {
                this.ViewModel = new InstallViewModel(this.Model);
                this.Dispatcher = Dispatcher.CurrentDispatcher;
            });
            ui.Start();
            ui.Join();
            this.Application.Engine.Detect();
        }

        public StandInEngine Engine { get; private set; }
        public BootstrapperApplication Application { get; private set; }
        public BootstrapperApplicationModel Model { get; private set; }
        public InstallViewModel ViewModel { get; private set; }
        public Dispatcher Dispatcher { get; private set; }

        public bool UIEnded
        {
            get { return this.Dispatcher.HasShutdownStarted; }
        }

        public FeatureTreeModel Node(string featureName)
        {
            return Find(this.ViewModel.FeatureTreeRoot[0], featureName);
        }

        /// <summary>
        /// Accepts the licence and goes on to the verify-ready page, then installs.
        /// </summary>
        public void Install()
        {
            this.ViewModel.DlgLicenseCheckBox = true;
            for (int i = 0; i < 6; i++)
            {
                this.ViewModel.NextCommand.Execute(null);
            }

            if (!this.ViewModel.DlgVerifyReadyEnabled)
                throw new InvalidOperationException("Next did not lead to the verify-ready page");

            this.ViewModel.InstallCommand.Execute(null);
        }

        public static FeatureTreeModel Find(FeatureTreeModel node, string featureName)
        {
            if (node.FeatureName == featureName)
                return node;

            foreach (FeatureTreeModel child in node.Children)
            {
                FeatureTreeModel found = Find(child, featureName);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
