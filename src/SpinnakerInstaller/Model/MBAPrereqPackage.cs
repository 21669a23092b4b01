/*
 * Keeps the PackageId attribute of a prerequisite package element; a missing attribute throws.
 */
using System;
using System.Xml.Linq;

namespace SpinnakerInstaller.Model
{
    public class MBAPrereqPackage
    {
        public string PackageId { get; set; }

        public MBAPrereqPackage(XElement element)
        {
            this.PackageId = element.Attribute("PackageId").Value;
        }

    }
}
