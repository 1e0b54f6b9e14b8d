using System;
using BDConfigTepl;

internal sealed partial class MainForm2
{
    /// <summary>
    /// Записывает данные всех устройств в базу; returns the error text, or null.
    /// </summary>
    private string WriteAllData() => throw new NotImplementedException();

    private void SaveOnClose(bool save, BDNode node) => throw new NotImplementedException();
}
