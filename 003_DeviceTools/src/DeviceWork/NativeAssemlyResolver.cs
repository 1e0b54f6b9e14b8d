using System;
using System.Reflection;
using System.Collections.Generic;
using Logging;
using System.Text;

namespace DeviceWork
{
    /// <summary>
    /// Резолвер сборок для .Net
    /// </summary>
    public static class NativeAssemlyResolver
    {
        #region Vars

        /// <summary>
        /// Элемент ассоциативного списка "путей к сборкам"
        /// </summary>
        private class AssemblyItem
        {
            /// <summary>
            /// Both paths are relative to the resolver's absolute path. If both are empty, the file
            /// is looked up as "x64\&lt;name&gt;.dll" or "x86\&lt;name&gt;.dll".
            /// </summary>
            public string x86;
            public string x64;
        }

        /// <summary>
        /// Ассоциативнвый список "путей к сборкам"
        /// </summary>
        private readonly static Dictionary<string, AssemblyItem> assembies = new Dictionary<string, AssemblyItem>();

        /// <summary>
        /// Относительный путь к сборкам
        /// </summary>
        private static string relativePath;

        /// <summary>
        /// Текущий AppDomain
        /// </summary>
        private static AppDomain currentDomain;

        #endregion
        #region Methods

        /// <summary>
        /// Активация резолвера
        /// </summary>
        /// <param name="path">Путь к сборкам</param>
        /// <param name="domain">Экземпляр AppDomain процесса (Null - Ассоциируется с текущим процессом)</param>
        public static bool Activate(string path, AppDomain domain = null)
        {
            //Проверяем "рукожопие"-параметры
            if (path == null)
                throw new ArgumentNullException("path");

            //Входим в синхро-секцию
            lock (NativeAssemlyResolver.assembies)
            {
                //Если резолвер уже был активирован - выходим
                if (relativePath != null) return false;

                //Определяем путь
                relativePath = path.Trim();

                //Регистрируем событие резолвинга именно для этоого домена
                currentDomain = (domain != null) ? domain : AppDomain.CurrentDomain;
                // The handler is attached once and never removed. Calling Activate again returns
                // false and leaves the first path and domain in place.
                currentDomain.AssemblyResolve += _AssemblyResolver;
            }

            //Выводим отладочную информацию
            Log(false, "Registered on path \"{0}\"...", AbsolutePath);

            //Все нормально
            return true;
        }

        /// <summary>
        /// Добавление необходимой сборки
        /// </summary>
        /// <param name="assemblyName">Название сборки</param>
        public static void AddAssembly(string assemblyName)
        {
            // Empty alternative paths select the default x86/x64 subfolder layout for this name.
            AddAssembly(assemblyName, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавление необходимой сборки
        /// </summary>
        /// <param name="assemblyName">Название сборки</param>
        /// <param name="pathX86">Альтернативный путь к x86 сборке</param>
        /// <param name="pathX64">Альтернативный путь к x64 сборке</param>
        public static void AddAssembly(string assemblyName, string pathX86, string pathX64)
        {
            //Проверяем "рукожопие"-параметры
            pathX86 = (pathX86 != null) ? pathX86 : string.Empty;
            pathX64 = (pathX64 != null) ? pathX64 : string.Empty;
            assemblyName = (assemblyName != null) ? assemblyName : string.Empty;
            // Either both alternative paths are given or neither is. Supplying only one throws,
            // because the resolver checks only x86 for emptiness and would otherwise build a path
            // from an empty x64.
            if ((assemblyName.Length == 0) || (pathX86.Length == 0) != (pathX64.Length == 0))
                throw new ArgumentException();

            //Входим в синхро-секцию
            lock (NativeAssemlyResolver.assembies)
            {
                // Adding the same name again replaces its paths instead of throwing.
                AssemblyItem item = new AssemblyItem { x86 = pathX86.Trim(), x64 = pathX64.Trim() };
                if (assembies.ContainsKey(assemblyName))
                    NativeAssemlyResolver.assembies[assemblyName] = item;
                else NativeAssemlyResolver.assembies.Add(assemblyName, item);
            }

            //Выводим отладочную информацию
            Log(false, "Append assembly \"{0}\"!", assemblyName);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Абсолютный путь к сборкам
        /// </summary>
        private static string AbsolutePath
        {
            // This is plain concatenation with no separator. For a base directory "C:\app\" and a
            // path "lib\", the result is "C:\app\lib\". The relative path must therefore end with
            // a backslash, or the file name gets glued on.
            get { return currentDomain.BaseDirectory + relativePath; }
        }

        #endregion
        #region Support

        /// <summary>
        /// Отправка текущего события в лог
        /// </summary>
        /// <param name="isError">Флаг ошибки сообщения</param>
        /// <param name="format">Формат строки сообщения</param>
        /// <param name="param">Необходимые параметры</param>
        private static void Log(bool isError, string format, params object[] param)
        {
            // This throws if called before Activate, because currentDomain would still be null.
            string msg = string.Format("[{0}] {1}", typeof(NativeAssemlyResolver).Name, string.Format(format, param));
            if (isError) Logger.Error(msg);
            else Logger.Info(msg);
        }

        /// <summary>
        /// Обработчик ошибки резолвинга сборки
        /// </summary>
        /// <param name="sender">Отправитель запроса</param>
        /// <param name="args">Аргументы запроса</param>
        private static Assembly _AssemblyResolver(object sender, ResolveEventArgs args)
        {
            //Получаем строкове представление имени, потому что AssemblyName внезапно оказался недоступен
            string assemblyName = args.Name;
            // This trims a full name such as "Foo, Version=..., Culture=neutral" down to "Foo". A
            // name starting with a comma is kept whole.
            int separatorIndex = assemblyName.IndexOf(',');
            if (separatorIndex > 0) assemblyName = assemblyName.Substring(0, separatorIndex);

            //Определяем путь к сборке
            string fullPath = null;
            // Keys are matched by the whole simple name, so "Foo" catches neither "Foo.resources"
            // nor "FooBar".
            lock (NativeAssemlyResolver.assembies)
                foreach (string key in NativeAssemlyResolver.assembies.Keys)
                    if (assemblyName == key)
                    {
                        AssemblyItem item = NativeAssemlyResolver.assembies[key];
                        StringBuilder sb = new StringBuilder(AbsolutePath);
                        // Only x86 is tested here. AddAssembly guarantees that x64 is empty
                        // exactly when x86 is.
                        if (string.IsNullOrEmpty(item.x86))
                            sb.AppendFormat("x{0}\\{1}.dll", Environment.Is64BitProcess ? 64 : 86, key);
                        else sb.Append(Environment.Is64BitProcess ? item.x64 : item.x86);
                        fullPath = sb.ToString();
                        break;
                    }

            //Если не нашли пути - просто уходим
            if (fullPath == null)
            {
                //Exclude resource assembies/NLog
                if(!(assemblyName.EndsWith(".resources") || assemblyName.EndsWith("NLog")))
                    Log(true, "Required assembly \"{0}\" not found!", assemblyName);
                // Returning null lets the runtime continue its own failure path. Satellite
                // resources and NLog probes are kept out of the error log because they miss
                // routinely.
                return null;
                
            }

            //Выводим отладочную информацию
            Log(false, "Try to load assembly {0} from \"{1}\"...", assemblyName, fullPath);

            //Пытаемся загрузить сборку
            try
            {
                //Для корректного удаления ""приаттачааной" сборки из AppDomain используем UnsafeLoadFrom
                Assembly assembly = Assembly.UnsafeLoadFrom(fullPath);

                //Возвращаем результат
                return assembly;
            }
            catch (Exception ex)
            {
                //Выводим информацию об исключении
                Log(true, "Unable to load native library \"{0}\"!", assemblyName);
                // A load failure is logged and swallowed. The caller then sees the normal
                // FileNotFound from the runtime.
                Logger.Error(ex, "Exception:");
            }

            //Возвращаем пустоту
            return null;
        }

        #endregion
    }
}
