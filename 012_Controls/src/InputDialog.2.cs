using System;

internal sealed partial class InputDialog
{
    private sealed partial class FileLinkState
    {
        public void OnLinkBoxClick(object sender, EventArgs e) => throw new NotImplementedException();
    }
}
