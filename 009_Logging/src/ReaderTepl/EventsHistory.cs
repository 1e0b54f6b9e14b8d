using System;
using System.Collections.Generic;

namespace ReaderTepl
{
    /// <summary>
    /// Класс, в котором хранятся события
    /// </summary>
    public class EventsHistory
    {
        #region Fields
        /// <summary>
        /// Базовый индекс в буфере событий
        /// </summary>
        int baseIndex;
        /// <summary>
        /// Список событий
        /// </summary>
        readonly List<HistoryEvent> events;
        /// <summary>
        /// Максимальное количество хранимых событий
        /// </summary>
        readonly int maxEvents = 256;
       #endregion

        #region Properties

        /// <summary>
        /// События
        /// </summary>
        public IEnumerable<HistoryEvent> Events
        {
            // Returns a copy taken under the lock, so callers can enumerate while events are being
            // added.
            get
            {
                lock (this)
                {
                    // Until the buffer is full, the copy keeps insertion order.
                    if (events.Count < maxEvents)
                    {
                        List<HistoryEvent> newEvents = new List<HistoryEvent>(events);
                        return newEvents;
                    }

                    // Once full, the copy is rotated so that it starts after the newest slot. For
                    // example, with maxEvents 4 and baseIndex 0, the result is slots 1, 2, 3
                    // followed by slot 0.
                    int firstItemsCount = maxEvents - baseIndex - 1;
                    int lastItemsCount = baseIndex + 1;

                    HistoryEvent[] orderedEvents = new HistoryEvent[maxEvents];

                    events.CopyTo(baseIndex + 1, orderedEvents, 0, firstItemsCount);
                    events.CopyTo(0, orderedEvents, firstItemsCount, lastItemsCount);

                    return orderedEvents;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Capacity must be positive and replaces the 256 initialiser. baseIndex starts at -1 to
        /// mean nothing has been added yet.
        /// </summary>
        public EventsHistory(int maxEvents)
        {
            if (maxEvents <= 0)
            {
                throw new ArgumentOutOfRangeException("maxEvents");
            }

            this.baseIndex = -1;
            this.maxEvents = maxEvents;
            this.events = new List<HistoryEvent>(maxEvents);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Функция добавления события
        /// </summary>
        /// <param name="historyEvent">Событие</param>
        void AddHistoryEvent(HistoryEvent historyEvent)
        {
            if (historyEvent == null)
            {
                throw new ArgumentNullException("historyEvent");
            }

            lock (this)
            {
                // An event equal to the one in slot baseIndex is dropped, so immediate repeats are
                // not stored again.
                if ((this.baseIndex >= 0) && this.events[this.baseIndex].Equals(historyEvent))
                {
                    return;
                }

                // Wraps around to 0, keeping baseIndex within 0..maxEvents-1; it always points
                // at the newest event.
                if (++baseIndex >= maxEvents)
                {
                    //Перескок на первый элемент
                    baseIndex = 0;
                }

                // The list grows until it reaches capacity; after that, the oldest slot is
                // overwritten in place.
                if (events.Count < maxEvents)
                {
                    events.Add(historyEvent);
                }
                else
                {
                    events[baseIndex] = historyEvent;
                }
            }
        }

        /// <summary>
        /// Добавить отладочное сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Debug(string message)
        {
            AddHistoryEvent(new HistoryEvent(HistoryEventType.Debug, message));
        }
        /// <summary>
        /// Добавить информационное сообщение
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Info(string message)
        {
            AddHistoryEvent(new HistoryEvent(HistoryEventType.Info, message));
        }
        /// <summary>
        /// Добавить предупреждение
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Warning(string message)
        {
            AddHistoryEvent(new HistoryEvent(HistoryEventType.Warning, message));
        }
        /// <summary>
        /// Добавить ошибку
        /// </summary>
        /// <param name="message">Сообщение</param>
        public void Error(string message)
        {
            AddHistoryEvent(new HistoryEvent(HistoryEventType.Error, message));
        }
        #endregion

    }

   
}
