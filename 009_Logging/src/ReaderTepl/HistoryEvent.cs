using System;

namespace ReaderTepl
{
   /// <summary>
    /// Тип события
    /// </summary>
    public enum HistoryEventType
    {
        /// <summary>
        /// Отладочная информация
        /// </summary>
        Debug = 0,
        /// <summary>
        /// Информационное сообщение
        /// </summary>
        Info = 1,
        /// <summary>
        /// Предупреждение
        /// </summary>
        Warning = 2,
        /// <summary>
        /// Ошибка
        /// </summary>
        Error = 3
    }
    /// <summary>
    /// Класс, описывающий событие
    /// </summary>
    public sealed class HistoryEvent
    {

        /// <summary>
        /// Тип события
        /// </summary>
        public HistoryEventType Type { get; private set; }
        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// Время события
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="type">Тип события</param>
        /// <param name="message">Сообщение о событии</param>
        public HistoryEvent(HistoryEventType type, string message)
        {
            // Time is recorded at construction in local time, and it is not part of equality.
            this.Type = type;
            this.Message = message;
            this.Time = DateTime.Now;
        }

        /// <summary>
        /// Проверка равенства объекта другому объекту
        /// </summary>
        /// <param name="obj">Проверяемый объект</param>
        /// <returns>true - объект совпадает, false - объект не совпадает</returns>
        public override bool Equals(object obj)
        {
            // A non-HistoryEvent argument falls back to reference equality.
            HistoryEvent historyEvent = obj as HistoryEvent;
            if (historyEvent == null)
            {
                return base.Equals(obj);
            }

            // Equality compares only Type and Message, so the same message at a different time
            // counts as a repeat.
            return (this.Type == historyEvent.Type) && (this.Message == historyEvent.Message);
        }

        /// <summary>
        /// Функция хэширования
        /// </summary>
        /// <returns>Хэш-код события</returns>
        public override int GetHashCode()
        {
            // A null Message hashes like an empty one, so equal events get equal hashes.
            return this.Type.GetHashCode() + (this.Message??string.Empty).GetHashCode();
        }

        /// <summary>
        /// Преобразование объекта в строку
        /// </summary>
        /// <returns>Строка - описание события</returns>
        public override string ToString()
        {
            return this.Message??string.Empty;
        }
    }
}
