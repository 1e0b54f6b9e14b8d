namespace DeviceWork
{
    /// <summary>
    /// Значения, разобранные из пакета, присланного прибором без запроса.
    /// </summary>
    public class ParametrsValuesRecieved
    {
    }
}
