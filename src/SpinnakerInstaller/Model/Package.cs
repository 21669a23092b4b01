/*
 * Holds one bootstrapper package: its id, display name, installed size, current and requested
 * states, and the features that belong to it.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Xml.Linq;
using System.Collections.Generic;

namespace SpinnakerInstaller.Model
{
    public class Package
    {
        private string id;
        private PackageState currentState;
        private RequestState requestedState;
        private List<Feature> featureList;

        public string Name { get; private set; }
        private string Description { get; set; }
        private Version Version { get; set; }
        private uint InstalledSize { get; set; }

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Get-only, but the list itself can be modified. Both constructors create it, so it is
        /// never null, and callers add features to it directly.
        /// </summary>
        public List<Feature> FeatureList
        {
            get { return this.featureList; }
        }

        public PackageState CurrentState
        {
            get { return this.currentState; }
            set { this.currentState = value; }
        }

        public RequestState RequestedState
        {
            get { return this.requestedState; }
            set { this.requestedState = value; }
        }

        /// <summary>
        /// Creates only the feature list. Id and Name stay null, and both states keep their zero
        /// values.
        /// </summary>
        public Package()
        {
            this.featureList = new List<Feature>();
        }

        /// <summary>
        /// Reads the Package, DisplayName and InstalledSize attributes; a missing attribute throws
        /// NullReferenceException. The package starts Absent with no requested change (None).
        /// </summary>
        public Package(XElement element)
        {
            this.id = element.Attribute("Package").Value;
            this.Name = element.Attribute("DisplayName").Value;
            this.InstalledSize = Convert.ToUInt32(element.Attribute("InstalledSize").Value);
 
            this.currentState = PackageState.Absent;
            this.requestedState = RequestState.None;

            this.featureList = new List<Feature>();
        }
    }
}
