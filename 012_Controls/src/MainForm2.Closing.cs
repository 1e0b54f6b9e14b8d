using System;
using BDConfigTepl;
using ReaderTepl;

internal sealed partial class MainForm2
{
    /// <summary>
    /// Записывает данные всех устройств в базу; returns the error text, or null.
    /// </summary>
    private string WriteAllData()
    {
        DirectReador reader = GetCurrentView()?.GetReader();
        return reader == null ? null : reader.WriteAllData();
    }

    /// <summary>
    /// Writes the configuration's changes when asked to, then stops the polling and releases
    /// the panel's editors and watchers.
    /// </summary>
    private void SaveOnClose(bool save, BDNode node)
    {
        if (save)
            node.bdconnect.Save(node);
        GetCurrentView()?.StopReader();
        assessmentPanel.Shutdown();
    }
}
