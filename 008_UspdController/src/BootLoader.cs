/*
 * Parses a firmware image in Intel HEX text into one flat byte array. The constructor reads lines
 * up to the end record, checking each one's marker and length. It then decodes every line,
 * verifies its checksum and places data records by address, filling gaps with 0xFF. The result
 * lands in FirmwareData at the end, and any format error throws FormatException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UspdController
{
    /// <summary>
    /// Представляет файл прошивки загрузчика
    /// </summary>
    public sealed class BootLoader
    {
        #region Constants

        /// <summary>
        /// Маркер начала строки
        /// </summary>
        private const string PRE_MARKER = @":";

        /// <summary>
        /// Маркер конца последней строки в файле
        /// </summary>
        private const string END_MARKER = @":00000001FF";

        #endregion

        #region Constructor

        /// <summary>
        /// Создает новый экземпляр класса BootLoader
        /// </summary>
        /// <param name="fileName">Полное имя файла прошивки</param>
        public BootLoader(string fileName)
        {
            int i = 0;
            List<string> lines = new List<string>();
            bool separatorFound = false;

            //  Считывание строк из файла в список
            using (TextReader reader = File.OpenText(fileName))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    i++;
                    if (string.IsNullOrEmpty(line))
                    {
                        throw new FormatException(string.Format("Строка {0} пустая", i));
                    }
                    else if (!line.StartsWith(PRE_MARKER))
                    {
                        throw new FormatException(string.Format("На строке {0} не найден маркер", i));
                    }
                    else if (line.Length < 11)
                    {
                        // Eleven characters is the shortest record: the marker plus two hex digits
                        // each for length, type and checksum, and four for offset.
                        throw new FormatException(string.Format("Строка {0} слишком короткая", i));
                    }

                    //  Добавление строки в список
                    lines.Add(line);

                    if (line == END_MARKER)
                    {
                        separatorFound = true;
                        // Reading stops at the end record, so any text after it is never read or
                        // checked.
                        break;
                    }
                }
            }

            // The end record must match exactly, case included; a file without it is treated as
            // truncated.
            if (!separatorFound)
            {
                throw new FormatException(@"Неожиданный конец файла");
            }

            //  Разбор строк из списка
            List<byte> firmwareData = new List<byte>();
            i = 0;
            // ptr holds the address of the last byte written, and LBA holds the base set by the
            // latest type 4 or type 2 record; both carry over between lines.
            uint ptr = 0;
            uint LBA = 0;
            foreach (string line in lines)
            {
                i++;
                uint offset = 0;
                byte recordType = 0;
                byte[] data = null;

                byte dataLength = Convert.ToByte(line.Substring(1, 2), 16);
                // The checksum follows the data, at character 9 plus two digits per data byte.
                byte checkSum = Convert.ToByte(line.Substring(9 + dataLength * 2, 2), 16);
                offset = Convert.ToUInt32(line.Substring(3, 4), 16);
                recordType = Convert.ToByte(line.Substring(7, 2), 16);

                data = new byte[dataLength];
                for (int j = 0; j < dataLength; j++)
                {
                    data[j] = Convert.ToByte(line.Substring(j * 2 + 9, 2), 16);
                }

                //  Расчет и проверка контрольной суммы
                byte[] bytesToCheck = new byte[dataLength + 7];
                bytesToCheck[0] = dataLength;
                bytesToCheck[5] = recordType;
                bytesToCheck[dataLength + 6] = checkSum;
                // Offset is copied in as four bytes, but its upper two are zero because it came
                // from four hex digits. Byte order does not matter for a sum.
                Array.Copy(BitConverter.GetBytes(offset), 0, bytesToCheck, 1, 4);
                Array.Copy(data, 0, bytesToCheck, 6, data.Length);

                byte sum = 0;
                for (int j = 0; j < bytesToCheck.Length; j++)
                {
                    sum += bytesToCheck[j];
                }
                // A valid line's bytes, checksum included, wrap to zero when summed as a byte.
                if (sum != 0)
                {
                    throw new FormatException(string.Format("На строке {0} не сошлась контрольная сумма", i));
                }

                //  Формирование массива
                if (recordType == 4)
                {
                    // The two data bytes are the upper 16 bits of the address, high byte first. For
                    // 00 02 the base is 0x20000.
                    LBA = (uint)(data[0] << 8 | data[1]) << 16;
                }
                else if (recordType == 2)
                {
                    // An extended segment address: the base is the segment times 16.
                    LBA = (uint)(data[0] << 8 | data[1]) << 4;
                }
                else if (recordType == 0)
                {
                    uint currentPtr = LBA + offset;
                    // The array starts at the first data record's address, not at zero. For a gap,
                    // with ptr 0x10F and the next record at 0x120, addresses 0x110 to 0x11F get
                    // sixteen 0xFF bytes. A record starting at or before ptr + 1 gets none.
                    if (ptr > 0)
                    {
                        for (uint j = ptr + 1; j < currentPtr; j++)
                        {
                            firmwareData.Add(0xFF);
                        }
                    }

                    firmwareData.AddRange(data);
                    // ptr now points at the last byte just added: 16 bytes at 0x100 give 0x10F.
                    ptr = currentPtr + (uint)data.Length - 1;
                }
            }

            // Records of other types, the end record among them, pass the checksum test but add no
            // bytes.
            FirmwareData = firmwareData.ToArray();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Отдает данные записанные в файл прошивки
        /// </summary>
        public byte[] FirmwareData { get; private set; }

        #endregion
    }
}
