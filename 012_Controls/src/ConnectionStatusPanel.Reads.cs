using System.Linq;
using ReaderTepl;

public sealed partial class ConnectionStatusPanel
{
    /// <summary>
    /// Starts or stops polling the connection, or takes its link anew and polls again.
    /// </summary>
    private void ExecuteReadAction(object sender, ConnectRead read)
    {
        if (sender == miRestart)
            read.Reconnect();
        else if (read.State == ConnectRead.StateConnectRead.Working)
            read.End();
        else
            read.Begin();
    }

    /// <summary>
    /// The connection has sent queries, so its counters say something.
    /// </summary>
    private bool HasSentQueries(ConnParToConnRead read) => read.TotalCountQueries > 0;

    /// <summary>
    /// The number of connections being polled.
    /// </summary>
    public int GetPollingCount() => GetReader() == null ? 0 : GetReader().ConnectReads.Concat(GetReader().UspdReads).Count(r => r.State == ConnectRead.StateConnectRead.Working);
}
