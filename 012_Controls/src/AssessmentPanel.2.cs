using System;
using System.Windows.Forms;
using BDConfigTepl;

internal sealed partial class AssessmentPanel
{
    private void UpdateLayoutActiveForm() => throw new NotImplementedException();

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
        public void Load() => throw new NotImplementedException();
    }

    private sealed partial class TabCloseContext
    {
        public void OnLoaded(Control content) => throw new NotImplementedException();
    }

    private sealed partial class ListSelectContext
    {
        public void ApplySelection() => throw new NotImplementedException();
    }

    private sealed partial class TabSwitchContext
    {
        public void OnCompleted(bool success) => throw new NotImplementedException();
    }

    private sealed partial class LicenseWatcher
    {
        internal sealed partial class WatcherContext
        {
            public void UpdateStatus() => throw new NotImplementedException();
        }

        internal sealed partial class DescriptionRequest
        {
            public void ShowDescription() => throw new NotImplementedException();
        }

        internal sealed partial class ActionCache
        {
            public void OnInvalidLicense() => throw new NotImplementedException();
        }
    }
}
