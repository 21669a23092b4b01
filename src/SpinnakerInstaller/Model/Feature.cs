/*
 * Holds one installable feature of a package: its parent package id, name, title, description,
 * size, and current and requested install states, all readable and writable through plain
 * properties.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Xml.Linq;

namespace SpinnakerInstaller.Model
{
    public class Feature
    {
        private string parentPkgId;
        private string name;
        private string title;
        private string description;

        private uint size;
        private FeatureState currentState;
        private FeatureState requestedState;

        public string ParentPkgId
        {
            get { return this.parentPkgId; }
            set { this.parentPkgId = value; }
        }
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public uint Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        public FeatureState CurrentState
        {
            get { return this.currentState; }
            set { this.currentState = value; }
        }

        public FeatureState RequestedState
        {
            get { return this.requestedState; }
            set { this.requestedState = value; }
        }

        /// <summary>
        /// Sets only the package id. The other strings stay null, Size stays 0, and both states
        /// hold the enum's zero value.
        /// </summary>
        public Feature(string parentPkgId)
        {
            this.parentPkgId = parentPkgId;
        }

        /// <summary>
        /// Reads the Package, Feature, Title, Description and Size attributes. A missing attribute
        /// makes Attribute return null, so .Value throws NullReferenceException. Convert.ToUInt32
        /// throws when Size is not a number that fits a uint.
        /// </summary>
        public Feature(XElement element)
        {
            this.parentPkgId = element.Attribute("Package").Value;

            this.name = element.Attribute("Feature").Value;

            this.title = element.Attribute("Title").Value;
            this.description = element.Attribute("Description").Value;

            this.size = Convert.ToUInt32(element.Attribute("Size").Value);

            // A feature read from XML starts Absent with an Unknown request until the caller sets
            // its states.
            this.currentState = FeatureState.Absent;
            this.requestedState = FeatureState.Unknown;
        }
    }
}
