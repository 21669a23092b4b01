/*
 * Builds and drives the checkbox tree of installable features. InitTree constructs a fixed
 * hierarchy and links each node to its parent. The IsChecked and IsExpanded setters cascade a
 * change down to the children, and a changed checkbox also makes each ancestor recompute to true,
 * false or null, where null means mixed. The static helpers walk a tree recursively to turn
 * checked nodes into a list of feature names (GetTree), restore checks from such a list (SetTree,
 * SetTreeItem), clear them, or apply a preset. SetTree reads a static ignore list that only
 * InitTree creates, so InitTree must run first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SpinnakerInstaller.Model
{
   public class FeatureTreeModel : INotifyPropertyChanged
    {
        #region Const
        /// <summary>
        /// FeatureName is the key exchanged with the name lists in GetTree and SetTree, while Name
        /// is the label shown to the user. The root uses this same text for both.
        /// </summary>
        public const string Feature_TopLevel_Name = "Spinnaker SDK Feature List";

        public const string Feature_Documentation = "Documentation";
        public const string Feature_APIDocs = "APIDocs";
       
        public const string Feature_DriversHeading = "DriversHeading";
        public const string Feature_USBDrivers = "USBDrivers";
        public const string Feature_USBDriversLegacy = "USBDriversLegacy";
        public const string Feature_PGRLWFDrivers = "PGRLWFDrivers";

        public const string Feature_VisualStudioHeading = "VisualStudioHeading";

        // BootstrapperApplicationData.xml featureNames
        public const string Feature_VisualStudio2015 = "Visual Studio 2015";

        public const string Feature_Runtimes2015 = "Runtimes_v140";
        public const string Feature_VCRedist2015 = "VCRedist_v140";
        public const string Feature_GenTL2015 = "GenTL_v140";
        public const string Feature_SpinView2015 = "SpinView_v140";
        public const string Feature_Utilities2015 = "Utilities_v140";

        public const string Feature_DevelopmentFiles2015 = "SourceCode_v140";
        public const string Feature_CSharpSrc2015 = "CSharpSrc_v140";
        public const string Feature_CPPSrc2015 = "CPPSrc_v140";
        public const string Feature_CSrc2015 = "CSrc_v140";
        public const string Feature_VBSrc2015 = "VBSrc_v140";
        public const string Feature_SpinVideo2015 = "SpinVideo_v140";

        /// <summary>
        /// This heading is nested under Visual Studio 2015, not placed directly under the root.
        /// </summary>
        public const string Feature_ThirdPartyHeading2015 = "ThirdParty_2015";
        public const string Feature_AIK2015 = "SpinnakerAIK_v140";
        public const string Feature_DirectShow2015 = "SpinDirectShow_v140";

        #endregion
        /// <summary>
        /// Set only by Initialize. While it is null, checkbox changes on this node do not propagate
        /// upward.
        /// </summary>
        private FeatureTreeModel _parent;
        /// <summary>
        /// Null means this node's children disagree (mixed state).
        /// </summary>
        private bool? _isChecked = false;
        private bool? _isExpanded = false;
        /// <summary>
        /// Static, so every tree shares it, and each InitTree call replaces it. SetTree never
        /// force-checks a parent whose FeatureName is in this list.
        /// </summary>
        private static List<string> featureIgnoreList;

        /// <summary>
        /// Stores the initial check and expand values directly, without cascading or notifying. A
        /// parent's stored value therefore need not match its children until a setter runs; for
        /// example, Drivers starts true while its GigE child starts false.
        /// </summary>
        private FeatureTreeModel(string name, string featureName, bool isChecked, bool isExpanded)
        {
            this.Name = name;
            this.FeatureName = featureName;
            this.Children = new List<FeatureTreeModel> ();
            this._isChecked = isChecked;
            this._isExpanded = isExpanded;
        }
        
        #region Properties
        public string Name { get; private set; }
        public string FeatureName { get; private set; }
        public List<FeatureTreeModel> Children { get; private set; }
        public bool IsInitiallySelected { get; private set; }

        // Checkbox
        public bool? IsChecked
        {
            get { return this._isChecked; }
            // Public writes cascade down to the whole subtree and then up through the ancestors.
            set { this.SetIsChecked(value, true, true); }
        }
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Equal values, including null == null, end here. There is then no cascade, no parent
            // recompute and no PropertyChanged, which also ends the recursion.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // Only a definite true or false is pushed to the subtree. Children recurse with
            // updateParent false, so this node is not re-verified once per child.
            if (updateChildren && _isChecked.HasValue)
                this.Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));
 
            // Once the subtree is settled, a single upward recompute runs. It climbs further only
            // while an ancestor's derived value actually changes.
            if (updateParent && _parent != null)
                _parent.VerifyCheckedState();

            this.NotifyPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Derives this node's state from its direct children: the first child's value if all of
        /// them agree, otherwise null. For example, Drivers with GigE true, USB false and Legacy
        /// true gives null, and all three true gives true. It is called only from a child, so
        /// Children is non-empty here.
        /// </summary>
        private void VerifyCheckedState()
        {
            bool? state = null;
            for (int i = 0; i < this.Children.Count; i++)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // updateChildren is false so that a derived value never overwrites the children it
            // came from. updateParent is true so the change can climb to the root.
            this.SetIsChecked(state, false, true);
        }
        // End Checkbox

        // Expander
        public bool? IsExpanded
        {
            get { return this._isExpanded; }
            // Expansion cascades to the whole subtree but never changes any ancestor.
            set { this.SetIsExpanded(value, true, true); }    
        }

        private void SetIsExpanded(bool? value, bool updateChildren, bool updateParent)
        {
            // Unchanged values return early, so setting an already expanded node does not
            // re-expand its descendants.
            if (value == _isExpanded)
                return;

            _isExpanded = value;

            if(updateChildren && _isExpanded.HasValue)
                this.Children.ForEach(c => c.SetIsExpanded(_isExpanded, true, false));
          
            this.NotifyPropertyChanged("IsExpanded"); 
        }
        // End Expander

        /// <summary>
        ///  Links every node of the tree to its parent.
        ///  Call this on the root to initialize the Tree
        /// </summary>
        private void Initialize()
        {
            // Must run after the whole tree is built. Children added later have no parent link and
            // will not update their ancestors.
            foreach (FeatureTreeModel child in this.Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Returns a list holding the single root. The root has three children: Documentation (API
        /// Documentation), Drivers (GigE, USB, USB Legacy) and Visual Studio Version. Visual Studio
        /// Version has one child, Visual Studio 2015, which holds Runtime Files, Utilities,
        /// SpinView, SpinVideo, four source nodes and a Third Party heading (SpinnakerAIK,
        /// SpinnakerDirectShow).
        /// </summary>
        public static List<FeatureTreeModel> InitTree()
        {
            List<FeatureTreeModel> RootNodes;
            RootNodes = new List<FeatureTreeModel>();

            //
            // Construct Model
            //
            FeatureTreeModel root;
            
            {
                root = new FeatureTreeModel(
                    name: "Spinnaker SDK Feature List",
                    featureName: Feature_TopLevel_Name,
                    isChecked: true,
                    isExpanded: true);
                
                // Only the top level, Documentation, Drivers and the Visual Studio heading go in
                // the ignore list. Visual Studio 2015 and ThirdParty_2015 are not in it, so
                // SetTree checks them when they are listed.
                featureIgnoreList = new List<string>();
                featureIgnoreList.Add(Feature_TopLevel_Name);

                RootNodes.Add(root);
            }

            FeatureTreeModel level;
            
            #region Documentation
            level = new FeatureTreeModel(
                    name: "Documentation",
                    featureName: Feature_Documentation,
                    isChecked: true,
                    isExpanded: false);

            // Ignored headings are never force-checked by SetTree, so their state comes only from
            // their children.
            featureIgnoreList.Add(Feature_Documentation);

            root.Children.Add(level);

            level.Children.Add(
                new FeatureTreeModel(
                    name: "API Documentation",
                    featureName: Feature_APIDocs,
                    isChecked: true,
                    isExpanded: false));
            #endregion
           
            #region Drivers
            FeatureTreeModel parentDrivers;
            parentDrivers = new FeatureTreeModel(
                name: "Drivers",
                featureName: Feature_DriversHeading,
                isChecked: true,
                isExpanded: false);

            featureIgnoreList.Add(Feature_DriversHeading);
            root.Children.Add(parentDrivers);

            parentDrivers.Children.Add(
                new FeatureTreeModel(
                 name: "GigE Driver",
                    featureName: Feature_PGRLWFDrivers,
                    isChecked: false,
                    isExpanded: false));

            parentDrivers.Children.Add(
                new FeatureTreeModel(
                    name: "USB Driver",
                    featureName: Feature_USBDrivers,
                    isChecked: true,
                    isExpanded: false));

            parentDrivers.Children.Add(
                  new FeatureTreeModel(
                  name: "USB Driver Legacy",
                  featureName: Feature_USBDriversLegacy,
                  isChecked: true,
                  isExpanded: false));

            #endregion

            #region VisualStudio
            FeatureTreeModel parentVSFeatures;
            parentVSFeatures = new FeatureTreeModel(
                name: "Visual Studio Version",
                featureName: Feature_VisualStudioHeading,
                isChecked: false,
                isExpanded: false);

            featureIgnoreList.Add(Feature_VisualStudioHeading);

                FeatureTreeModel levelVS;

                #region v140
                levelVS = new FeatureTreeModel(
                       name: Feature_VisualStudio2015,
                       featureName: Feature_VisualStudio2015,
                       isChecked: false,
                       isExpanded: false);

                    // Start ThirdParty
                    FeatureTreeModel parentThirdParty;
                    parentThirdParty = new FeatureTreeModel(
                        name: "Third Party",
                        featureName: Feature_ThirdPartyHeading2015,
                        isChecked: false,
                        isExpanded: false);
                    
                        // Built before the other Visual Studio 2015 children but attached only at
                        // the end, which makes Third Party the last child in display and traversal
                        // order.
                        parentThirdParty.Children.Add(
                            new FeatureTreeModel(
                                name: "SpinnakerAIK",
                                featureName: Feature_AIK2015,
                                isChecked: false,
                                isExpanded: false));

                        parentThirdParty.Children.Add(
                            new FeatureTreeModel(
                                       name: "SpinnakerDirectShow",
                                       featureName: Feature_DirectShow2015,
                                       isChecked: false,
                                       isExpanded: false));   
                    //End ThirdParty

                    levelVS.Children.Add(
                        new FeatureTreeModel(
                            name: "Runtime Files",
                            featureName: Feature_Runtimes2015,
                            isChecked: false,
                            isExpanded: false));

                  levelVS.Children.Add(
                      new FeatureTreeModel(
                          name: "Utilities",
                          featureName: Feature_Utilities2015,
                          isChecked: false,
                          isExpanded: false));

                    levelVS.Children.Add(
                        new FeatureTreeModel(
                            name: "SpinView",
                            featureName: Feature_SpinView2015,
                            isChecked: false,
                            isExpanded: false));

                    levelVS.Children.Add(
                        new FeatureTreeModel(
                            name: "SpinVideo",
                            featureName: Feature_SpinVideo2015,
                            isChecked: false,
                            isExpanded: false));

                levelVS.Children.Add(
                    new FeatureTreeModel(
                        name: "C# Source",
                        featureName: Feature_CSharpSrc2015,
                        isChecked: false,
                        isExpanded: false));
                
                levelVS.Children.Add(
                    new FeatureTreeModel(
                        name: "C++ Source",
                        featureName: Feature_CPPSrc2015,
                        isChecked: false,
                        isExpanded: false));

                levelVS.Children.Add(
                    new FeatureTreeModel(
                        name: "C Source",
                        featureName: Feature_CSrc2015,
                        isChecked: false,
                        isExpanded: false));

                levelVS.Children.Add(
                    new FeatureTreeModel(
                        name: "VB Source",
                        featureName: Feature_VBSrc2015,
                        isChecked: false,
                        isExpanded: false));

                // Added after the source nodes, so Third Party is the last child of Visual Studio
                // 2015.
                levelVS.Children.Add(parentThirdParty);
                parentVSFeatures.Children.Add(levelVS);
                #endregion
            root.Children.Add(parentVSFeatures);
            #endregion


            // Links parents only once every node exists. No check states are recomputed here, so
            // the constructor values stand as given.
            root.Initialize();

            return RootNodes;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Updates featureNames list with selected features from tree
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="featureNames"></param>
        public static void GetTree(FeatureTreeModel tree, List<string> featureNames)
        {
            // Get child values
            if (tree.Children.Count == 0)
            {
                // Leaves are listed only when definitely true; false and null are skipped.
                if (tree.IsChecked == true)
                {
                    featureNames.Add(tree.FeatureName);
                }
            }
            else
            {
                // Post-order: children are collected before their parent. A fully checked Drivers
                // heading therefore yields PGRLWFDrivers, USBDrivers, USBDriversLegacy, then
                // DriversHeading.
                foreach (var x in tree.Children)
                {
                    GetTree(x, featureNames);
                }

                // A parent is listed only when its state is true. A mixed (null) parent is left
                // out, while its checked leaves are still listed above.
                if (tree.IsChecked == true)
                {
                    featureNames.Add(tree.FeatureName);
                }
            }
        }

        /// <summary>
        ///  Sets tree model selections from list
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="featureNames"></param>
        public static void SetTree(FeatureTreeModel tree, List<string> featureNames)
        {
            // Leaves are set from the list through the public setter. Each leaf whose value
            // changes makes its ancestors recompute.
            if (tree.Children.Count == 0)
            {
                // List.Contains matches names exactly and case-sensitively. For example, on a tree
                // fresh from InitTree, the list [USBDrivers] leaves GigE and USB Legacy false and
                // USB true, so Drivers ends null.
                tree.IsChecked = featureNames.Contains(tree.FeatureName);
            }
            else
            {
                // Children are restored first, so a listed parent's cascade, applied afterwards,
                // is not overwritten by them.
                foreach (FeatureTreeModel child in tree.Children)
                {
                    SetTree(child, featureNames);
                }

                
                // Ignored headings, and parents that are not listed, keep the state derived from
                // their children, so a partly checked parent (left out by GetTree) keeps its
                // listed leaves. Any other listed parent is checked after its children, which
                // checks its whole subtree.
                if (!featureIgnoreList.Contains( tree.FeatureName) && featureNames.Contains(tree.FeatureName))
                {
                    // For example, listing Visual Studio 2015 checks all eleven of its
                    // descendants, whether or not they are listed.
                    tree.IsChecked = true;
                }
            }
        }
 
        /// <summary>
        /// Sets FeatureTreeModel's item "isChecked" property if it is a feature to be installed
        /// Will take precedent over default exclusions.
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="featureName"></param>
        public static void SetTreeItem(FeatureTreeModel tree, string featureName)
        {
            // Sets nodes to true only and never sets any node false. Calling it once per name
            // therefore adds to the current selection.
            if (tree.Children.Count == 0)
            {
                // String.Equals here is ordinal and case-sensitive.
                if (tree.FeatureName.Equals(featureName))
                {
                    tree.IsChecked = true;
                }
            }
            else
            {
                // The whole tree is walked without stopping at the first match, so every node with
                // that FeatureName is checked.
                foreach (FeatureTreeModel child in tree.Children)
                {
                    SetTreeItem(child, featureName);
                }

                if (tree.FeatureName.Equals(featureName) )
                {
                    // A matching parent checks its entire subtree. A leaf match checks one node
                    // and lets its ancestors recompute.
                    tree.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Clears the FeatureTreeModel's item "isChecked" property
        /// </summary>
        /// <param name="tree"></param>
        public static void ClearTreeSelections(FeatureTreeModel tree)
        {
            if (tree.Children.Count == 0)
            {
                // Leaves go through the public setter, so ancestors recompute as each leaf
                // changes.
                tree.IsChecked = false;
            }
            else
            {
                foreach (FeatureTreeModel child in tree.Children)
                {
                    ClearTreeSelections(child);
                }
                // The explicit false also covers a parent whose stored value did not come from its
                // children, such as one set by the constructor. In that case no child changed, so
                // no recompute reached it.
                tree.IsChecked = false;
            }

        }

        /// <summary>
        /// Sets Tree items based on hard-coded user profile values presented to the user.
        /// </summary>
        /// <param name="isUserProfileDeveloper"></param>
        /// <param name="tree"></param>
        public static void SetUserProfileTreeSelection(bool isUserProfileDeveloper, FeatureTreeModel tree)
        {
            // An assignment cascades only when the value differs from the stored one, so these
            // root lines may do nothing. Every branch below is therefore set explicitly.
            tree.IsExpanded = true;
            tree.IsChecked = true;

            // Only the root's direct children are matched against Documentation, Drivers and the
            // Visual Studio heading. Any other child is unchecked and collapsed.
            foreach (var child in tree.Children)
            {
                if (child.FeatureName.Equals(Feature_Documentation))
                {
                    child.IsChecked = true;
                    child.IsExpanded = false;
                }
                else if (child.FeatureName.Equals(Feature_DriversHeading))
                {
                    child.IsChecked = true;
                    // Expanding Drivers cascades to its leaves, which have no children of their
                    // own.
                    child.IsExpanded = true;
                    foreach (var x in child.Children)
                    {

                        x.IsExpanded = true;
                        if (x.FeatureName.Equals(Feature_USBDrivers)
                            || x.FeatureName.Equals(Feature_PGRLWFDrivers)
                            || x.FeatureName.Equals(Feature_USBDriversLegacy))
                        {
                            x.IsChecked = true;
                        }
                        else
                        {
                            x.IsChecked = false;
                        }
                    }
                }
                else if (child.FeatureName.Equals(Feature_VisualStudioHeading))
                {
                    // Expanding the heading cascades expansion through Visual Studio 2015 and
                    // Third Party when it changes the stored value.
                    child.IsExpanded = true;
                    // Unchecking the heading first clears the whole Visual Studio subtree before
                    // Visual Studio 2015 is rechecked below.
                    child.IsChecked = false;
                    foreach (var x in child.Children)
                    {
                        if (x.FeatureName.Equals(Feature_VisualStudio2015))
                        {
                            // Checking Visual Studio 2015 cascades true to all of its children,
                            // and its heading recomputes to true. The loop below then overrides
                            // some children, so the order of these steps matters.
                            x.IsChecked = true;
                            x.IsExpanded = true;

                            foreach (var y in x.Children)
                            {
                                if (y.FeatureName.Equals(Feature_Runtimes2015) || 
                                    y.FeatureName.Equals(Feature_Utilities2015) || 
                                    y.FeatureName.Equals(Feature_SpinView2015) || 
                                    y.FeatureName.Equals(Feature_SpinVideo2015)  )
                                {
                                    y.IsChecked = true;
                                }
                                else if (y.FeatureName.Equals(Feature_ThirdPartyHeading2015) ||
                                    y.FeatureName.Equals(Feature_VBSrc2015) ||
                                    y.FeatureName.Equals(Feature_CSrc2015))
                                {
                                    // Once any child becomes false, Visual Studio 2015, its
                                    // heading and the root recompute to null, so the preset leaves
                                    // them mixed.
                                    y.IsChecked = false;
                                }
                                else
                                {
                                    // In the tree InitTree builds, only C# Source and C++ Source
                                    // reach this branch, so they follow the developer flag.
                                    y.IsChecked = isUserProfileDeveloper;
                                }
                            }
                        }
                        else
                        {
                            x.IsChecked = false;
                            x.IsExpanded = false;
                        }
                    }

                }
                else
                {
                    child.IsChecked = false;
                    child.IsExpanded = false;
                }
            }
        }
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Because both setters return early on equal values, this fires only after a value
        /// actually changes, passing the property name for binding.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
