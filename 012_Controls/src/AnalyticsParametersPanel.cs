/*
 * Shows analytics parameters for the selected node in a read-only grid table. BuildControl creates
 * or reuses the table and sets its document, resource type, tool and group filters from where the
 * first node sits in the tree. Commit then loads rows from that node's database. Paging, date
 * range and sort order are copied to the static SavedState before the table is cleared or
 * disposed, and OnDeactivate writes them back, so every instance shares them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Aladdin.HASP.Envelope;
using BDConfigTepl;
using PlatformTools.ext;
using ReportGenetrator;

[EnvelopeMethodProtectionAttributes(Protect = true)]
sealed partial class AnalyticsParametersPanel : NodeEditorBase
    {
        /// <summary>
        /// Reused when the host passes it back to BuildControl; OnRelease disposes it and sets it
        /// to null.
        /// </summary>
        private AnalyticsParametersTable panel;
        /// <summary>
        /// Set by BuildControl and read by Commit; OnDeactivate clears it so a repeat call does
        /// nothing.
        /// </summary>
        private NodeConfig[] selectedNodes;

        public AnalyticsParametersPanel():base(Ks.s76b0343a3632defdf86b4cf3, Resources2.GetBitmap36()) 
        {
        }

        private void SaveState() 
        {
      	    if (panel == null || !panel.IsLoaded())
                return;
            // int.MinValue, DateTime.MinValue and DateTime.MaxValue mark unset values, which leave
            // SavedState as it was; the sort order is always copied.
            if (panel.GetPageIndex() != int.MinValue)
                SavedState.SavedPageIndex = panel.GetPageIndex();
            if (panel.GetPageSize() != int.MinValue)
                SavedState.SavedPageSize = panel.GetPageSize();
            if (panel.GetFromDate() != DateTime.MinValue)
                SavedState.SavedFromDate = panel.GetFromDate();
            if (panel.GetToDate() != DateTime.MaxValue)
                SavedState.SavedToDate = panel.GetToDate();
            SavedState.SavedSortOrder = panel.GetSortOrder();

            panel.ClearRows();
      	}

    public override bool IsReadOnlyView() 
    { 
    	return true; 
    }

    public override bool UsesGridLayout() 
    { 
    	return true; 
    }


        /// <summary>
        /// Reuses a passed AnalyticsParametersTable panel after saving its state; otherwise makes one bound to the
        /// analytics dictionary of the first node's database, which may be null.
        /// </summary>
        public override Control BuildControl(Control existingControl, ViewContext context, NodeConfig[] nodes) 
        {
      	    panel = existingControl as AnalyticsParametersTable;
      	    if (panel == null)
            {
                // Stays null when no database node or dictionaries exist, and the table is then
                // built with null.
                AnalyticsParametersNode analyticsParametersNode = null;

                BDNode bDNode = Utils.Navigator.FindBDNode(nodes[0]);
                if (bDNode != null && bDNode.Dictionaries != null)
            		analyticsParametersNode = bDNode.Dictionaries.AnalyticsParameters;

                panel = new AnalyticsParametersTable(analyticsParametersNode)
                {
                    Dock = DockStyle.Fill
                };
      	    }
      	    else 
      		SaveState();
      	    selectedNodes = nodes;
      	    // Filters are reset first so the previous selection does not carry over; node types
      	    // outside the switch keep -1 and a null group type.
      	    panel.SetDocumentId(-1);
      	    panel.SetResourceTypeId(-1);
      	    panel.SetToolId(-1);
      	    panel.SetGroupType(default(string)); 
      	    panel.SetShowLocked(nodes[0].SubLocked);
            // The document id comes from the ancestor at document level: the node itself, its
            // parent for a resource, its grandparent for a group, its great-grandparent for a
            // tool.
            switch (nodes[0].typ)
            {
                case NodeConfig.TypeNodeConfig.DocNode:
                    panel.SetDocumentId(nodes[0].id);
                    break;
                case NodeConfig.TypeNodeConfig.ResourceNode:
                    panel.SetDocumentId(nodes[0].ParentNode.id);
                    panel.SetResourceTypeId(((BDConfigTepl.Assessment.Resource)nodes[0]).Type.id);
                    break;
                case NodeConfig.TypeNodeConfig.ResourceGroupNode:
                    panel.SetGroupType(((BDConfigTepl.Assessment.ResourceGroup)nodes[0]).Type.DisplayName);
                    panel.SetDocumentId(nodes[0].ParentNode.ParentNode.id);
                    panel.SetResourceTypeId(((BDConfigTepl.Assessment.Resource)nodes[0].ParentNode).Type.id);
                    break;
                case NodeConfig.TypeNodeConfig.ToolNode:
                    panel.SetDocumentId(nodes[0].ParentNode.ParentNode.ParentNode.id);
                    panel.SetResourceTypeId(((BDConfigTepl.Assessment.Resource)nodes[0].ParentNode.ParentNode).Type.id);
                    panel.SetToolId(nodes[0].id);
                    break;
            }

            return panel;
        }

        public override void Commit() 
        {
      	    if (panel == null)
              	return;
      	    // selectedNodes[0] needs a prior BuildControl; a missing database node passes a null
      	    // connection, and a false result from LoadValues shows the error dialog.
      	    CommonMethod.SetupAccuracy(LayoutHelper.GetAnalyticsAccuracy());

      	    if (panel.LoadValues(Utils.Navigator.FindBDNode(selectedNodes[0])?.BdIndo.ConnectBase, LayoutHelper.GetAnalyticsLoadAll()))
            	return;
      	    GuiHelper.ShowDialog(Ks.s09151fa73c3ec194647c7efd, true);
        }


      public override void OnDeactivate() 
      {
  	      if (panel == null || selectedNodes == null)
  		        return;

	      selectedNodes = null;
   	    // Page index and size are always applied; dates and sort order only when they were saved.
   	    panel.ResetDefaults();
   	    panel.SetPageIndex(SavedState.SavedPageIndex);
   	    panel.SetPageSize(SavedState.SavedPageSize);
   	    if (SavedState.SavedFromDate.HasValue)
   		      panel.SetFromDate(SavedState.SavedFromDate.Value);
   	    if (SavedState.SavedToDate.HasValue)
   		      panel.SetToDate(SavedState.SavedToDate.Value);
   	    if (SavedState.SavedSortOrder.HasValue)
   	  	    panel.SetSortOrder(SavedState.SavedSortOrder.Value);
   	    panel.Reload(false);
      }
      public override void OnRelease() 
      {
  	      if (panel == null)
  		        return;

  	      LoadingForm.Show(Program.GetMainForm(), WaitForCompletion, Ks.s4d82c603eed07eb1e7bb5f54, Ks.s3996a38a68bf6c9ada3927cf);
   	    // Saved before Dispose, since SaveState needs the table to still be loaded.
   	    SaveState();
   	    panel.Dispose();
	      panel = null;
      }
      private void WaitForCompletion()
        {
      	    // Polls every 100 ms until IsBusy turns false.
      	    while (panel.IsBusy())
              	ProcessHelper.Sleep(100);
        }


    internal static partial class SavedState
    { 
       internal static int SavedPageIndex;  
       internal static int SavedPageSize;  
       internal static DateTime? SavedFromDate;  
       internal static DateTime? SavedToDate;  
       internal static int? SavedSortOrder;  
      
     /// <summary>
     /// Runs SetDefaults once, before any saved field is first used.
     /// </summary>
     static SavedState()
       { 
	      SetDefaults(); 
       } 
    } 
}
