using System;
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Interop;

namespace SpinnakerInstaller.Model
{
    /// <summary> 
    /// Provides a strongly-typed wrapper around the native bootstrapper engine. 
    /// </summary> 
    public class BootstrapperApplicationModel
    {
        /// <summary> 
        /// The variable in the bootstrapper engine containing the directory the user 
        /// chose to install this application into. 
        /// </summary> 
        private const string BurnBundleInstallDirectoryVariable = "InstallFolder";

        private const string BurnBundleUninstallerDirectoryVariable = "UNINSTALLER_PATH";

        ////WiX variable for determining the platform of the installer
        private const string BurnBundleInstallerPlatform = "BundlePlatform";

        /// <summary>
        /// These names must match the variables declared in the bundle. For a name the bundle does
        /// not define, the getters below return null.
        /// </summary>
        private const string BurnBundleInstallerType = "InstallerType";
        private const string BurnBundleBundleKey = "BundleKey";

        private const string BurnBundleInstallerName = "InstallProductName";
        private const string BurnBundleOperatingSystemName = "OperatingSystemName";

        #region USB Driver variables
        ////WiX variable for determining whether or not USB Driver is to be installed
        private const string BurnBundleInstallDriverUsbCam3Signed = "InstallUSBCam3Signed";

        ////WiX variable for determining whether or not USB Driver is to be uninstalled
        private const string BurnBundleUninstallDriverUsbCam3Signed = "UninstallUSBCam3Signed";

        ////WiX variable for legacy usb driver
        private const string BurnBundleInstallDriverUsbCamSigned = "InstallUSBCamSigned";

        ////WiX variable for legacy usb driver
        private const string BurnBundleUninstallDriverUsbCamSigned = "UninstallUSBCamSigned";
        #endregion

        #region PGR driver variables
        ////WiX variable for determining whether or not PGR driver is to be installed
        private const string BurnBundleInstallDriverPGRLWFSigned = "InstallPGRLWFSigned";

        ////WiX variable for determining whether or not PGR driver is to be uninstalled
        private const string BurnBundleUninstallDriverPGRLWFSigned = "UninstallPGRLWFSigned";

        #endregion
        
        ////WiX variable for determining whether or not to enable GEV interfaces
        private const string BurnBundleGEVEnable = "EnableGEVInterfaces";
        
        /// <summary> 
        /// The window handle of the non-WPF UI being displayed. 
        /// </summary> 
        private IntPtr hwnd;

        /// <summary>
        /// Returns null when the bundle defines no such variable. Reads go through FormatString,
        /// which expands embedded [Variable] references. Writes store the text as given, so a value
        /// read back can differ from the one written.
        /// </summary>
        public string UninstallerDirectory
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleUninstallerDirectoryVariable))
                    return null;

                return this.Engine.FormatString(this.Engine.StringVariables[BurnBundleUninstallerDirectoryVariable]);
            }

            set
            {
                this.Engine.StringVariables[BurnBundleUninstallerDirectoryVariable] = value;
            }
        }

        /// <summary>
        /// Same behavior as UninstallerDirectory. Example: a stored value of
        /// [ProgramFiles64Folder]Spinnaker reads back with the folder path filled in.
        /// </summary>
        public string InstallDirectory
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallDirectoryVariable))
                    return null;

                return this.Engine.FormatString(this.Engine.StringVariables[BurnBundleInstallDirectoryVariable]);
            }

            set
            {
                this.Engine.StringVariables[BurnBundleInstallDirectoryVariable] = value;
            }
        }

        /// <summary>
        /// Unlike the directories, the following values are returned raw, without FormatString.
        /// Each is null when the variable is undefined.
        /// </summary>
        public string InstallerPlatform
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallerPlatform))
                    return null;

                return this.Engine.StringVariables[BurnBundleInstallerPlatform];
            }
        }

        public string InstallerType
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallerType))
                    return null;

                return this.Engine.StringVariables[BurnBundleInstallerType];
            }
        }

        public string InstallerName
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallerName))
                    return null;

                return this.Engine.StringVariables[BurnBundleInstallerName];
            }
        }

        public string BundleKey
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleBundleKey))
                    return null;

                return this.Engine.StringVariables[BurnBundleBundleKey];
            }
        }

        public string OperatingSystemName
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleOperatingSystemName))
                    return null;

                return this.Engine.StringVariables[BurnBundleOperatingSystemName];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleOperatingSystemName] = value;
            }
        }


        /// <summary>
        /// Driver and GEV flags are exchanged as strings. The setter writes the engine variable as
        /// given, and the getter returns null instead of throwing when the bundle never defined it.
        /// </summary>
        public string InstallUSBCam3Signed
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallDriverUsbCam3Signed))
                    return null;

                return this.Engine.StringVariables[BurnBundleInstallDriverUsbCam3Signed];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleInstallDriverUsbCam3Signed] = value;
            }
        }

        public string UninstallUSBCam3Signed
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleUninstallDriverUsbCam3Signed))
                    return null;

                return this.Engine.StringVariables[BurnBundleUninstallDriverUsbCam3Signed];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleUninstallDriverUsbCam3Signed] = value;
            }
        }

        public string EnableGEVInterfaces
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleGEVEnable))
                    return null;

                return this.Engine.StringVariables[BurnBundleGEVEnable];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleGEVEnable] = value;
            }
        }

        public string InstallUSBCamSigned
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallDriverUsbCamSigned))
                    return null;

                return this.Engine.StringVariables[BurnBundleInstallDriverUsbCamSigned];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleInstallDriverUsbCamSigned] = value;
            }
        }

        public string UninstallUSBCamSigned
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleUninstallDriverUsbCamSigned))
                    return null;

                return this.Engine.StringVariables[BurnBundleUninstallDriverUsbCamSigned];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleUninstallDriverUsbCamSigned] = value;
            }
        }

        public string InstallPGRLWFSigned
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallDriverPGRLWFSigned))
                    return null;

                return this.Engine.StringVariables[BurnBundleInstallDriverPGRLWFSigned];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleInstallDriverPGRLWFSigned] = value;
            }
        }

        public string UninstallPGRLWFSigned
        {
            get
            {
                if (!this.Engine.StringVariables.Contains(BurnBundleUninstallDriverPGRLWFSigned))
                    return null;

                return this.Engine.StringVariables[BurnBundleUninstallDriverPGRLWFSigned];
            }
            set
            {
                this.Engine.StringVariables[BurnBundleUninstallDriverPGRLWFSigned] = value;
            }
        }

        /// <summary> 
        /// Provides a strongly-typed wrapper around the native Command passed to the 
        /// bootstrapper engine on launch. 
        /// </summary> 
        public Command Command
        {
            // Both Command and Engine come from the wrapped bootstrapper application, not from
            // copies held here.
            get { return this.BootstrapperApplication.Command; }
        }

        /// <summary> 
        /// Provides access to the native bootstrapper engine. 
        /// </summary> 
        public Engine Engine
        {
            get { return this.BootstrapperApplication.Engine; }
        }

        /// <summary> 
        /// The action as it was planned before executing the request. Used for 
        /// reporting. 
        /// </summary> 
        public LaunchAction PlannedAction
        {
            get;
            set;
        }

        /// <summary> 
        /// Create an instance of this class. 
        /// </summary> 
        /// <param name="bootstrapperApplication"></param> 
        public BootstrapperApplicationModel(BootstrapperApplication bootstrapperApplication)
        {
            
            // hwnd stays IntPtr.Zero until SetWindowHandle is called, and Apply then gets no
            // parent window.
            this.BootstrapperApplication = bootstrapperApplication;
            this.hwnd = IntPtr.Zero;
        }

        /// <summary> 
        /// The bootstrapper application this model wraps. 
        /// </summary> 
        public BootstrapperApplication BootstrapperApplication
        {
            get;
            private set;
        }

        /// <summary> 
        /// The final result represented as an exit code. 
        /// </summary> 
        public int FinalResult
        {
            get;
            set;
        }

        /// <summary> 
        /// Sets the window handle of the non-WPF UI inside this model so the WPF 
        /// wrapper UI can be the parent when passed to Engine.Apply(). 
        /// </summary> 
        /// <param name="view">The WPF view to be used as the parent window.</param> 
        /// <remarks>This is only necessary if using the WPF UI and a non-WPF UI.</remarks> 
        public void SetWindowHandle(Window view)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's Win32 handle exists.
            // Calling this before the window is shown leaves hwnd at zero.
            this.hwnd = new WindowInteropHelper(view).Handle;
        }

        /// <summary> 
        /// Our one-button entry point to cause the engine to plan, execute the action 
        /// and report the result. 
        /// </summary> 
        /// <param name="action">The action to be planned and then applied.</param> 
        public void PlanAction(LaunchAction action)
        {
            // PlannedAction is recorded first so it is available for reporting. Engine.Plan
            // returns before planning finishes; the engine signals completion through its
            // PlanComplete event, and ApplyAction belongs after that.
            this.PlannedAction = action;
            this.BootstrapperApplication.Engine.Plan(action);
        }

        /// <summary> 
        /// Apply the planned action
        /// </summary> 
         public void ApplyAction()
        {
            // The stored handle is passed as the parent window for any UI the engine shows during
            // Apply.
            this.BootstrapperApplication.Engine.Apply(this.hwnd);
        }

        /// <summary> 
        /// Log a message so it can be seen in setup logs. 
        /// </summary> 
        /// <param name="message">The message to be logged.</param> 
        public void LogMessage(string message)
        {
            // Written at standard level so the message appears in the normal setup log.
            this.BootstrapperApplication.Engine.Log(LogLevel.Standard, message);
        }
    }
}
