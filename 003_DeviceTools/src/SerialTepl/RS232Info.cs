namespace SerialTepl
{
    /// <summary>
    /// Настройки COM-порта (RS232): a link with these settings has RTS and DTR lines.
    /// </summary>
    public class RS232Info
    {
    }
}
