/*
 * Abstract base for node editor pages. Subclasses build or reuse a control for the selected nodes
 * and commit it, may react to deactivation and release, and carry a tab state set by the caller.
 */
using System.Drawing;
using System.Windows.Forms;
using Aladdin.HASP.Envelope;
using BDConfigTepl;
using ConfigRep;
using DeviceWork;
using ReaderTepl;
using ReaderTepl.Dictionaries;
using ReportGenetrator;

abstract public class NodeEditorBase : ConfigPageBase
        {
            private TabState tabState;

            abstract public Control BuildControl(Control existingControl, ViewContext context, NodeConfig[] nodes);
            abstract public void Commit();

            virtual public void OnDeactivate() 
            {
      	    }
            virtual public void OnRelease() 
            {
      	    }

            protected NodeEditorBase(string title, Image image) : base(title, image) 
            {
      	    }


            public TabState GetTabState()
            {
                return tabState;
            }
            public void SetTabState(TabState value)
            {
                tabState = value;
            }
                
            /// <summary>
            /// True only for the exact same runtime type; a subclass does not match, and a null
            /// argument throws.
            /// </summary>
            static public bool IsSameKind(NodeEditorBase first, NodeEditorBase second) 
            {
      	        return first.GetType() == second.GetType();
            }
        }
