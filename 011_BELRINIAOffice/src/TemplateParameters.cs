namespace BELRINIA.Office
{
    /// <summary>
    /// Placeholder tokens that report templates contain; each is a literal string wrapped in dollar
    /// signs and is replaced with report data when the template is filled.
    /// </summary>
    public static class TemplateParameters
    {
        /// <summary>
        /// Marks where the data table goes; it is not listed in Parameters, so code walking that
        /// array never substitutes it.
        /// </summary>
        public const string DataTable = "$DataTable$";
        #region Параметры страницы - шапки
        /// <summary>
        /// Дата и время начала выгрузки параметров. (DD.MM.YYYY hh.mm).
        /// </summary>
        public const string DateStart = "$DateStart$";
        /// <summary>
        /// Время начала выгрузки в формате (hh.mm).
        /// </summary>
        public const string TimeStart = "$TimeStart$";
        /// <summary>
        /// Дата и время окончания выгрузки параметров. (DD.MM.YYYY hh.mm).
        /// </summary>
        public const string DateEnd = "$DateEnd$";
        /// <summary>
        /// Наименование объекта к которому относятся параметры.
        /// </summary>
        public const string ObjectName = "$ObjectName$";
        /// <summary>
        /// Адрес объекта в формате (г.Мосвка ...).
        /// </summary>
        public const string Address = "$Address$";
        /// <summary>
        /// Наименование архива устройства/оборудования.
        /// </summary>
        public const string DeviceProperty = "$DeviceProperty$";
        /// <summary>
        /// Наименование свойства сенсора
        /// </summary>
        public const string SensorProperty = "$SensorProperty$";
        /// <summary>
        /// текущий месяц статистики.
        /// </summary>
        public const string StatMonth = "$StatMonth$";
        /// <summary>
        /// текущий год статистики.
        /// </summary>
        public const string StatYear = "$StatYear$";
        /// <summary>
        /// Интервал выгрузки архивов (час, смена, день, месяц, год).
        /// </summary>
        public const string Interval = "$Interval$";
        /// <summary>
        /// Тип архива устройства.
        /// </summary>
        public const string TypeArhiv = "$TypeArhiv$";
        /// <summary>
        /// Наименования помещения в котором установлено оборудование.
        /// </summary>
        public const string PlaceProperty = "$PlaceProperty$";
        /// <summary>
        /// Наименование устройства в системе.
        /// </summary>
        public const string DeviceName = "$DeviceName$";
        /// <summary>
        /// Заводской номер устройства.
        /// </summary>
        public const string DeviceNumb = "$DeviceNumb$";
        /// <summary>
        /// Текущая дата (DD.MM.YYYY).
        /// </summary>
        public const string CurrentDate = "$CurrentDate$";
        /// <summary>
        /// Текущая дата и время (DD.MM.YYYY hh.mm).
        /// </summary>
        public const string CurrentDateTime = "$CurrentDateTime$";
        #endregion
        /// <summary>
        /// Every header placeholder in one array for iteration. The order here differs from the
        /// declaration order, with CurrentDateTime and TimeStart last, so code should not rely on
        /// positions. DataTable is absent.
        /// </summary>
        public static readonly string[] Parameters = new string[]
        {
            TemplateParameters.DateStart,
            TemplateParameters.DateEnd,
            TemplateParameters.ObjectName,
            TemplateParameters.Address,
            TemplateParameters.DeviceProperty,
            TemplateParameters.SensorProperty,
            TemplateParameters.StatMonth,
            TemplateParameters.StatYear,
            TemplateParameters.Interval,
            TemplateParameters.TypeArhiv,
            TemplateParameters.PlaceProperty,
            TemplateParameters.DeviceName,
            TemplateParameters.DeviceNumb,
            TemplateParameters.CurrentDate
            ,TemplateParameters.CurrentDateTime
            ,TemplateParameters.TimeStart
        };
    }
}
