using System;
using System.Collections.Generic;
using System.Text;
using nDeviceCPPExtract;

namespace DeviceTools
{
    /// <summary>
    /// Инфорсация о состоянии нативной "кучи"
    /// </summary>
    public sealed class NativeMemoryInfo
    {
        /// <summary>
        /// Шпион нативной памяти
        /// </summary>
        private static MemorySpy memSpy;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public NativeMemoryInfo()
        {
            OSAL.MemoryStateInfo memInfo = OSAL.Instance.MemoryState;
            // Allocated is derived as Size minus Free. For example, a Size of 1000 with 300 free
            // gives 700 allocated.
            Allocated = memInfo.Size - memInfo.Free;
            Description = memInfo.Description;
            TotalSize = memInfo.Size;
            Free = memInfo.Free;
        }

        static NativeMemoryInfo()
        {
            // The static constructor ensures the native helper is loaded before OSAL.Instance is
            // used.
            DeviceInitializer.Load();
        }
        /// <summary>
        /// Запуск режима шпионажа
        /// </summary>
        public static void StartSpy()
        {
            // The spy is a single static instance. Calling StartSpy again keeps the existing
            // statistics.
            if(memSpy == null)
                memSpy = new MemorySpy();
        }

        /// <summary>
        /// Останов режима шпионажа
        /// </summary>
        public static void StopSpy()
        {
            if (memSpy == null) return;
            memSpy.Dispose();
            memSpy = null;
        }

        /// <summary>
        /// Печать дампа шпионажа статистики обращения к нативной памяти.
        /// </summary>
        /// <returns>Дамп в виде стринга</returns>
        public static string PrintSpyDump()
        {
            //Если шпион не активирован - это ошибка
            if (memSpy == null)
                throw new InvalidOperationException("MemorySpy is not initialized");

            //Выводим статистику по всем интересующим нас элементам
            StringBuilder sb = new StringBuilder();
            // Indexes returns a copy of the keys taken under the lock, so an allocation during this
            // loop does not disturb the enumeration.
            foreach (int id in memSpy.Indexes)
            {
                MemorySpy.Block block = memSpy[id];
                // Freed blocks are omitted. Only blocks still in use are listed, with their first
                // and last access counters.
                if (block.Disposed) continue;
                sb.AppendFormat("Block {0}: fa_time {1}, la_time {2}{3}",
                    id, block.FirstAccessIndex, block.LastAccessIndex, Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Переинициализация памяти нативной "кучи" в обход механизма управления памятью .NET.
        /// </summary>
        /// <param name="randomize">Режим "заполнения" новой памяти</param>
        public static void ReinitializeMemory(bool randomize)
        {
            // The spy's counters are cleared after the heap is reinitialized, because old block
            // ids no longer apply.
            OSAL.Instance.ReinitializeMemory(randomize);
            if (memSpy != null)
                memSpy.Clear();
        }

        /// <summary>
        /// Печать дампа всех выделенных на данный момент блоков памяти нативной "кучи"
        /// </summary>
        /// <returns>Дамп в виде стринга</returns>
        public static string PrintAllocatedDump()
        {
            int total = 0;
            OSAL.MemoryBlockInfo[] dump = OSAL.Instance.MemoryDump;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < dump.Length; i++)
            {
                // Each block prints its index, length and address, then a hex and text dump.
                sb.AppendFormat("Block {0}: size {1}, address {2:X}\r\n", i, dump[i].Data.Length, dump[i].Address);
                sb.Append(ByteArrayToDump(dump[i].Data));
                sb.Append(Environment.NewLine);
                total += dump[i].Data.Length;
            }
            sb.AppendFormat("Total: {0}{1}", total, Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Простой конвертер: массив байт >> DUMP в виде строки
        /// </summary>
        /// <param name="data">Массив байт данных</param>
        /// <param name="lineSize">Длина линии данных</param>
        /// <returns>DUMP в виде строки</returns>
        public static string ByteArrayToDump(byte[] data, int lineSize = 16)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // lineSize must be positive. Zero would otherwise divide by zero below.
            if (lineSize <= 0)
                throw new ArgumentOutOfRangeException("lineSize");

            //Массив байт >> в строку
            Encoding enc = Encoding.GetEncoding(1251);
            var sb = new StringBuilder();
            //Выводим в строку
            int lineCount = data.Length / lineSize;
            // A partial last line still counts. For example, 20 bytes with lineSize 16 gives 2
            // lines.
            if (data.Length % lineSize > 0)
                lineCount++;
            for (int i = 0; i < lineCount; i++)
            {
                int start = i * lineSize;
                int end = start + lineSize;
                int constEnd = Math.Min(data.Length, end);

                //Выводим массив в hex
                for (int j = start; j < constEnd; j++)
                {
                    // A leading zero is added, so 0x5 prints as "05 " and each byte takes exactly
                    // 3 characters.
                    string temp = string.Format("{0:X} ", data[j]);
                    while (temp.Length < 3) temp = "0" + temp;
                    sb.Append(temp);
                }

                //Если в текущей линии не хватает байт - заполняем пробелами
                for (int j = 0; j < (end - data.Length); j++)
                    sb.Append("   ");

                //По второму кругу - текстом
                for (int j = start; j < constEnd; j++)
                    sb.Append((data[j] < 33) || (data[j] > 126) ? "." : enc.GetString(data, j, 1));

                //Если не достигли конца - добавляем переносы
                if(constEnd != data.Length) 
                    sb.Append(Environment.NewLine);
            }

            //Возвращаем результат
            return sb.ToString();
        }

        #region Identifiers

        /// <summary>
        /// Полное описание используемой памяти
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Полный размер нативной "кучи" в байтах
        /// </summary>
        public ulong TotalSize { get; private set; }

        /// <summary>
        /// Использованный размер нативной "кучи" в байтах
        /// </summary>
        public ulong Allocated { get; private set; }

        /// <summary>
        /// Свободный размер нативной "кучи" в байтах
        /// </summary>
        public ulong Free { get; private set; }

        #endregion
        /// <summary>
        /// Шпион, который "выслеживает" обращения к нативной куче
        /// </summary>
        private sealed class MemorySpy : IDisposable
        {
            #region Vars

            /// <summary>
            /// Словарь блоков памяти
            /// </summary>
            private readonly Dictionary<int, Block> blocks;

            /// <summary>
            /// Флаг инициализации менеджера
            /// </summary>
            private bool initialized;

            #endregion
            #region Methods

            /// <summary>
            /// Конструктор по умолчанию
            /// </summary>
            public MemorySpy()
            {
                //Попдиска на изменения
                OSAL osal = OSAL.Instance;
                // The spy hooks the native allocator events. Dispose must unhook them, or the OSAL
                // instance keeps the spy alive.
                osal.AllocMemoryEvent += RegisterBlock;
                osal.FreeMemoryEvent += UregisterBlock;

                //Новый словарь блоков
                blocks = new Dictionary<int, Block>();

                //Отмечаем флаг успешной инициализации
                initialized = true;
            }

            /// <summary>
            /// Метод, регистрирующий использование блока памяти
            /// </summary>
            /// <param name="id">Идентификатор блока</param>
            private void RegisterBlock(int id)
            {
                //Входим в синхро-секцию
                lock (this)
                {
                    //Считаем события
                    AllocationCounter++;

                    //Пытаемся найти необходимый видент, если не получилось - создаем его
                    Block block;
                    // Block ids are reused after free. A re-allocated id keeps its first access
                    // counter and becomes not disposed again.
                    if (!blocks.TryGetValue(id, out block))
                    {
                        block = new Block(AllocationCounter);
                        blocks.Add(id, block);
                    }

                    //На всякий случай - используем блок
                    block.Use(AllocationCounter);
                }
            }

            /// <summary>
            /// Метод, регистрирующий освобождение блока памяти
            /// </summary>
            /// <param name="id">Идентификатор блока</param>
            private void UregisterBlock(int id)
            {
                //Входим в синхро-секцию
                lock (this)
                {
                    // Frees of unknown ids are ignored, for example blocks allocated before the
                    // spy started.
                    if (blocks.ContainsKey(id))
                        blocks[id].Dispose();
                }
            }

            #endregion
            #region Properties

            /// <summary>
            /// Счетчик обращений к любым блокам памяти
            /// </summary>
            public int AllocationCounter { get; private set; }

            /// <summary>
            /// Список доступных индексов в менеджере шпионажа
            /// </summary>
            public IEnumerable<int> Indexes
            {
                get
                {
                    //Входим в синхро-секцию
                    lock (this)
                        return new List<int>(blocks.Keys);
                }
            }

            /// <summary>
            /// Ссылка по индексу
            /// </summary>
            /// <param name="index">Индекс (ID) блока памяти</param>
            /// <returns>Блок, если данные о нем есть, или null</returns>
            public Block this[int index]
            {
                get
                {
                    //По умолчанию - возвращаем null
                    Block block = null;

                    //Входим в синхро-секцию
                    lock (this)
                        if (blocks.TryGetValue(index, out block))
                            return block;

                    //Возвращаем null
                    return null;
                }
            }

            #endregion
            #region Supports

            /// <summary>
            /// Очистка информации
            /// </summary>
            public void Clear()
            {
                //Входим в секцию
                lock (this)
                {
                    //Очищаем
                    AllocationCounter = 0;
                    // The counter restarts at 0, so indices recorded after Clear are not
                    // comparable with those recorded before it.
                    blocks.Clear();
                }
            }

            #endregion
            #region IDisposable

            /// <summary>
            /// Вызов деструктора из IDisposable
            /// </summary>
            public void Dispose()
            {
                //Типо проверяем флаг
                if (!initialized) return;
                // The flag makes a second Dispose call do nothing.
                initialized = false;

                //Освобождаем событие уведомления
                OSAL unsafeObject = OSAL.Instance;
                unsafeObject.AllocMemoryEvent -= RegisterBlock;
                unsafeObject.FreeMemoryEvent -= UregisterBlock;

                //Очищаем словарь
                blocks.Clear();
            }

            #endregion
            /// <summary>
            /// Блок памяти
            /// </summary>
            public sealed class Block : IDisposable
            {
                #region Vars

                /// <summary>
                /// Первый индекс обращения
                /// </summary>
                public readonly int FirstAccessIndex;

                #endregion
                #region Methods

                /// <summary>
                /// Конструктор по умолчанию
                /// </summary>
                /// <param name="accessIndex">Индекс обращения</param>
                public Block(int accessIndex)
                {
                    FirstAccessIndex = accessIndex;
                    LastAccessIndex = accessIndex;
                }

                #endregion
                #region Identifiers

                /// <summary>
                /// Последний индекс обращения
                /// </summary>
                public int LastAccessIndex { get; private set; }

                /// <summary>
                /// Флаг освобождения ресурсов
                /// </summary>
                public bool Disposed { get; private set; }

                #endregion
                #region Supports

                /// <summary>
                /// Помечаем блок флагом использования
                /// </summary>
                /// <param name="accessIndex">Индекс обращения</param>
                public void Use(int accessIndex)
                {
                    LastAccessIndex = accessIndex;
                    // Use clears the disposed flag, so a reused id is reported again.
                    Disposed = false;
                }

                #endregion
                #region IDisposable

                /// <summary>
                /// Вызов деструктора из IDisposable
                /// </summary>
                public void Dispose()
                {
                    Disposed = true;
                }

                #endregion
            }
        }
    }
}
