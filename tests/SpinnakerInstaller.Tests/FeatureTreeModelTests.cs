/*
 * Tests the feature tree's three-state check logic and how a selection converts to and from a flat
 * list of feature names. Each test starts from the first root that InitTree returns and finds
 * nodes by a depth-first name search through Session.Find. It reads the selection back by letting
 * GetTree fill a fresh list. xUnit creates a new class instance for every test, so InitTree runs
 * again for each one.
 */
using System.Collections.Generic;
using SpinnakerInstaller.Model;
using Xunit;

namespace SpinnakerInstaller.Tests
{
    public class FeatureTreeModelTests
    {
        private readonly FeatureTreeModel root = FeatureTreeModel.InitTree()[0];

        private FeatureTreeModel Node(string featureName)
        {
            // Find returns null when no node has the name, so a misspelled constant surfaces as a
            // NullReferenceException at the assertion, not as a clear failure.
            return Session.Find(this.root, featureName);
        }

        private List<string> Checked()
        {
            // A new list on every call keeps names from an earlier read out of the result, since
            // GetTree adds to the list it is given.
            List<string> featureNames = new List<string>();
            FeatureTreeModel.GetTree(this.root, featureNames);
            return featureNames;
        }

        [Fact]
        public void IsChecked_PropagatesDownAndDerivesTheParentsFromTheirChildren()
        {
            FeatureTreeModel drivers = this.Node(FeatureTreeModel.Feature_DriversHeading);
            // Unchecking and then checking the root pushes true down to every node, so the test
            // starts from a fully checked tree whatever InitTree left.
            this.root.IsChecked = false;
            this.root.IsChecked = true;

            this.Node(FeatureTreeModel.Feature_USBDrivers).IsChecked = false;
            // The sibling drivers stay checked, so the drivers heading becomes indeterminate
            // (null), and so does the root above it.
            Assert.Null(drivers.IsChecked);
            Assert.Null(this.root.IsChecked);

            this.Node(FeatureTreeModel.Feature_USBDrivers).IsChecked = true;
            Assert.True(drivers.IsChecked);

            // Assigning null to a parent leaves its children as they were: the PGRLWF leaf keeps
            // the true it had.
            drivers.IsChecked = null;
            Assert.True(this.Node(FeatureTreeModel.Feature_PGRLWFDrivers).IsChecked);

            // False does propagate down, yet the root stays null because branches outside the
            // drivers heading are still checked.
            drivers.IsChecked = false;
            Assert.False(this.Node(FeatureTreeModel.Feature_USBDriversLegacy).IsChecked);
            Assert.Null(this.root.IsChecked);
        }

        [Fact]
        public void GetTree_ListsCheckedLeavesAndParentsWhoseChildrenAreAllChecked()
        {
            FeatureTreeModel.ClearTreeSelections(this.root);
            this.Node(FeatureTreeModel.Feature_APIDocs).IsChecked = true;
            this.Node(FeatureTreeModel.Feature_USBDrivers).IsChecked = true;

            // Documentation is listed because checking APIDocs leaves all of its children checked,
            // while the drivers heading is left out because only one of its drivers is. The order,
            // with APIDocs before Documentation, shows that a parent is added after its children.
            Assert.Equal(new[] { FeatureTreeModel.Feature_APIDocs, FeatureTreeModel.Feature_Documentation, FeatureTreeModel.Feature_USBDrivers }, this.Checked());
        }

        [Fact]
        public void SetUserProfileTreeSelection_ChecksSourcesForDevelopersOnly()
        {
            string[] common =
            {
                FeatureTreeModel.Feature_APIDocs, FeatureTreeModel.Feature_PGRLWFDrivers, FeatureTreeModel.Feature_USBDrivers,
                FeatureTreeModel.Feature_USBDriversLegacy, FeatureTreeModel.Feature_Runtimes2015, FeatureTreeModel.Feature_Utilities2015,
                FeatureTreeModel.Feature_SpinView2015, FeatureTreeModel.Feature_SpinVideo2015,
            };
            string[] sources = { FeatureTreeModel.Feature_CSharpSrc2015, FeatureTreeModel.Feature_CPPSrc2015 };

            FeatureTreeModel.SetUserProfileTreeSelection(false, this.root);
            List<string> standardUser = this.Checked();
            // The standard-user list is read before the developer profile is applied, because both
            // profiles act on the same tree.
            FeatureTreeModel.SetUserProfileTreeSelection(true, this.root);
            List<string> developer = this.Checked();

            foreach (string feature in common)
            {
                Assert.Contains(feature, standardUser);
                Assert.Contains(feature, developer);
            }

            foreach (string feature in sources)
            {
                Assert.DoesNotContain(feature, standardUser);
                Assert.Contains(feature, developer);
            }

            // Even the developer profile leaves the C source and AIK nodes unchecked, so the
            // Visual Studio 2015 node ends up null, neither fully checked nor cleared.
            Assert.DoesNotContain(FeatureTreeModel.Feature_CSrc2015, developer);
            Assert.DoesNotContain(FeatureTreeModel.Feature_AIK2015, developer);
            Assert.Null(this.Node(FeatureTreeModel.Feature_VisualStudio2015).IsChecked);
        }

        [Fact]
        public void SetTree_RestoresAPartialSelectionSavedByGetTree()
        {
            FeatureTreeModel.SetUserProfileTreeSelection(true, this.root);
            List<string> saved = this.Checked();

            FeatureTreeModel.ClearTreeSelections(this.root);
            // The saved list mixes leaves with fully checked parents. Restoring it must give back
            // exactly the same list and must not turn the partly checked Visual Studio 2015 node
            // fully checked.
            FeatureTreeModel.SetTree(this.root, saved);

            Assert.Equal(saved, this.Checked());
            Assert.Null(this.Node(FeatureTreeModel.Feature_VisualStudio2015).IsChecked);
        }

        [Fact]
        public void SetTreeItem_ChecksTheNamedNodeAndKeepsTheOthers()
        {
            FeatureTreeModel.SetUserProfileTreeSelection(false, this.root);

            // SetTreeItem adds to the current selection and does not reset it. After the
            // standard-user profile, SpinView stays checked, C# source stays unchecked, and CSrc
            // becomes checked.
            FeatureTreeModel.SetTreeItem(this.root, FeatureTreeModel.Feature_CSrc2015);
            // Naming a heading is expected to check the nodes beneath it as well, which is why
            // DirectShow is asserted as checked.
            FeatureTreeModel.SetTreeItem(this.root, FeatureTreeModel.Feature_ThirdPartyHeading2015);

            Assert.True(this.Node(FeatureTreeModel.Feature_CSrc2015).IsChecked);
            Assert.True(this.Node(FeatureTreeModel.Feature_DirectShow2015).IsChecked);
            Assert.True(this.Node(FeatureTreeModel.Feature_SpinView2015).IsChecked);
            Assert.False(this.Node(FeatureTreeModel.Feature_CSharpSrc2015).IsChecked);
        }
    }
}
