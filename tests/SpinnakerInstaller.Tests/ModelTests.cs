/*
 * Checks how the model reads and writes engine variables and how the bundle-data types parse their
 * XML elements. An undefined variable reads back as null. InstallDirectory is formatted through
 * the engine when read, while the engine keeps the raw text; the other variables come back
 * unformatted. Package, Feature and MBAPrereqPackage take their fields from attributes, start with
 * an Absent current state, and throw when an attribute is missing or a size is not a number.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SpinnakerInstaller.Model;
using Xunit;

namespace SpinnakerInstaller.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Variables_AreNullWhenUndefined_TheInstallDirectoryFormatted_AndTheOthersRaw()
        {
            BootstrapperApplicationModel model = new Session(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")).Model;

            Assert.Null(model.BundleKey);
            Assert.Null(model.InstallerType);
            Assert.Null(model.UninstallerDirectory);

            // Traced: the raw "[ProgramFiles64Folder]Cameras" reads back as C:\Program
            // Files\Cameras, while the engine's InstallFolder keeps the bracketed text, and the
            // same text stored as OperatingSystemName is returned unformatted.
            model.InstallDirectory = "[ProgramFiles64Folder]Cameras";
            model.OperatingSystemName = "[ProgramFiles64Folder]";
            Assert.Equal(@"C:\Program Files\Cameras", model.InstallDirectory);
            Assert.Equal("[ProgramFiles64Folder]Cameras", model.Engine.StringVariables["InstallFolder"]);
            Assert.Equal("[ProgramFiles64Folder]", model.OperatingSystemName);
            Assert.Equal("x64", model.InstallerPlatform);
        }

        [Fact]
        public void BundleData_IsReadFromTheEnginesAttributes_AndAMissingOneThrows()
        {
            XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            Package package = new Package(new XElement(ns + "WixPackageProperties",
                new XAttribute("Package", "SDK"), new XAttribute("DisplayName", "Spinnaker SDK"), new XAttribute("InstalledSize", "10")));
            Feature feature = new Feature(new XElement(ns + "WixPackageFeatureInfo", new XAttribute("Package", "SDK"),
                new XAttribute("Feature", "APIDocs"), new XAttribute("Title", "Docs"), new XAttribute("Description", "API"), new XAttribute("Size", "5")));

            Assert.Equal("SDK", package.Id);
            Assert.Equal("Spinnaker SDK", package.Name);
            Assert.Equal(PackageState.Absent, package.CurrentState);
            Assert.Equal("SDK", feature.ParentPkgId);
            Assert.Equal("APIDocs", feature.Name);
            // Size is parsed to an unsigned integer, hence the 5u.
            Assert.Equal(5u, feature.Size);
            Assert.Equal(FeatureState.Absent, feature.CurrentState);
            Assert.Equal("NetFx48Web", new MBAPrereqPackage(new XElement(ns + "WixMbaPrereqInformation", new XAttribute("PackageId", "NetFx48Web"))).PackageId);

            // A missing DisplayName or PackageId shows up as a NullReferenceException, while a
            // Size that is not a number fails in parsing with a FormatException.
            Assert.Throws<NullReferenceException>(() => new Package(new XElement(ns + "WixPackageProperties", new XAttribute("Package", "SDK"))));
            Assert.Throws<NullReferenceException>(() => new MBAPrereqPackage(new XElement(ns + "WixMbaPrereqInformation")));
            Assert.Throws<FormatException>(() => new Feature(new XElement(ns + "WixPackageFeatureInfo", new XAttribute("Package", "SDK"),
                new XAttribute("Feature", "APIDocs"), new XAttribute("Title", "Docs"), new XAttribute("Description", "API"), new XAttribute("Size", "large"))));
        }
    }
}
