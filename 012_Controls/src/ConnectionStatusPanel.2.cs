using System;
using ReaderTepl;

public sealed partial class ConnectionStatusPanel
{
    private void ExecuteReadAction(object sender, ConnectRead read) => throw new NotImplementedException();
    private bool IsNotOneOfOnlyCout(ConnParToConnRead read) => throw new NotImplementedException();
    public int bhi() => throw new NotImplementedException();
}
