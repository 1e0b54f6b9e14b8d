namespace SerialTepl
{
    /// <summary>
    /// Канал связи с прибором (COM-порт, модем, LoRa).
    /// </summary>
    public interface IConnectorSerial
    {
        /// <summary>
        /// Настройки канала, e.g. RS232Info for a COM port.
        /// </summary>
        object GetConfig();

        bool RTS { set; }

        bool DTR { set; }
    }
}
