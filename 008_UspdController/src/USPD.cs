using System;
using System.IO;
using System.Xml;
using System.Net.Sockets;
using System.Linq;
using System.Text;

namespace UspdController
{
	public partial class USPD
	{
		/// <summary>
		/// Максимальный размер данных команды
		/// </summary>
		private const int MAX_DATA_SIZE = 1290;
		/// <summary>
		/// Отступ при выводе
		/// </summary>
		private const string LOG_OFFSET = "    ";

		// Исключение передачи
		public sealed class TransactException : Exception
		{
			public TransactException(string message) : base(message) { }
		}

		// Вспомогательная функция копирования
		private static byte[] protoSplitBytes(byte[] source, int new_length)
		{
			// Copies the first new_length bytes, and a length beyond the source throws.
			var tmp = new byte[new_length];
			Array.Copy(source, 0, tmp, 0, new_length);
			return tmp;
		}

		// Операции с byte[]
		private static void protoSaveUInt16(byte[] buffer, int index, ushort value)
		{
			// All integer fields go through BitConverter and so use the host's byte order.
			var tmp = BitConverter.GetBytes(value);
			Array.Copy(tmp, 0, buffer, index, tmp.Length);
		}

		private static ushort protoLoadUInt16(byte[] buffer, int index)
		{
			return BitConverter.ToUInt16(buffer, index);
		}

		private static void protoSaveManyUInt16(byte[] buffer, ref int index, ushort[] value)
		{
			foreach (var v in value)
			{
				protoSaveUInt16(buffer, index, v);
				index += 2;
			}
		}

		private static void protoLoadManyUInt16(byte[] buffer, ref int index, ushort[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				value[i] = protoLoadUInt16(buffer, index);
				index += 2;
			}
		}

		private static void protoSaveUInt32(byte[] buffer, int index, int value)
		{
			// Stored as the unsigned bit pattern, so negative ints round-trip through
			// protoLoadUInt32 unchanged.
			var tmp = BitConverter.GetBytes((uint)value);
			Array.Copy(tmp, 0, buffer, index, tmp.Length);
		}

		private static int protoLoadUInt32(byte[] buffer, int index)
		{
			return (int)BitConverter.ToUInt32(buffer, index);
		}

		private static int protoLoadCount(byte[] buffer, int index, int itemSize)
		{
			var count = BitConverter.ToUInt32(buffer, index);
			// The count must fit in the bytes after the 4-byte count field. Example: a 30-byte
			// packet at index 10 with 4-byte items allows at most (30 - 10 - 4) / 4 = 4.
			if (count > (uint)(buffer.Length - index - 4) / (uint)itemSize)
				throw new ArgumentOutOfRangeException(nameof(buffer), "element count exceeds packet size");
			return (int)count;
		}

		private static void protoSaveManyUInt32(byte[] buffer, ref int index, int[] value)
		{
			foreach (var v in value)
			{
				protoSaveUInt32(buffer, index, v);
				index += 4;
			}
		}

		private static void protoLoadManyUInt32(byte[] buffer, ref int index, int[] value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				value[i] = protoLoadUInt32(buffer, index);
				index += 4;
			}
		}

		private static void protoSaveString(byte[] buffer, ref int index, string value)
		{
			// A 2-byte length prefix followed by ASCII bytes. Non-ASCII characters become '?'.
			var tmp = Encoding.ASCII.GetBytes(value);
			protoSaveUInt16(buffer, index, (ushort)tmp.Length);
			Array.Copy(tmp, 0, buffer, index + 2, tmp.Length);
			index += tmp.Length + 2;
		}

		private static string protoLoadString(byte[] buffer, ref int index)
		{
			ushort len = protoLoadUInt16(buffer, index);
			// A length running past the end of the buffer throws.
			var s = Encoding.ASCII.GetString(buffer, index + 2, len);
			index += len + 2;
			return s;
		}
		/// <summary>
		/// Save datetime to propetary format
		/// </summary>
		/// <param name="buffer">Destination array</param>
		/// <param name="index">Destination offset in array</param>
		/// <param name="value">Datetime value</param>
		private static void protoSaveDateTime(byte[] buffer, ref int index, DateTime value)
		{
			// The year is one byte counted from 2000, so only 2000..2255 round-trip. Milliseconds
			// are dropped.
			buffer[index++] = (byte)(value.Year - 2000);
			buffer[index++] = (byte)value.Month;
			buffer[index++] = (byte)value.Day;
			buffer[index++] = (byte)value.Hour;
			buffer[index++] = (byte)value.Minute;
			buffer[index++] = (byte)value.Second;
		}

		/// <summary>
		/// Load datetime from propetary format
		/// </summary>
		/// <param name="buffer">Source array</param>
		/// <param name="index">Source offset in array</param>
		/// <returns></returns>
		private static DateTime protoLoadDateTime(byte[] buffer, ref int index)
		{
			// Invalid fields such as month 0 throw ArgumentOutOfRangeException.
			var d = new DateTime(buffer[index] + 2000, buffer[index + 1], buffer[index + 2], buffer[index + 3], buffer[index + 4], buffer[index + 5]);
			index += 6;
			return d;
		}
		/// <summary>
		/// Serialize typed value to typed byte[]
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="value"></param>
		private static void protoSaveTypeValue(byte[] buffer, ref int index, object value)
		{
			int tmp_offset = 0;
			byte data_type = 0;
			byte[] tmp = null;
			// null is sent as type 0 with no payload, which protoLoadTypeValue reads back as null.
			if (value == null)
			{
				tmp = new byte[0];
			}
			else if (value is Boolean)
			{
				data_type = 3;
				tmp = BitConverter.GetBytes((bool)value);
			}
			else if (value is byte)
			{
				data_type = 6;
				tmp = new byte[] { (byte)value };
			}
			else if (value is short)
			{
				data_type = 7;
				tmp = BitConverter.GetBytes((short)value);
			}
			else if (value is ushort)
			{
				data_type = 8;
				tmp = BitConverter.GetBytes((ushort)value);
			}
			else if (value is int)
			{
				data_type = 9;
				tmp = BitConverter.GetBytes((int)value);
			}
			else if (value is uint)
			{
				data_type = 10;
				tmp = BitConverter.GetBytes((uint)value);
			}
			else if (value is long)
			{
				data_type = 11;
				tmp = BitConverter.GetBytes((long)value);
			}
			else if (value is ulong)
			{
				data_type = 12;
				tmp = BitConverter.GetBytes((ulong)value);
			}
			else if (value is float)
			{
				data_type = 13;
				tmp = BitConverter.GetBytes((float)value);
			}
			else if (value is double)
			{
				data_type = 14;
				tmp = BitConverter.GetBytes((double)value);
			}
			else if (value is DateTime)
			{
				data_type = 16;
				tmp = new byte[6];
				protoSaveDateTime(tmp, ref tmp_offset, (DateTime)value);
			}
			else if (value is string)
			{
				data_type = 18;
				// Sized for the 2-byte prefix plus one byte per char, then trimmed. Example: "abc"
				// gets 8 bytes, of which 5 are used.
				tmp = new byte[((value as string).Length + 1) * 2];
				protoSaveString(tmp, ref tmp_offset, (string)value);
				tmp = protoSplitBytes(tmp, tmp_offset);
			}
			buffer[index] = data_type;
			Array.Copy(tmp, 0, buffer, index + 1, tmp.Length);
			index += tmp.Length + 1;
		}

		/// <summary>
		/// Deserialize typed value from typed byte[]
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private static object protoLoadTypeValue(byte[] buffer, ref int index)
		{
			object value = null;
			// An unlisted type code, 0 included, gives null and consumes only the code byte.
			var type = buffer[index++];
			switch (type)
			{
				case 3: // TYPE_BIT
					// Only the next byte is read, and any non-zero value is true.
					value = BitConverter.ToBoolean(buffer, index);
					index++;
					break;

				case 6: // TYPE_UINT8
					value = buffer[index];
					index++;
					break;

				case 7: // TYPE_INT16
					value = BitConverter.ToInt16(buffer, index);
					index += 2;
					break;

				case 8: // TYPE_UINT16
					value = BitConverter.ToUInt16(buffer, index);
					index += 2;
					break;

				case 9: // TYPE_INT32
					value = BitConverter.ToInt32(buffer, index);
					index += 4;
					break;

				case 10: // TYPE_UINT32
					value = BitConverter.ToUInt32(buffer, index);
					index += 4;
					break;

				case 11: // TYPE_INT64
					value = BitConverter.ToInt64(buffer, index);
					index += 8;
					break;

				case 12: // TYPE_UINT64
					value = BitConverter.ToUInt64(buffer, index);
					index += 8;
					break;

				case 13: // TYPE_FLOAT
					value = BitConverter.ToSingle(buffer, index);
					index += 4;
					break;

				case 14: // TYPE_DOUBLE
					value = BitConverter.ToDouble(buffer, index);
					index += 8;
					break;

				case 16: // TYPE_DATE
					value = protoLoadDateTime(buffer, ref index);
					break;

				case 18: // TYPE_STRING
					value = protoLoadString(buffer, ref index);
					break;
			}
			return value;
		}

		/// <summary>
		/// Сериализация одного параметра
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="value"></param>
		private static void protoSaveParameter(byte[] buffer, ref int index, Parameter value)
		{
			protoSaveDateTime(buffer, ref index, value.date);
			protoSaveTypeValue(buffer, ref index, value.value);
			protoSaveUInt16(buffer, index, value.quality);
			index += 2;
		}

		/// <summary>
		/// Десереализация одного параметра
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private static Parameter protoLoadParameter(byte[] buffer, ref int index)
		{
			var value = new Parameter();
			value.date = protoLoadDateTime(buffer, ref index);
			value.value = protoLoadTypeValue(buffer, ref index);
			value.quality = protoLoadUInt16(buffer, index);
			index += 2;
			return value;
		}
		/// <summary>
		/// Сериализация данных со значением, отклонением и качеством
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="value"></param>
		private static void protoSaveParameters(byte[] buffer, ref int index, ParameterArray value)
		{
			protoSaveUInt16(buffer, index, (ushort)value.Count);
			index += 2;
			foreach (var p in value)
			{
				protoSaveParameter(buffer, ref index, p);
			}
		}

		/// <summary>
		/// Десериализация данных со значением, отклонением и качеством
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private static ParameterArray protoLoadParameters(byte[] buffer, ref int index)
		{
			var value = new ParameterArray();
			// A 2-byte count, so a list holds at most 65535 parameters.
			var count = protoLoadUInt16(buffer, index);
			index += 2;
			for (ushort k = 0; k < count; k++)
			{
				value.Add(protoLoadParameter(buffer, ref index));
			}
			return value;
		}

		/// <summary>
		/// Класс работы с файлами
		/// </summary>
		public static class Utils
		{
			/// <summary>
			/// Функция загрузки содержимого файла
			/// </summary>
			/// <param name="fileType">тип файла</param>
			/// <param name="fileName">имя файла</param>
			/// <param name="errorMessage">выходной параметр сообщения об ошибке</param>
			/// <returns>содержимое файла или null при ошибке</returns>
			public static byte[] GetFileContent(FileType fileType, string fileName, out string errorMessage)
			{
				errorMessage = null;
				switch (fileType)
				{
					case FileType.Firmware:
						try
						{
							return new BootLoader(fileName).FirmwareData;
						}
						catch (FormatException fe)
						{
							errorMessage = fe.Message;
						}
						catch (IOException)
						{
							errorMessage = "Не удалось открыть файл для чтения!";
						}
						break;
					case FileType.Struct:
						try
						{
							var xml = new XmlDocument();
							xml.Load(fileName);
							var declaration = xml.FirstChild as XmlDeclaration;
							// The XML is re-serialized and encoded with the encoding named in its
							// declaration, or utf-8 when there is none.
							return Encoding.GetEncoding(string.IsNullOrEmpty(declaration?.Encoding) ? "utf-8" : declaration.Encoding).GetBytes(xml.OuterXml);
						}
						catch (IOException)
						{
							errorMessage = "Не удалось открыть файл!";
						}
						catch (XmlException)
						{
							errorMessage = "Не удалось загрузить XML документ!";
						}
						break;
					default:
						// Log files cannot be loaded this way.
						throw new ArgumentException("Invalid file type");

				}
				// Reached only after a handled error, and errorMessage then says why.
				return null;
			}
		}

		/// <summary>
		/// Уровни ошибок
		/// </summary>
		public enum LogLevel
		{
			/// <summary>
			/// Отладочная информация
			/// </summary>
			Debug,
			/// <summary>
			/// Общая информация
			/// </summary>
			Notice,
			/// <summary>
			/// Предупреждение
			/// </summary>
			Warning,
			/// <summary>
			/// Критическая ошибка
			/// </summary>
			Error
		}

		/// <summary>
		/// Делегат для вывода сообщений от библиотеки
		/// </summary>
		/// <param name="sender">отправитель сообщения</param>
		/// <param name="message">сообщение</param>
		/// <param name="level">уровень сообщения</param>
		public delegate void LogEventProc(string sender, string message, LogLevel level);
		/// <summary>
		/// Делегат вывода состояния канала связи
		/// </summary>
		/// <param name="data">сырые данные сообщения</param>
		public delegate void LogNetworkProc(byte[] data);

		/// <summary>
		/// Состояние соединения
		/// </summary>
		public enum ConnectionState
		{
			/// <summary>
			/// Завершено
			/// </summary>
			Disconnected,
			/// <summary>
			/// Устанавливается
			/// </summary>
			Connecting,
			/// <summary>
			/// Установлено
			/// </summary>
			Connected,
		}
	}
}
