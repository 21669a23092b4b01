// Stand-in for the WiX v3 bundle engine (Burn), a native Windows program that can't run here.
// It plays the engine's part for the bootstrapper application: its variables, its log, and
// Detect, Plan and Apply over the bundle described by BootstrapperApplicationData.xml, which it
// reads from beside the application's assembly. What Apply installs is written to a state file,
// which the next Detect reads. Unlike the real engine, Detect, Plan and Apply call the application
// back synchronously, on the caller's thread, and have returned once the last callback has.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BundleHost
{
    public class StandInEngine : IBootstrapperEngine
    {
        private const int ErrorMoreData = unchecked((int)0x800700EA);
        private const int ErrorNotFound = unchecked((int)0x80070490);
        private const int ErrorCancelled = unchecked((int)0x800704C7);
        private static readonly XNamespace BundleDataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        private readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        private readonly List<XElement> packages;
        private readonly List<XElement> features;
        private readonly string bundleId;
        private readonly Version version;
        private readonly string statePath;
        private readonly ManualResetEvent quit = new ManualResetEvent(false);

        private XElement state;
        private LaunchAction plannedAction;
        private readonly Dictionary<string, ActionState> plannedExecution = new Dictionary<string, ActionState>();
        private readonly Dictionary<string, List<string>> plannedLocalFeatures = new Dictionary<string, List<string>>();

        public StandInEngine(string statePath)
        {
            XElement bundleData = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperApplicationData.xml"));
            this.packages = bundleData.Elements(BundleDataNamespace + "WixPackageProperties").ToList();
            this.features = bundleData.Elements(BundleDataNamespace + "WixPackageFeatureInfo").ToList();
            XElement standInBundle = bundleData.Element(BundleDataNamespace + "StandInBundle");
            this.bundleId = (string)standInBundle.Attribute("Id");
            this.version = new Version((string)standInBundle.Attribute("Version"));
            foreach (XElement variable in standInBundle.Elements(BundleDataNamespace + "Variable"))
            {
                this.variables[(string)variable.Attribute("Name")] = (string)variable.Attribute("Value");
            }

            this.statePath = statePath;
        }

        public IBootstrapperApplication Application { get; set; }

        public int ExitCode { get; private set; }

        public int WaitForQuit()
        {
            this.quit.WaitOne();
            return this.ExitCode;
        }

        public void Quit(int dwExitCode)
        {
            this.ExitCode = dwExitCode;
            this.quit.Set();
        }

        /// <summary>
        /// Messages go to the console in this stub, where Burn writes them to the bundle's log
        /// file.
        /// </summary>
        public void Log(LogLevel level, string wzMessage)
        {
            Console.WriteLine("[{0}] {1}", level, wzMessage);
        }

        #region Variables
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value;
            if (!this.variables.TryGetValue(wzVariable, out value))
                return ErrorNotFound;

            return Return(value, wzValue, ref pcchValue);
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            this.variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        /// <summary>
        /// Replaces each [Name] with the value of that variable, or with nothing when it is undefined.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            // Only [Name] made of word characters is replaced here; Burn's formatting also handles
            // other forms, such as escaped brackets.
            string formatted = Regex.Replace(wzIn, @"\[(\w+)\]", match =>
            {
                string value;
                return this.variables.TryGetValue(match.Groups[1].Value, out value) ? value : string.Empty;
            });
            if (wzOut == null || wzOut.Capacity <= formatted.Length || pcchOut <= formatted.Length)
            {
                pcchOut = formatted.Length;
                return ErrorMoreData;
            }

            wzOut.Clear().Append(formatted);
            return 0;
        }

        /// <summary>
        /// Writes the value with its terminating zero, or asks for more room with its length.
        /// </summary>
        private static int Return(string value, IntPtr buffer, ref int capacity)
        {
            if (buffer == IntPtr.Zero || capacity <= value.Length)
            {
                capacity = value.Length;
                return ErrorMoreData;
            }

            char[] text = (value + "\0").ToCharArray();
            Marshal.Copy(text, 0, buffer, text.Length);
            return 0;
        }
        #endregion

        #region Detect, Plan and Apply
        public void Detect(IntPtr hwndParent)
        {
            this.state = File.Exists(this.statePath) ? XElement.Load(this.statePath) : new XElement("StandInState");
            string registered = (string)this.state.Attribute("BundleVersion");

            this.Application.OnDetectBegin(registered != null, this.packages.Count);
            if (registered != null && new Version(registered) != this.version)
            {
                Version installed = new Version(registered);
                // The stub reports every related bundle as an upgrade relation, per-machine and
                // with an empty language, whatever it really is; Burn reports the bundle's actual
                // relation.
                this.Application.OnDetectRelatedBundle((string)this.state.Attribute("BundleId"), RelationType.Upgrade, string.Empty, true,
                    Engine.VersionToLong(installed), installed > this.version ? RelatedOperation.Downgrade : RelatedOperation.MajorUpgrade);
            }

            foreach (string packageId in this.packages.Select(Id))
            {
                this.Application.OnDetectPackageBegin(packageId);
                XElement installed = this.InstalledPackage(packageId);
                foreach (string featureId in this.FeaturesOf(packageId).Select(feature => (string)feature.Attribute("Feature")))
                {
                    this.Application.OnDetectMsiFeature(packageId, featureId, IsInstalled(installed, featureId) ? FeatureState.Local : FeatureState.Absent);
                }

                this.Application.OnDetectPackageComplete(packageId, 0, installed != null ? PackageState.Present : PackageState.Absent);
            }

            this.Application.OnDetectComplete(0);
        }

        /// <summary>
        /// Proposes the default states for the action, lets the application change them and keeps
        /// what it asked for.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            this.plannedAction = action;
            this.plannedExecution.Clear();
            this.plannedLocalFeatures.Clear();
            this.Application.OnPlanBegin(this.packages.Count);

            foreach (XElement package in this.packages)
            {
                string packageId = Id(package);
                XElement installed = this.InstalledPackage(packageId);
                RequestState requested = action != LaunchAction.Uninstall ? RequestState.Present
                    : (string)package.Attribute("Permanent") == "yes" ? RequestState.None : RequestState.Absent;
                this.Application.OnPlanPackageBegin(packageId, ref requested);

                List<string> localFeatures = new List<string>();
                foreach (XElement feature in this.FeaturesOf(packageId))
                {
                    string featureId = (string)feature.Attribute("Feature");
                    FeatureState featureState = action == LaunchAction.Uninstall ? FeatureState.Absent
                        : installed != null ? (IsInstalled(installed, featureId) ? FeatureState.Local : FeatureState.Absent)
                        : (string)feature.Attribute("Level") == "1" ? FeatureState.Local : FeatureState.Absent;
                    this.Application.OnPlanMsiFeature(packageId, featureId, ref featureState);
                    if (featureState == FeatureState.Local)
                        localFeatures.Add(featureId);
                }

                ActionState execute = requested == RequestState.Present ? (installed != null ? ActionState.Modify : ActionState.Install)
                    : requested == RequestState.Absent && installed != null ? ActionState.Uninstall : ActionState.None;
                this.plannedExecution[packageId] = execute;
                this.plannedLocalFeatures[packageId] = localFeatures;
                this.Application.OnPlanPackageComplete(packageId, 0, installed != null ? PackageState.Present : PackageState.Absent,
                    requested, execute, ActionState.None);
            }

            this.Application.OnPlanComplete(0);
        }

        /// <summary>
        /// Executes the planned packages and writes the new state once all have run. A cancel
        /// leaves the state as it was.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            List<string> executing = this.plannedExecution.Where(plan => plan.Value != ActionState.None).Select(plan => plan.Key).ToList();
            XElement applied = new XElement(this.state);
            int status = 0;
            try
            {
                Continue(this.Application.OnApplyBegin());
                Continue(this.Application.OnExecuteBegin(executing.Count));
                for (int i = 0; i < executing.Count; i++)
                {
                    string packageId = executing[i];
                    Continue(this.Application.OnExecutePackageBegin(packageId, true));
                    // Progress comes in two fixed steps per package, where Burn reports real
                    // progress; overall is (100 * i + percent) / count, so with 2 packages the
                    // second at 50 gives (100 + 50) / 2 = 75.
                    for (int percent = 50; percent <= 100; percent += 50)
                    {
                        Continue(this.Application.OnExecuteProgress(packageId, percent, (100 * i + percent) / executing.Count));
                    }

                    applied.Elements("Package").Where(package => Id(package) == packageId).Remove();
                    if (this.plannedExecution[packageId] != ActionState.Uninstall)
                    {
                        applied.Add(new XElement("Package", new XAttribute("Id", packageId),
                            this.plannedLocalFeatures[packageId].Select(featureId => new XElement("Feature", new XAttribute("Id", featureId)))));
                    }

                    // Restart is always None here, so the finished page never shows reboot text
                    // under this stub; Burn reports the restart that packages ask for.
                    this.Application.OnExecutePackageComplete(packageId, 0, ApplyRestart.None, 0);
                }

                bool registered = this.plannedAction != LaunchAction.Uninstall;
                applied.SetAttributeValue("BundleId", registered ? this.bundleId : null);
                applied.SetAttributeValue("BundleVersion", registered ? this.version.ToString() : null);
                applied.Save(this.statePath);
                this.state = applied;
            }
            catch (OperationCanceledException)
            {
                status = ErrorCancelled;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                status = e.HResult;
                this.Application.OnError(ErrorType.Apply, null, status, e.Message, 0, 0, new string[0], 0);
            }

            this.Application.OnExecuteComplete(status);
            this.Application.OnApplyComplete(status, ApplyRestart.None);
        }

        private static void Continue(Result result)
        {
            if (result == Result.Cancel)
                throw new OperationCanceledException();
        }

        private XElement InstalledPackage(string packageId)
        {
            return this.state.Elements("Package").FirstOrDefault(package => Id(package) == packageId);
        }

        private IEnumerable<XElement> FeaturesOf(string packageId)
        {
            return this.features.Where(feature => (string)feature.Attribute("Package") == packageId);
        }

        private static bool IsInstalled(XElement installedPackage, string featureId)
        {
            return installedPackage != null && installedPackage.Elements("Feature").Any(feature => Id(feature) == featureId);
        }

        private static string Id(XElement element)
        {
            return (string)element.Attribute("Id") ?? (string)element.Attribute("Package");
        }
        #endregion

        #region Not used by this bootstrapper application
        /// <summary>
        /// Each of these throws NotSupportedException here, while Burn implements them; an
        /// application call to one ends in that exception.
        /// </summary>
        public void CloseSplashScreen() { throw new NotSupportedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotSupportedException(); }
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotSupportedException(); }
        public void GetPackageCount(out int pcPackages) { throw new NotSupportedException(); }
        public int GetVariableNumeric(string wzVariable, out long pllValue) { throw new NotSupportedException(); }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotSupportedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotSupportedException(); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotSupportedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotSupportedException(); }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotSupportedException(); }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotSupportedException(); }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotSupportedException(); }
        public void SetVariableNumeric(string wzVariable, long llValue) { throw new NotSupportedException(); }
        public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotSupportedException(); }
        #endregion
    }
}
