using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UspdController
{
	public partial class USPD
	{
		#region Messages

		/// <summary>
		/// Состояние сообщения
		/// </summary>
		public enum MessageState
		{
			/// <summary>
			/// Первоначальное
			/// </summary>
			Initial,
			/// <summary>
			/// Отправка
			/// </summary>
			Sending,
			/// <summary>
			/// Отправлено
			/// </summary>
			Confirm,
		}

		/// <summary>
		/// Базовая кадра связи
		/// </summary>
		public abstract class BaseMessage
		{
			/// <summary>
			/// Смещение ID соединения
			/// </summary>
			protected const int OFFSET_CON_ID = 0;
			
			/// <summary>
			/// Смещение ID пакета
			/// </summary>
			protected const int OFFSET_PCK_ID = 2;
			
			/// <summary>
			/// Смещение ID сообщения в пакете
			/// </summary>
			protected const int OFFSET_N_PACK = 4;
			
			/// <summary>
			/// Смещение размера пакета
			/// </summary>
			protected const int OFFSET_S_PACK = 6;
			
			/// <summary>
			/// Смещение размера сообщения
			/// </summary>
			protected const int OFFSET_S_MESS = 8;
			
			/// <summary>
			/// Смещение размера данных
			/// </summary>
			protected const int OFFSET_DATA = 10;

			/// <summary>
			/// ID пакета
			/// </summary>
			public abstract ushort PacketID { get; set; }
			
			/// <summary>
			/// ID соединения
			/// </summary>
			public abstract ushort ConnectionID { get; set; }
			
			/// <summary>
			/// Является ли данное сообщение подверждением
			/// </summary>
			public virtual bool IsAck { get => false; }
			
			/// <summary>
			/// Понятное название сообщения
			/// </summary>
			public abstract string FriendlyName { get; }


			/// <summary>
			/// Сырое сообщение
			/// </summary>
			public abstract byte[] RawData { get; set; }

			/// <summary>
			/// Вывод сообщения
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				return $"\"{FriendlyName}\":{PacketID}";
			}
		}

		/// <summary>
		/// Базовый класс запроса
		/// </summary>
		public abstract class BaseRequestMessage : BaseMessage
		{
			/// <summary>
			/// Both IDs are filled in by Connection.SendCommand before each first send.
			/// </summary>
			private ushort packet_id = 0;
			private ushort connection_id = 0;

			/// <summary>
			/// Тело запроса
			/// </summary>
			protected abstract byte[] MessageData { get; }

			/// <summary>
			/// ID пакета
			/// </summary>
			public sealed override ushort PacketID { get => packet_id; set => packet_id = value; }
			
			/// <summary>
			/// ID соединения
			/// </summary>
			public sealed override ushort ConnectionID { get => connection_id; set => connection_id = value; }

			/// <summary>
			/// Сырое сообщение
			/// </summary>
			public sealed override byte[] RawData
			{
				get
				{
					var data = MessageData;
					// An ack has no payload and is only the 6-byte header. Any other request gets
					// the 10-byte header, so a 4-byte payload makes a 14-byte datagram.
					var buf = new byte[data == null ? 6 : data.Length + OFFSET_DATA];
					protoSaveUInt16(buf, OFFSET_CON_ID, ConnectionID);
					protoSaveUInt16(buf, OFFSET_PCK_ID, PacketID);
					// Always 0, since each packet carries a single message.
					protoSaveUInt16(buf, OFFSET_N_PACK, 0);
					if (data != null)
					{
						// Packet and message sizes are equal because a packet holds one message.
						protoSaveUInt16(buf, OFFSET_S_PACK, (ushort)data.Length);
						protoSaveUInt16(buf, OFFSET_S_MESS, (ushort)data.Length);
						Array.Copy(data, 0, buf, OFFSET_DATA, data.Length);
					}
					return buf;
				}
				// Requests are built from their fields only, never from raw bytes.
				set => throw new NotSupportedException();
			}

			/// <summary>
			/// Состояние комманды
			/// </summary>
			public MessageState State { get; set; } = MessageState.Initial;
		}

		/// <summary>
		/// Базовый класс приема
		/// </summary>
		public abstract class BaseResponseMessage : BaseMessage
		{
			private ushort pid;
			private ushort cid;
			
			/// <summary>
			/// ID пакета
			/// </summary>
			public sealed override ushort PacketID { get => pid; set => throw new NotSupportedException(); }
			
			/// <summary>
			/// ID соединения
			/// </summary>
			public sealed override ushort ConnectionID { get => cid; set => throw new NotSupportedException(); }

			/// <summary>
			/// Размер нагрузки в сообщении
			/// </summary>
			public ushort MessageLength { get; private set; }
			
			/// <summary>
			/// Размер нагрузки в пакете
			/// </summary>
			public ushort PacketLength { get; private set; }

			/// <summary>
			/// Сырое сообщение
			/// </summary>
			public override byte[] RawData
			{
				// Responses are parse-only.
				get => throw new NotSupportedException();
				set
				{
					if (value == null) throw new ArgumentNullException(nameof(value));
					// 6 bytes is the smallest frame, an ack.
					if (value.Length < 6) throw new ArgumentOutOfRangeException("value length to small");
					cid = protoLoadUInt16(value, OFFSET_CON_ID);
					pid = protoLoadUInt16(value, OFFSET_PCK_ID);
					// Length fields are read only when present: 8 bytes give PacketLength and 10
					// give MessageLength too. Missing ones stay 0.
					if (value.Length < 8) return;
					PacketLength = protoLoadUInt16(value, OFFSET_S_PACK);
					if (value.Length < 10) return;
					MessageLength = protoLoadUInt16(value, OFFSET_S_MESS);
				}
			}

			/// <summary>
			/// Создание нового сообщения
			/// </summary>
			/// <param name="raw_data"></param>
			/// <returns></returns>
			public static BaseResponseMessage Load(byte[] raw_data)
			{
				// Returns null instead of throwing for fewer than 6 bytes. Exactly 6 bytes is an
				// ack, and anything longer is parsed as a command set.
				if (raw_data.Length < 6) return null;
				BaseResponseMessage response;
				if (raw_data.Length == 6)
				{
					response = new ResponseMessageAck();
				}
				else
				{
					response = new ResponseCommands();
				}
				response.RawData = raw_data;
				return response;
			}
		}
		#endregion
		#region Request commands
		/// <summary>
		/// Базовый класс исходящей команды
		/// </summary>
		public abstract class BaseRequestCommand : Command
		{
			/// <summary>
			/// Данные команды
			/// </summary>
			public virtual byte[] Data { get => null; }

			/// <summary>
			/// Буффер для хранения данных
			/// </summary>
			
			protected byte[] buffer = new byte[MAX_DATA_SIZE];
		}
		/// <summary>
		/// Атрибут команды
		/// </summary>
		
		internal sealed class CommandAttribute : Attribute
		{
			/// <summary>
			/// ID команды
			/// </summary>
			public readonly ushort CommandID;
			
			/// <summary>
			/// Понятное имя команды
			/// </summary>
			public readonly string FriendlyName;

			/// <summary>
			/// Конструктор
			/// </summary>
			/// <param name="friendlyName">Понятное имя команды</param>
			/// <param name="commandID">ID команды</param>
			public CommandAttribute(string friendlyName, ushort commandID)
			{
				CommandID = commandID;
				FriendlyName = friendlyName;
			}
		}

		/// <summary>
		/// Команда УСПД
		/// </summary>
		public class Command
		{
			/// <summary>
			/// ID команды
			/// </summary>
			public ushort ID { get => getCommandAttribute()?.CommandID ?? 0; }

			/// <summary>
			/// Получить описатель комады по типу
			/// </summary>
			/// <param name="commandType">Тип команды</param>
			/// <returns></returns>
			
			internal static CommandAttribute getCommandAttribute(Type commandType)
			{
				// With inherit false a derived type does not pick up a base attribute, so a type
				// without its own attribute reports ID 0.
				var attributes = commandType.GetCustomAttributes(typeof(CommandAttribute), false);
				if (attributes == null || attributes.Length == 0) return null;
				return (CommandAttribute)attributes[0];
			}

			/// <summary>
			/// Получить описатель команды
			/// </summary>
			/// <returns></returns>
			internal CommandAttribute getCommandAttribute()
			{
				return getCommandAttribute(GetType());
			}
			/// <inherited/>
			public override string ToString()
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Запрос
		/// </summary>
		public sealed class RequestCommands : BaseRequestMessage
		{
			/// <summary>
			/// Тело запроса
			/// </summary>
			protected sealed override byte[] MessageData
			{
				get
				{
					// Each item is written as its 2-byte command ID followed by its Data. An item
					// with null Data adds only the ID.
					var list = new List<byte>();
					foreach (var c in Items)
					{
						var tmp = new byte[2];
						protoSaveUInt16(tmp, 0, c.ID);
						list.AddRange(tmp);
						tmp = c.Data;
						if (tmp != null) list.AddRange(c.Data);
					}
					return list.ToArray();
				}
			}
			/// <summary>
			/// Понятное имя
			/// </summary>
			public sealed override string FriendlyName { get => "Набор запрашиваемых команд"; }
			/// <summary>
			/// Элементы запроса
			/// </summary>
			public readonly List<BaseRequestCommand> Items = new List<BaseRequestCommand>();
		}

		/// <summary>
		/// Ответ
		/// </summary>
		public sealed class ResponseCommands : BaseResponseMessage
		{
			/// <summary>
			/// Элементы ответа
			/// </summary>
			public BaseResponseCommand[] Items { get => items.ToArray(); }

			
			/// <summary>
			/// Only response types are listed, so request classes sharing an ID never take part in
			/// parsing. The first match by CommandID wins.
			/// </summary>
			private static readonly List<Type> known_response_command = new List<Type>();
			private readonly List<BaseResponseCommand> items = new List<BaseResponseCommand>();

			/// <summary>
			/// A response type must be registered here to be parsed. Unregistered IDs become
			/// UnknownCommand.
			/// </summary>
			static ResponseCommands()
			{
				// Список команд
				known_response_command.Add(typeof(ResponseCommandTestConnect));
				known_response_command.Add(typeof(ResponseCommandBrowseID));
				known_response_command.Add(typeof(ResponseCommandReadCurrent));
				known_response_command.Add(typeof(ResponseCommandWriteCurrent));
				known_response_command.Add(typeof(ResponseCommandReadArhive));
				known_response_command.Add(typeof(ResponseCommandStartLaceFail));
				known_response_command.Add(typeof(ResponseCommandInformation));
				known_response_command.Add(typeof(ResponseCommandStopLace));
				known_response_command.Add(typeof(ResponseCommandTaskCount));
				known_response_command.Add(typeof(ResponseCommandPortState));
				known_response_command.Add(typeof(ResponseCommandStartLace));
				known_response_command.Add(typeof(ResponseCommandBlockLace));
			}

			/// <summary>
			/// Сырое сообщение
			/// </summary>
			public override byte[] RawData
			{
				get => base.RawData;
				set
				{
					base.RawData = value;
					// The items are rebuilt from scratch on every assignment.
					items.Clear();
					// Разбор списка принятых команд
					int offset = OFFSET_DATA;
					// Items carry no length fields, so each Load must advance offset over exactly
					// its own bytes. A wrong size shifts every item after it.
					while (offset < value.Length)
					{
						// With fewer than 2 bytes left, reading the ID throws and DoEvents logs
						// the packet as broken.
						int id = protoLoadUInt16(value, offset);
						bool founded = false;
						offset += 2;
						foreach (var t in known_response_command)
						{
							if (Command.getCommandAttribute(t).CommandID != id) continue;
							var tmp = (BaseResponseCommand)Activator.CreateInstance(t);
							tmp.Load(value, ref offset);
							items.Add(tmp);
							founded = true;
							break;
						}
						// An unknown ID takes the rest of the packet, since its length cannot be
						// known. It is therefore always the last item.
						if (!founded)
						{
							// Не опознанная запись
							var tmp = new UnknownCommand(value.Length - offset);
							tmp.Load(value, ref offset);
							items.Add(tmp);
						}
					}
				}
			}

			/// <summary>
			/// Понятное имя
			/// </summary>
			public sealed override string FriendlyName { get => "Набор принятых команд"; }
		}

		/// <summary>
		/// Подтверждение
		/// </summary>
		public sealed class ResponseMessageAck : BaseResponseMessage
		{
			/// <summary>
			/// Понятное имя
			/// </summary>
			public override string FriendlyName { get => "Подтверждение приема"; }
			
			/// <summary>
			/// Я ACK
			/// </summary>
			public override bool IsAck { get => true; }
		}

		/// <summary>
		/// Запрос подтверждения
		/// </summary>
		public sealed class RequestMessageAck : BaseRequestMessage
		{
			/// <summary>
			/// Понятное имя
			/// </summary>
			public override string FriendlyName { get => "Подтверждение приема"; }
			
			/// <summary>
			/// Тело запроса
			/// </summary>
			protected sealed override byte[] MessageData
			{
				get => null;
			}
			/// <inherit />
			public sealed override bool IsAck { get => true; }
		}
		#endregion
		#region Response commands

		/// <summary>
		/// Неизвестная команда
		/// </summary>
		public sealed class UnknownCommand : BaseResponseCommand
		{
			/// <summary>
			/// Размер данных
			/// </summary>
			public readonly int RawSize;
			
			/// <summary>
			/// Сырые данные
			/// </summary>
			public readonly byte[] RawData;

			/// <summary>
			/// Конструктор объекта
			/// </summary>
			/// <param name="size">размер данных</param>
			public UnknownCommand(int size)
			{
				if (size < 0) throw new ArgumentOutOfRangeException(nameof(size));
				RawSize = size;
				RawData = new byte[size];
			}

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				// Copies as many bytes as were left in the packet at construction.
				Array.Copy(data, index, RawData, 0, RawSize);
				index += RawSize;
			}
		}

		/// <summary>
		/// Базовый класс принятой команды
		/// </summary>
		public abstract class BaseResponseCommand : Command
		{
			/// <summary>
			/// Загрузка данных
			/// </summary>
			/// <param name="data">сырые данные</param>
			/// <param name="index">смещение</param>
			public abstract void Load(byte[] data, ref int index);
		}

		#endregion
		#region Request commands
		#region Request test connection
		/// <summary>
		/// Запрос проверки соединения
		/// </summary>
		[Command("Тест канала связи", 1)]
		public sealed class RequestCommandTestConnect : BaseRequestCommand
		{
			
		}

		/// <summary>
		/// Ответ на проверку соединения
		/// </summary>
		[Command("Тест канала связи", 1)]
		public sealed class ResponseCommandTestConnect : BaseResponseCommand
		{
			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
			}
		}
		#endregion
		#region Request configuration id
		/// <summary>
		/// Запрос ID конфигурации УСПД
		/// </summary>
		[Command("Исп. конфигурация", 2)]
		public sealed class RequestCommandBrowseID : BaseRequestCommand
		{
			
		}

		/// <summary>
		/// Ответ с ID конфигурации УСПД
		/// </summary>
		[Command("Исп. конфигурация", 3)]
		public sealed class ResponseCommandBrowseID : BaseResponseCommand
		{
			/// <summary>
			/// ID конфигурации
			/// </summary>
			public string ConfID;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				// Length-prefixed ASCII string, see protoLoadString.
				ConfID = protoLoadString(data, ref index);
			}

			/// <inheritdoc />
			public override string ToString()
			{
				return string.Format("Используемая конфигурация - {0}.\r\n", ConfID);
			}
		}
		#endregion
		#region Read current
		/// <summary>
		/// Запрос чтения текущих параметров
		/// </summary>
		[Command("Чтение текущих", 6)]
		public sealed class RequestCommandReadCurrent : BaseRequestCommand
		{
			/// <summary>
			/// С подпиской
			/// </summary>
			public bool Subscribe = false;
			
			/// <summary>
			/// Период в секундах
			/// </summary>
			public int Period = 0;
			
			/// <summary>
			/// Узлы
			/// </summary>
			public List<int> NodeID = new List<int>();
			
			/// <summary>
			/// Задания
			/// </summary>
			public List<int> TaskID = new List<int>();
			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Node and task lists are parallel and must have equal counts.
					if (NodeID.Count != TaskID.Count) throw new InvalidOperationException();
					// Layout: subscribe flag (1), period (4, 0 without subscription), count (4),
					// all node IDs, then all task IDs. That is 9 + 8n bytes, so the 1290-byte
					// buffer holds at most n = 160 pairs, and more makes Array.Copy throw.
					int offset = 5;
					buffer[0] = (byte)(Subscribe ? 1 : 0);
					protoSaveUInt32(buffer, 1, Subscribe ? Period : 0);
					protoSaveUInt32(buffer, offset, NodeID.Count);
					offset += 4;
					protoSaveManyUInt32(buffer, ref offset, NodeID.ToArray());
					protoSaveManyUInt32(buffer, ref offset, TaskID.ToArray());
					return protoSplitBytes(buffer, offset);
				}
			}
		}

		/// <summary>
		/// Ответ на запрос чтения текущих параметров
		/// </summary>
		[Command("Текущие показания", 7)]
		public sealed class ResponseCommandReadCurrent : BaseResponseCommand
		{
			/// <summary>
			/// С подпиской
			/// </summary>
			public bool Subscribe;
			
			/// <summary>
			/// Задания
			/// </summary>
			public int[] TaskID;
			
			/// <summary>
			/// Показания
			/// </summary>
			public Parameter[] Values;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				Subscribe = data[index++] != 0;
				// The count is checked against the bytes left at 4 per ID, so a corrupt count
				// cannot allocate a huge array.
				TaskID = new int[protoLoadCount(data, index, 4)];
				index += 4;
				Values = new Parameter[TaskID.Length];
				// All task IDs come first, then one parameter per task in the same order.
				protoLoadManyUInt32(data, ref index, TaskID);
				for (int i = 0; i < Values.Length; i++)
				{
					Values[i] = protoLoadParameter(data, ref index);
				}
			}
			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.AppendFormat("Текущие показания({0}):\r\n", Subscribe ? "с подпиской" : "без подписки");
				for (var i = 0; i < TaskID.Length; i++)
				{
					tmp.AppendFormat("{4}Задание: {0}, Дата: {1}, Качество: {2}, Значение: {3}\r\n", TaskID[i], Values[i].date, Values[i].quality, Values[i].value, LOG_OFFSET);
				}
				return tmp.ToString();
			}
		}
		#endregion
		#region Write current
		/// <summary>
		/// Запрос записи текущих параметров
		/// </summary>
		[Command("Запись текущих", 8)]
		public sealed class RequestCommandWriteCurrent : BaseRequestCommand
		{
			/// <summary>
			/// Узлы
			/// </summary>
			public List<int> NodeID = new List<int>();
			
			/// <summary>
			/// Задания
			/// </summary>
			public List<int> TaskID = new List<int>();
			
			/// <summary>
			/// Записываемые значения
			/// </summary>
			public List<object> Values = new List<object>();
			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// All three lists are parallel.
					if (NodeID.Count != TaskID.Count || TaskID.Count != Values.Count) throw new InvalidOperationException();
					// Layout: count (4), node IDs, task IDs, then each value as a type byte plus
					// its payload. The total must fit MAX_DATA_SIZE.
					var offset = 4;
					protoSaveUInt32(buffer, 0, NodeID.Count);
					protoSaveManyUInt32(buffer, ref offset, NodeID.ToArray());
					protoSaveManyUInt32(buffer, ref offset, TaskID.ToArray());
					for (int i = 0; i < Values.Count; i++)
					{
						protoSaveTypeValue(buffer, ref offset, Values[i]);
					}
					return protoSplitBytes(buffer, offset);
				}
			}
		}

		/// <summary>
		/// Ответ на запрос записи текущих параметров
		/// </summary>
		[Command("Записанные показания", 9)]
		public sealed class ResponseCommandWriteCurrent : BaseResponseCommand
		{
			/// <summary>
			/// Задания
			/// </summary>
			public int[] TaskID;
			
			/// <summary>
			/// Верность записи
			/// </summary>
			public ushort[] Qualities;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				TaskID = new int[protoLoadCount(data, index, 4)];
				index += 4;
				Qualities = new ushort[TaskID.Length];
				protoLoadManyUInt32(data, ref index, TaskID);
				// Qualities are 2 bytes each and follow all task IDs.
				protoLoadManyUInt16(data, ref index, Qualities);
			}
			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.Append("Записанные показания:\r\n");
				for (var i = 0; i < TaskID.Length; i++)
				{
					tmp.AppendFormat("{2}Задание: {0}, Качество: {1}\r\n", TaskID[i], Qualities[i], LOG_OFFSET);
				}
				return tmp.ToString();
			}
		}
		#endregion
		#region Read Archive
		/// <summary>
		/// Запрос чтения архивных параметров
		/// </summary>
		[Command("Чтение архивов", 10)]
		public sealed class RequestCommandReadArhive : BaseRequestCommand
		{
			/// <summary>
			/// С подпиской
			/// </summary>
			public bool Subscribe;
			
			/// <summary>
			/// Тип архива [1..5]
			/// </summary>
			public byte ArchiveType;
			
			/// <summary>
			/// Период в секундах
			/// </summary>
			public int Period;
			
			/// <summary>
			/// Начальная метка
			/// </summary>
			public DateTime StartTime;
			
			/// <summary>
			/// Конечная метка
			/// </summary>
			public DateTime EndTime;
			
			/// <summary>
			/// Узлы
			/// </summary>
			public List<int> NodeID = new List<int>();
			
			/// <summary>
			/// Задания
			/// </summary>
			public List<int> TaskID = new List<int>();

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Checked when the request is serialized, not when the field is set.
					if (ArchiveType < 1 || ArchiveType > 5) throw new ArgumentOutOfRangeException(nameof(ArchiveType));
					if (NodeID.Count != TaskID.Count) throw new InvalidOperationException();
					// Layout: count (4), archive type (1), subscribe flag (1), period (4) only
					// when subscribed, start time (6), end time (6) only without subscription,
					// node IDs, task IDs. Without subscription that is 18 + 8n bytes.
					int offset = 6;
					protoSaveUInt32(buffer, 0, NodeID.Count);
					buffer[4] = ArchiveType;
					buffer[5] = Subscribe ? (byte)1 : (byte)0;
					if (Subscribe)
					{
						protoSaveUInt32(buffer, offset, Period);
						offset += 4;
					}
					protoSaveDateTime(buffer, ref offset, StartTime);
					if (!Subscribe) protoSaveDateTime(buffer, ref offset, EndTime);
					protoSaveManyUInt32(buffer, ref offset, NodeID.ToArray());
					protoSaveManyUInt32(buffer, ref offset, TaskID.ToArray());
					return protoSplitBytes(buffer, offset);
				}
			}
		}

		/// <summary>
		/// Ответ на запрос чтения архивных параметров
		/// </summary>
		[Command("Прочитанные архивы", 11)]
		public sealed class ResponseCommandReadArhive : BaseResponseCommand
		{
			/// <summary>
			/// Задания
			/// </summary>
			public int[] TaskID;
			
			/// <summary>
			/// Показания
			/// </summary>
			public ParameterArray[] Values;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				// Each task has its own parameter list with a 2-byte count.
				TaskID = new int[protoLoadCount(data, index, 4)];
				index += 4;
				Values = new ParameterArray[TaskID.Length];
				protoLoadManyUInt32(data, ref index, TaskID);
				for (int i = 0; i < Values.Length; i++)
				{
					Values[i] = protoLoadParameters(data, ref index);
				}
			}
			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.Append("Прочтенные архивы:\r\n");
				for (var i = 0; i < TaskID.Length; i++)
				{
					tmp.AppendFormat("{1}Задание: {0}:\r\n", TaskID[i], LOG_OFFSET);
					foreach (var p in Values[i])
					{
						tmp.AppendFormat("{0}{0}Дата: {1}, Качество: {2}, Значение: {3}\r\n", LOG_OFFSET, p.date, p.quality, p.value);
					}
				}
				return tmp.ToString();
			}
		}
		#endregion
		#region Set now date and time
		/// <summary>
		/// Запрос установки текущей даты и времени
		/// </summary>
		[Command("Текущее время", 12)]
		public sealed class RequestCommandTimeNow : BaseRequestCommand
		{
			/// <summary>
			/// Текущая дата и время
			/// </summary>
			public DateTime DateTime;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					var offset = 0;
					// 6 bytes, see protoSaveDateTime.
					protoSaveDateTime(buffer, ref offset, DateTime);
					return protoSplitBytes(buffer, offset);
				}
			}
		}
		#endregion
		#region Cancel Task
		/// <summary>
		/// Запрос отмены выполнения заданий от ЦУС
		/// </summary>
		[Command("Отмена заданий", 14)]
		public sealed class RequestCommandCancelTask : BaseRequestCommand
		{
			/// <summary>
			/// Задания для отмены
			/// </summary>
			public List<int> TaskID = new List<int>();

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Layout: count (4) followed by the task IDs.
					var offset = 4;
					protoSaveUInt32(buffer, 0, TaskID.Count);
					protoSaveManyUInt32(buffer, ref offset, TaskID.ToArray());
					return protoSplitBytes(buffer, offset);
				}
			}
		}
		#endregion
		#region Request or response file
		/// <summary>
		/// Запрос файла
		/// </summary>
		[Command("Запрос файла", 15)]
		public sealed class RequestCommandStartLace : BaseRequestCommand
		{
			/// <summary>
			/// код CRC16 файла
			/// </summary>
			public ushort CRC;
			
			/// <summary>
			/// Тип данных [0..2]
			/// </summary>
			public byte DataType;
			
			/// <summary>
			/// Длина файла
			/// </summary>
			public int DataSize;
			
			/// <summary>
			/// Начальный адрес
			/// </summary>
			public int StartAddress;
			
			/// <summary>
			/// Размер блока для передачи
			/// </summary>
			public int BlockSize;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Layout (15 bytes): type (1), size (4), start address (4), block size (4),
					// CRC (2).
					if (DataType > 2) throw new ArgumentOutOfRangeException(nameof(DataType));
					buffer[0] = DataType;
					protoSaveUInt32(buffer, 1, DataSize);
					protoSaveUInt32(buffer, 5, StartAddress);
					protoSaveUInt32(buffer, 9, BlockSize);
					protoSaveUInt16(buffer, 13, CRC);
					return protoSplitBytes(buffer, 15);
				}
			}
		}

		/// <summary>
		/// Ответ с размером и состоянием файла
		/// </summary>
		[Command("Старт чтения файла", 15)]
		public sealed class ResponseCommandStartLace : BaseResponseCommand
		{
			/// <summary>
			/// код CRC16 файла
			/// </summary>
			public ushort CRC;
			
			/// <summary>
			/// Тип данных [0..2]
			/// </summary>
			public byte DataType;
			
			/// <summary>
			/// Длина файла
			/// </summary>
			public int DataSize;
			
			/// <summary>
			/// Начальный адрес
			/// </summary>
			public int StartAddress;
			
			/// <summary>
			/// Размер блока для передачи
			/// </summary>
			public int BlockSize;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				// Same 15-byte layout as the request that shares ID 15.
				DataType = data[index++];
				DataSize = protoLoadUInt32(data, index);
				index += 4;
				StartAddress = protoLoadUInt32(data, index);
				index += 4;
				BlockSize = protoLoadUInt32(data, index);
				index += 4;
				CRC = protoLoadUInt16(data, index);
				index += 2;
			}

			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.AppendFormat("Старт чтения файла - Тип данных: {0}, Общий размер: {1}, Адрес: {2}, Размер блока: {3}.\r\n", DataType, DataSize, StartAddress, BlockSize);
				return tmp.ToString();
			}
		}
		#endregion

		#region Open file failure
		/// <summary>
		/// Ошибка открытия файла
		/// </summary>
		[Command("Ошибка чтения файла", 16)]
		public sealed class ResponseCommandStartLaceFail : BaseResponseCommand
		{
			/// <summary>
			/// Код ошибки
			/// </summary>
			public byte ErrorCode;
			
			/// <summary>
			/// Сообщение об ошибке
			/// </summary>
			public string ErrorMessage;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				// SendFile also reads this command as its start reply, where ErrorCode 0 means
				// accepted.
				ErrorCode = data[index++];
				ErrorMessage = protoLoadString(data, ref index);
			}
			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.AppendFormat("Ошибка чтения файла - Код: {0}, Сообщение: \"{1}\".\r\n", ErrorCode, ErrorMessage);
				return tmp.ToString();
			}
		}
		#endregion

		#region Request and response RTU information
		/// <summary>
		/// Запрос информации о УСПД
		/// </summary>
		[Command("Информация о УСПД", 17)]
		public sealed class RequestCommandInformation : BaseRequestCommand
		{
			
		}

		/// <summary>
		/// Ответ с информацией о УСПД
		/// </summary>
		[Command("Информация о УСПД", 18)]
		public sealed class ResponseCommandInformation : BaseResponseCommand
		{
			/// <summary>
			/// Строки с информацией
			/// </summary>
			public string[] Values;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				// A 1-byte count, so at most 255 strings.
				Values = new string[data[index++]];
				for (int i = 0; i < Values.Length; i++)
				{
					Values[i] = protoLoadString(data, ref index);
				}
			}

			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.Append("Информация о УСПД:\r\n");
				foreach (var x in Values) tmp.AppendFormat("{0}{1}\r\n", LOG_OFFSET, x);
				return tmp.ToString();
			}
		}
		#endregion

		#region Reset RTU
		/// <summary>
		/// Запрос перезагрузки
		/// </summary>
		[Command("Перезагрузка", 19)]
		public sealed class RequestCommandReset : BaseRequestCommand
		{
			/// <summary>
			/// Код перезагрузки
			/// <para>
			/// 0 - норм. работа
			/// </para>
			/// <para>
			/// 1 - норм. перезагрузка
			/// </para>
			/// <para>
			/// 2 - перезагрузка для работы с передвижетелем
			/// </para>
			/// <para>
			/// 3 - перезагрузка для его работы
			/// </para>
			/// <para>
			/// 4 - перезагрузка для работы со станцией
			/// </para>
			/// </summary>
			public byte Reason;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// A single byte. Only the upper bound needs checking, since a byte cannot be
					// negative.
					if (Reason > 4) throw new ArgumentOutOfRangeException(nameof(Reason));
					return new byte[] { Reason };
				}
			}
		}
		#endregion

		#region Request and response block file
		/// <summary>
		/// Запрос-ответ блока файла
		/// </summary>
		[Command("Блок файла", 20)]
		public sealed class RequestCommandBlockLace : BaseRequestCommand
		{
			/// <summary>
			/// ID блока
			/// </summary>
			public int BlockID;
			
			/// <summary>
			/// Данные блока
			/// </summary>
			public byte[] BlockData;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Layout: block ID (4), then the data. The buffer holds 1290 - 4 = 1286 data
					// bytes, so DEFAULT_BLOCK_SIZE 1000 fits.
					protoSaveUInt32(buffer, 0, BlockID);
					Array.Copy(BlockData, 0, buffer, 4, BlockData.Length);
					return protoSplitBytes(buffer, BlockData.Length + 4);
				}
			}
		}

		/// <summary>
		/// Ответ блока файла
		/// </summary>
		[Command("Блок файла", 20)]
		public sealed class ResponseCommandBlockLace : BaseResponseCommand
		{
			/// <summary>
			/// ID блока
			/// </summary>
			public int BlockID;
			/// <summary>
			/// Данные блока
			/// </summary>
			public byte[] BlockData;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				BlockID = protoLoadUInt32(data, index);
				index += 4;
				// The block runs to the end of the packet, so this item must be last, and any
				// bytes after it become part of BlockData.
				BlockData = new byte[data.Length - index];
				Array.Copy(data, index, BlockData, 0, BlockData.Length);
				index += BlockData.Length;
			}
			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.AppendFormat("Блок файла - Код: {0}, Длинна: {1}.\r\n", BlockID, BlockData.Length);
				return tmp.ToString();
			}
		}
		#endregion

		#region Response stop transaction
		/// <summary>
		/// Ответ остановки записи файла
		/// </summary>
		[Command("Остановка прошивки", 21)]
		public sealed class ResponseCommandStopLace : BaseResponseCommand
		{
			/// <summary>
			/// Код ошибки
			/// </summary>
			public byte ErrorCode;
			
			/// <summary>
			/// Сообщение об ошибке
			/// </summary>
			public string ErrorMessage;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				ErrorCode = data[index++];
				ErrorMessage = protoLoadString(data, ref index);
			}

			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.AppendFormat("Стоп прошивки - Код: {0}, Сообщение: \"{1}\".\r\n", ErrorCode, ErrorMessage);
				return tmp.ToString();
			}
		}
		#endregion

		#region Request and response task count
		/// <summary>
		/// Запрос количества активных заданий
		/// </summary>
		[Command("Количество заданий", 22)]
		public sealed class RequestCommandTaskCount : BaseRequestCommand
		{
			
		}

		/// <summary>
		/// Кол-во активных заданий
		/// </summary>
		[Command("Количество заданий", 23)]
		public sealed class ResponseCommandTaskCount : BaseResponseCommand
		{
			/// <summary>
			/// Кол-во заданий
			/// </summary>
			public int TaskCount;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				TaskCount = protoLoadUInt32(data, index);
				index += 4;
			}

			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.AppendFormat("Количество заданий - {0}.\r\n", TaskCount);
				return tmp.ToString();
			}
		}
		#endregion

		#region Change work mode
		/// <summary>
		/// Запрос смены режима работы
		/// </summary>
		[Command("Режим работы", 24)]
		public sealed class RequestCommandWorkMode : BaseRequestCommand
		{
			/// <summary>
			/// 1 - Работа в фоновом режиме
			/// <para>0 - Работа в Low Power режиме</para>
			/// </summary>
			public byte Mode;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Only 0 and 1 are accepted.
					if (Mode > 1) throw new ArgumentOutOfRangeException(nameof(Mode));
					return new byte[] { Mode };
				}
			}
		}
		#endregion
		#region Change port parameters
		/// <summary>
		/// Запрос смены параметров порта
		/// </summary>
		[Command("Параметры порта", 25)]
		public sealed class RequestCommandPortConfig : BaseRequestCommand
		{
			/// <summary>
			/// Номер порта [0..5]
			/// </summary>
			public byte Port;
			
			/// <summary>
			/// Кол-во стоп-бит [1..2]
			/// </summary>
			public byte StopBit;
			/// <summary>
			/// Четность
			/// <para>0 - Нет</para>
			/// <para>1 - Even</para>
			/// <para>2 - Odd</para>
			/// <para>3 - Mark</para>
			/// </summary>
			public byte Parity;
			
			/// <summary>
			/// Бит в байте [5..8]
			/// </summary>
			public byte DataBits;
			/// <summary>
			/// Скорость [300..115200]
			/// </summary>
			public int Speed;
			/// <summary>
			/// Таймаут приема кадра
			/// </summary>
			public ushort TimeOut;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Ranges are checked at serialization. Layout (10 bytes): port (1), speed (4),
					// stop bits (1), parity (1), data bits (1), frame timeout (2).
					if (Port > 5) throw new ArgumentOutOfRangeException(nameof(Port));
					if (Speed < 300 || Speed > 115200) throw new ArgumentOutOfRangeException(nameof(Speed));
					if (StopBit < 1 || StopBit > 2) throw new ArgumentOutOfRangeException(nameof(StopBit));
					if (Parity > 3) throw new ArgumentOutOfRangeException(nameof(Parity));
					if (DataBits < 5 || DataBits > 8) throw new ArgumentOutOfRangeException(nameof(DataBits));
					buffer[0] = Port;
					protoSaveUInt32(buffer, 1, Speed);
					buffer[5] = StopBit;
					buffer[6] = Parity;
					buffer[7] = DataBits;
					protoSaveUInt16(buffer, 8, TimeOut);
					return protoSplitBytes(buffer, 10);
				}
			}
		}
		#endregion

		#region Request and response port state
		/// <summary>
		/// Состояния портов
		/// </summary>	
		[Command("Состояние портов", 26)]
		public sealed class RequestCommandPortState : BaseRequestCommand
		{
			
		}

		/// <summary>
		/// Состояния портов
		/// </summary>	
		[Command("Состояние портов", 27)]
		public sealed class ResponseCommandPortState : BaseResponseCommand
		{
			public byte StateMask;

			/// <inheritdoc />
			public override void Load(byte[] data, ref int index)
			{
				StateMask = data[index++];
			}

			/// <inheritdoc />
			public override string ToString()
			{
				var tmp = new StringBuilder();
				tmp.Append("Состояние портов:\r\n");
				// Bit i of the mask is port i, and ports 0..5 are shown.
				for (int i = 0; i < 6; i++)
				{
					tmp.AppendFormat("{0}Порт: {1} {2}\r\n", LOG_OFFSET, i, (((StateMask >> i) & 1) == 1) ? "открыт" : "закрыт");
				}
				return tmp.ToString();
			}
		}
		#endregion
		#region Change ping parameters
		/// <summary>
		/// Запрос конфигурации пинга
		/// </summary>
		[Command("Параметры пинга", 32)]
		public sealed class RequestCommandPingConfig : BaseRequestCommand
		{
			/// <summary>
			/// Использовать
			/// </summary>
			public bool Use;

			/// <summary>
			/// Интервал пинга
			/// </summary>
			public int Period;

			/// <summary>
			/// Таймаут, если линия перестала передавать данные
			/// </summary>
			public int QuiletPeriod;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Layout (9 bytes): flag (1), period (4), quiet period (4). Both periods are
					// sent as 0 when unused.
					buffer[0] = Use ? (byte)1 : (byte)0;
					protoSaveUInt32(buffer, 1, Use ? Period : 0);
					protoSaveUInt32(buffer, 5, Use ? QuiletPeriod : 0);
					return protoSplitBytes(buffer, 9);
				}
			}
		}
		#endregion

		#region Request file
		/// <summary>
		/// Базовый запрос файла
		/// </summary>
		public class RequestCommandBaseGetFile : BaseRequestCommand
		{
			/// <summary>
			/// Размер блока по умолчанию
			/// </summary>
			public const int DEFAULT_BLOCK_SIZE = 1000;
			
			/// <summary>
			/// Длина фреймов при чтении
			/// <para>Фрейм на 4 блока по 1000 байт</para>
			/// </summary>
			public const int DEFAULT_ALIGN_SIZE = 4 * DEFAULT_BLOCK_SIZE;

			/// <summary>
			/// Начальный адрес
			/// </summary>
			public int StartAddress;

			/// <summary>
			/// Длина данных или кадра
			/// </summary>
			public int DataLength;

			/// <summary>
			/// Данные команды
			/// </summary>
			public override byte[] Data
			{
				get
				{
					// Layout (8 bytes): start address (4) and length (4). This base class has no
					// Command attribute, so only its subclasses carry a valid ID.
					protoSaveUInt32(buffer, 0, StartAddress);
					protoSaveUInt32(buffer, 4, DataLength);
					return protoSplitBytes(buffer, 8);
				}
			}
		}
		/// <summary>
		/// Запрос лога
		/// </summary>
		[Command("Запрос лога", 33)]
		public sealed class RequestCommandGetLog : RequestCommandBaseGetFile
		{
			
		}
		/// <summary>
		/// Запрос структуры
		/// </summary>
		[Command("Запрос структуры", 34)]
		public sealed class RequestCommandGetStruct : RequestCommandBaseGetFile
		{
			
		}
		#endregion
		#endregion
	}
}
