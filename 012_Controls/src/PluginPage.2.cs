using System;

internal sealed partial class PluginPage
{
    private sealed partial class ItemsPanel
    {
        public void _ConfirmViaView() => throw new NotImplementedException();

        private void _ConfirmViaView(object sender, EventArgs e) => throw new NotImplementedException();
    }
}
