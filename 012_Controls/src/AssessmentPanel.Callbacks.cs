using System;
using System.Windows.Forms;
using BDConfigTepl;
using PlatformTools.ext;
using ReaderTepl;

internal sealed partial class AssessmentPanel
{
    /// <summary>
    /// Shows on the pane button whether the connections pane is open or collapsed.
    /// </summary>
    private void UpdateLayoutActiveForm()
    {
        bool visible = tableConnects.Height > 0;
        bActiveForm.Tag = visible ? (object)1 : null;
        bActiveForm.Text = visible ? StringLookup.Get(-1511590536) : StringLookup.Get(-1511590583);
    }

    private sealed partial class Handlers
    {
        public bool MatchNode(NodeConfig node) => throw new NotImplementedException();
        public void ShowSessionText(string text) => throw new NotImplementedException();
    }

    private sealed partial class SessionContext
    {
        public void OnStateRequired(object sender, EventArgs e) => throw new NotImplementedException();
    }

    private sealed partial class LoadState
    {
        /// <summary>
        /// Loads what the reader read into the database, as closing does with SaveDataOnExit;
        /// the error text stays in loadError.
        /// </summary>
        public void Load()
        {
            DirectReador reader = Program.GetMainForm().GetCurrentView()?.GetReader();
            loadError = reader?.WriteAllData();
        }
    }

    private sealed partial class TabCloseContext
    {
        /// <summary>
        /// The editor's own window closed: while the same nodes are selected it goes back to a
        /// tab, else it is released.
        /// </summary>
        public void OnLoaded(Control content)
        {
            if (!owner.IsDisposed && owner.selection.GetChangeCount() == changeCount)
                owner.CreateTabPageEx(this.content, content);
            else
            {
                this.content.OnRelease();
                content.Dispose();
            }
        }
    }

    private sealed partial class ListSelectContext
    {
        /// <summary>
        /// Reports the selection of the list that became active, so the tabs follow it.
        /// </summary>
        public void ApplySelection()
        {
            if (!target.IsDisposed)
                target.Reset();
        }
    }

    private sealed partial class TabSwitchContext
    {
        /// <summary>
        /// The background load of the tab ended: the editor takes the placeholder's place. A
        /// failed load leaves the tab to load again when it is selected next.
        /// </summary>
        public void OnCompleted(bool success)
        {
            content.SetTabState(success ? TabState.Loaded : TabState.NotLoaded);
            if (tab.Content == placeholder)
                tab.Content = placeholder.Tag as Control;
            placeholder.Dispose();
        }
    }

    private sealed partial class LicenseWatcher
    {
        internal sealed partial class WatcherContext
        {
            /// <summary>
            /// Shows the licence's icon: granted, refused, or the server did not answer.
            /// </summary>
            public void UpdateStatus()
            {
                statusLabel.Image = images.Images[!license.LicenseInfo.Loaded ? 2 : license.CheckLicense() ? 0 : 1];
            }
        }

        internal sealed partial class DescriptionRequest
        {
            /// <summary>
            /// The licence state in the status bar, its hint in the tooltip that a click shows.
            /// </summary>
            public void ShowDescription()
            {
                state.context.statusLabel.Text = "Лицензия: " + description;
                state.context.statusLabel.ToolTipText = hint;
            }
        }

        internal sealed partial class ActionCache
        {
            /// <summary>
            /// The licence does not cover the program: it says so and ends.
            /// </summary>
            public void OnInvalidLicense()
            {
                GuiHelper.ShowDialog("Лицензия недействительна: " + SharedLicenseState.licenseDescription, true);
                Program.GetMainForm().ExitApplication();
            }
        }
    }
}
