/*
 * Keeps the program's settings in one static Settings struct, stored as XML in a file that sits by
 * default in the executing assembly's directory. LoadSettings resolves the file path, reads the
 * file through SettingsManager or, if the file is absent, fills defaults and writes a new file. It
 * then repairs zero values and passes the two log flags to Logger. It ends by logging every field
 * of the struct. SaveSettings writes the current struct back. File access and resets to defaults
 * are done under one shared lock, and the constants below feed both the reset and the editor
 * attributes.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Logging
{
    public class LSettings
    {
        #region Fields
        /// <summary>
        /// Guards the read, the write and the default reset of settings so that concurrent
        /// LoadSettings and SaveSettings calls do not touch the file or reset the struct at the
        /// same time.
        /// </summary>
        private static readonly object settingsLocker = new object();

        // Имя файла настроек
        public static string settingsFileName = "StarterBELRINIA.conf";

        // Путь к файлу настроек
        public static string settingsLocation = null;

        // Настройки программы
        public static Settings settings;

        #region Значения по умолчанию
        /// <summary>
        /// These are constants because they are also passed as attribute arguments on the Settings
        /// fields, which must be compile-time values; the timeout and intervals named "в мс" in
        /// those attributes are milliseconds.
        /// </summary>
        public const long defaultUDPChannelTimeOutRecieve = 120000;
        public const int defaultGetCountTaskInterval = 600000;
        public const int defaultHistoryDeep = 256;
        public const uint defaultUspdArgivLackingPeriod = 600000;
        public const string defaultPathFor80020 = @"";
        public const string defaultPathFor80020_hour = @"";
        public const string defaultPathFor80020_star3 = @"";
        public const string defaultPathFor80020_star3_serial = @"";
        public const bool defaultIncreasingFor80020_star3_serial = true;
        public const string defaultTimeFor80020 = @"";
        public const string defaultDateFrom80020 = @"";
        public const bool defaultDataBaseName80020 = false;
        public const int defaultDecimalPoint80020 = -1;
        public const int defaultTimeDiffDayPeriod = 0;
        public const bool defaultUseDumpDevices = false;
        public const string defaultPathForXMLCurrent = @"";
        public const string defaultTimeForXMLCurrent = @"";
        public const string defaultDateFromXMLCurrent = "25";
        public const int defaultTypeArhiv80020 = 4;
        public const int defaultStarter_id = 0;
        public const int defaultIoTcacheTimeout = 24; //таймаут перестроения кэша IoT в часах
        public const bool defaultIoTcacheEnabled = true;
        public const bool defaultIsDebugLog = true;
        public const bool defaultEnablingLog = true;
        public const string defaultLicensingHost = "license.example";
        public const int defaultLicensingPort = 10001;
        public const bool defaultAutoReportName = false;
        public const int defaultPeriodJournal = 300;//период опроса журналов в сек
        public const bool defaultEnabledRestart = false;
        public const bool defaultNoRepeatAutoReportTask = false;
        public const bool defaultAutoKillDuplicate = false; //Принудительно завершать уже запущенный опросчик этой базы (без окна)
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Overwrites all 31 fields of settings with the constants above; it takes no lock itself,
        /// so each caller here wraps it in settingsLocker.
        /// </summary>
        public static void setDefaultSettings()
        {
            settings.UDPChannelTimeOutRecieve = defaultUDPChannelTimeOutRecieve;
            settings.GetCountTaskInterval = defaultGetCountTaskInterval;
            settings.HistoryDeep = defaultHistoryDeep;
            settings.UspdArhivLackingPeriod = defaultUspdArgivLackingPeriod;
            settings.PathFor80020 = defaultPathFor80020;
            settings.PathFor80020_hour = defaultPathFor80020_hour;
            settings.PathFor80020_star3 = defaultPathFor80020_star3;
            settings.TimeFor80020 = defaultTimeFor80020;
            settings.PathFor80020_star3_serial = defaultPathFor80020_star3_serial;
            settings.IncreasingFor80020_star3_serial = defaultIncreasingFor80020_star3_serial;
            settings.DateFrom80020 = defaultDateFrom80020;
            settings.PathForXMLCurrent = defaultPathForXMLCurrent;
            settings.SetDateBaseName = defaultDataBaseName80020;
            settings.DecimalPoint = defaultDecimalPoint80020;
            settings.TimeForXMLCurrent = defaultTimeForXMLCurrent;
            settings.DateFromXMLCurrent = defaultDateFromXMLCurrent;
            settings.TimeDiffDayPeriod = defaultTimeDiffDayPeriod;
            settings.UseDumpDevices = defaultUseDumpDevices;
            settings.TypeArhiv80020 = defaultTypeArhiv80020;
            settings.starter_id = defaultStarter_id;
            settings.IoTcacheTimeout = defaultIoTcacheTimeout;
            settings.IoTcacheEnabled = defaultIoTcacheEnabled;
            settings.IsDebugLog = defaultIsDebugLog;
            settings.EnabledLog = defaultEnablingLog;
            settings.EnabledRestart = defaultEnabledRestart;
            settings.LICENSEHOST = defaultLicensingHost;
            settings.LICENSEPORT = defaultLicensingPort;
            settings.AutoReportName = defaultAutoReportName;
            settings.PeriodJournal = defaultPeriodJournal;
            settings.NoRepeatAutoReportTask = defaultNoRepeatAutoReportTask;
            settings.AutoKillDuplicate = defaultAutoKillDuplicate;
        }
        //Загрузка настроек
        public static void LoadSettings()
        {
            // Resolved only once; a value set before the first load is kept.
            if (settingsLocation == null)
            {
                settingsLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            // Branches three ways: a readable file is loaded and repaired, an unreadable one leads
            // to defaults without rewriting the file, and a missing one leads to defaults that are
            // saved to create it.
            if (File.Exists(settingsLocation + "\\" + settingsFileName))
            {
                try
                {
                    lock (settingsLocker)
                    {
                        SettingsManager.ReadSettings(ref settings, settingsLocation + "\\" + settingsFileName);
                    }
                    // When the stored licence host equals the one literal checked here, it is
                    // swapped for the default and saved at once. If that save throws, the catch
                    // below discards everything just read and resets all settings to defaults.
                    if (settings.LICENSEHOST == "203.0.113.75")
                    {
                        settings.LICENSEHOST = defaultLicensingHost;
                        SaveSettings();
                    }
                    // XML that lacks an element leaves the field at zero, so zero is treated as
                    // unset for these six fields. For example, HistoryDeep 0 becomes 256. These
                    // repairs live only in memory and are not written back to the file.
                    if (settings.UDPChannelTimeOutRecieve == 0)
                    {
                        settings.UDPChannelTimeOutRecieve = defaultUDPChannelTimeOutRecieve;
                    }
                    if (settings.GetCountTaskInterval == 0)
                    {
                        settings.GetCountTaskInterval = defaultGetCountTaskInterval;
                    }
                    if (settings.HistoryDeep == 0)
                    {
                        settings.HistoryDeep = defaultHistoryDeep;
                    }
                    if (settings.UspdArhivLackingPeriod == 0)
                    {
                        settings.UspdArhivLackingPeriod = defaultUspdArgivLackingPeriod;
                    }
                    if (settings.TypeArhiv80020 == 0)
                    {
                        settings.TypeArhiv80020 = defaultTypeArhiv80020;
                    }
                    if (settings.IoTcacheTimeout == 0)
                        {
                        settings.IoTcacheTimeout = defaultIoTcacheTimeout;
                        }
                }
                catch
                {
                    // Any failure in reading or repairing, such as malformed XML, ends here. The
                    // file on disk is left as it was, so the same failure repeats on the next
                    // load.
                    lock (settingsLocker)
                    {
                        setDefaultSettings();
                    }
                }
            }
            else
            {
                lock (settingsLocker)
                {
                    setDefaultSettings();
                }
                // Saved outside the lock because SaveSettings takes settingsLocker itself.
                SaveSettings();
            }
            string settingsString = string.Empty;
            // Reflection includes public and non-public instance fields; GetValue boxes the struct
            // and returns each field's value, and the fields appear in the order reflection
            // returns them.
            FieldInfo[] fieldInfos = typeof(Settings).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                // Builds one "Name = value" line per field, for example "HistoryDeep = 256".
                settingsString += fieldInfos[i].Name + " = " + fieldInfos[i].GetValue(settings) + Environment.NewLine;
            }
    		// The flags are set before the Info call so that this very message obeys EnabledLog;
    		// with logging disabled the settings dump is not written.
    		Logger.IsLogDebug = settings.IsDebugLog;
       		Logger.EnabledLog = settings.EnabledLog;
            Logger.Info("Загружены настройки: " + Environment.NewLine + settingsString);
        }
        // Сохранение настроек
        public static void SaveSettings()
        {
            lock (settingsLocker)
            {
                // Writes the whole struct, replacing the file's contents.
                SettingsManager.CreateSettings(settings, settingsLocation + "\\" + settingsFileName);
            }
        }
        #endregion

         #region Attributes
        /// <summary>
        /// Marks each Settings field with the label shown beside its edit box and the default value
        /// that goes with it.
        /// </summary>
        [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Field)]
        public class EditorNameAttribute : Attribute
        {
            #region Properties
            // Название рядом с текстовым полем
            public string Name { get; private set; }
            // Значение по умолчанию
            public object DefaultValue { get; private set; }
            #endregion
            #region Constructors
            /// <summary>
            /// The name is stored as given, but a null default is rejected with a plain Exception,
            /// so every marked field must carry a non-null constant.
            /// </summary>
            public EditorNameAttribute(string name, object defaultValue)
            {
                Name = name;
                if (defaultValue == null)
                {
                    throw new Exception("Значение по умолчанию для поля настроек не может быть пустым");
                }
                DefaultValue = defaultValue;
            }
            #endregion
        }
        #endregion

        #region Classes
        /// <summary>
        /// The private constructor leaves only static helpers, and being protected and nested, they
        /// are reachable only from LSettings and its subclasses.
        /// </summary>
        protected class SettingsManager
        {
            #region Constructors
            private SettingsManager()
            {
            }
            #endregion
            #region Methods
            // Создание нового файла
            public static void CreateSettings(object o, string file)
            {
                // The serializer is built from the runtime type of o, so passing the boxed
                // Settings serializes the struct's public fields as elements named after the
                // fields.
                XmlSerializer xs = new XmlSerializer(o.GetType());
                StreamWriter sw = new StreamWriter(file);
                xs.Serialize(sw, o);
                sw.Close();
            }
            // Обработка существующего файла настроек
            public static void ReadSettings(ref Settings o, string file)
            {
                XmlSerializer xs = new XmlSerializer(typeof(Settings));
                // OpenOrCreate creates an empty file when none exists. Deserializing that empty
                // stream throws, and LoadSettings then resets settings to defaults; the ref
                // parameter is assigned only on success.
                using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate))
                {
                    o = (Settings)xs.Deserialize(fs);
                }
            }
            public static void ReadSettings(ref ArrayList o, string file)
            {
                // Same pattern for an ArrayList root: the file is opened or created, and the
                // deserialized list replaces the caller's reference.
                XmlSerializer xs = new XmlSerializer(typeof(ArrayList));
                using (FileStream fs = new FileStream(file, FileMode.OpenOrCreate))
                {
                    o = (ArrayList)xs.Deserialize(fs);
                }
            }
            #endregion
        }
        #endregion

        #region Structs
        /// <summary>
        /// Public fields are what XmlSerializer reads and writes, so renaming one changes its
        /// element name in the file, and old files then load that field as zero or null.
        /// </summary>
        public struct Settings
        {
            #region Fileds
            /// <summary>
            /// A 0 here never survives loading, since LoadSettings replaces it with 120000; the
            /// same holds for the next three fields.
            /// </summary>
            [EditorNameAttribute("Таймаут повторной отправки пакетов в мс", defaultUDPChannelTimeOutRecieve)]
            public long UDPChannelTimeOutRecieve;

            [EditorNameAttribute("Интервал проверки количества заданий в мс", defaultGetCountTaskInterval)]
            public int GetCountTaskInterval;

            [EditorNameAttribute("Глубина истории событий", defaultHistoryDeep)]
            public int HistoryDeep;

            [EditorNameAttribute("Период опроса архивов УСПД в мс", defaultUspdArgivLackingPeriod)]
            public uint UspdArhivLackingPeriod;

            [EditorNameAttribute("Путь для выгрузки 80020", defaultPathFor80020)]
            public string PathFor80020;

            [EditorNameAttribute("Путь для выгрузки часового 80020", defaultPathFor80020_hour)]
            public string PathFor80020_hour;


            [EditorNameAttribute("Путь для выгрузки 80020***", defaultPathFor80020_star3)]
            public string PathFor80020_star3;

            [EditorNameAttribute("Путь для выгрузки 80020*** часовой с серийным номером", defaultPathFor80020_star3_serial)]
            public string PathFor80020_star3_serial;

            [EditorNameAttribute("Нарастающий итог для 80020*** ", defaultIncreasingFor80020_star3_serial)]
            public bool IncreasingFor80020_star3_serial;

            [EditorNameAttribute("Время выгрузки в формате чч:мм", defaultTimeFor80020)]
            public string TimeFor80020;
            
            [EditorNameAttribute("Дата с которой производить выгрузку в формате дд.мм.гггг", defaultDateFrom80020)]
            public string DateFrom80020;

            [EditorNameAttribute("Добавлять имя базы к файлу выгрузки 80020", defaultDataBaseName80020)]
            public bool SetDateBaseName;

            [EditorNameAttribute("Точность показаний для отчета 80020", defaultDecimalPoint80020)]
            public int DecimalPoint;

            [EditorNameAttribute("Путь к каталогу для выгрузки показаний в XML", defaultPathForXMLCurrent)]
            public string PathForXMLCurrent;

            [EditorNameAttribute("Время выгрузки показаний в XML в формате дд.чч:мм", defaultTimeForXMLCurrent)]
            public string TimeForXMLCurrent;

            [EditorNameAttribute("Дата с которой производить выгрузку показаний в XML в формате дд.мм.гггг", defaultDateFromXMLCurrent)]
            public string DateFromXMLCurrent;
            
            [EditorNameAttribute("За сколько дней хранить историю расхождения времени, 0 - не хранить", defaultTimeDiffDayPeriod)]
            public int TimeDiffDayPeriod;
            
            [EditorNameAttribute("Определяет необходимо ли сохранять дамп для эмуляции", defaultUseDumpDevices)]
            public bool UseDumpDevices;

            /// <summary>
            /// A 0 read from the file is replaced by 4 at load, so only non-zero types take effect.
            /// </summary>
            [EditorNameAttribute("Тип архива для выгрузки 80020, 1 - часовой, 4 - получасовой", defaultTypeArhiv80020)]
            public int TypeArhiv80020;
            [EditorNameAttribute("Запуск соединений с указанным id", defaultStarter_id)]
            public int starter_id;
            /// <summary>
            /// A 0 read from the file is replaced by 24 at load.
            /// </summary>
            [EditorNameAttribute("Таймаут перестроения кэша IoT в часах", defaultIoTcacheTimeout)]
            public int IoTcacheTimeout;
            [EditorNameAttribute("Загрузка кэша IoT", defaultIoTcacheEnabled)]
            public bool IoTcacheEnabled;

            [EditorNameAttribute("Вывод Debug сообщений в лог ", defaultIsDebugLog)]
            public bool IsDebugLog;

            [EditorNameAttribute("Включение лога", defaultEnablingLog)]
            public bool EnabledLog;

            /// <summary>
            /// Loading swaps one specific stored host for this default and saves the file right
            /// away.
            /// </summary>
            [EditorNameAttribute("Хост активации лицензии", defaultLicensingHost)]
            public string LICENSEHOST;

            [EditorNameAttribute("Порт активации лицензии", defaultLicensingPort)]
            public int LICENSEPORT;

            [EditorNameAttribute("Название отчёта = названию шаблона", defaultAutoReportName)]
            public bool AutoReportName;

            [EditorNameAttribute("Период опроса журнала событий в сек.", defaultPeriodJournal)]
            public int PeriodJournal;

            [EditorNameAttribute("Перезапуск опроса в случае его непредвиденного завершения", defaultEnabledRestart)]
            public bool EnabledRestart;

            [EditorNameAttribute("Не делать заново автовыгрузку тех дат, которые уже выгружались.", defaultNoRepeatAutoReportTask)]
            public bool NoRepeatAutoReportTask;

            [EditorNameAttribute("Принудительно завершать уже запущенный опросчик этой базы (без окна)", defaultAutoKillDuplicate)]
            public bool AutoKillDuplicate;
            #endregion
        }
        #endregion
    }
}
