using System;
using System.IO;

internal sealed partial class AnalyticsParametersPanel
{
    internal static partial class SavedState
    {
        /// <summary>
        /// Starts every saved field at its default.
        /// </summary>
        private static void SetDefaults()
        {
            SavedPageIndex = 0;
            SavedPageSize = 0;
            SavedFromDate = null;
            SavedToDate = null;
            SavedSortOrder = null;
        }

        public static void Read(BinaryReader reader)
        {
            SavedPageIndex = reader.ReadInt32();
            SavedPageSize = reader.ReadInt32();
            SavedFromDate = ReadDate(reader);
            SavedToDate = ReadDate(reader);
            SavedSortOrder = reader.ReadBoolean() ? reader.ReadInt32() : (int?)null;
        }

        public static void Write(BinaryWriter writer)
        {
            writer.Write(SavedPageIndex);
            writer.Write(SavedPageSize);
            WriteDate(writer, SavedFromDate);
            WriteDate(writer, SavedToDate);
            writer.Write(SavedSortOrder.HasValue);
            if (SavedSortOrder.HasValue)
                writer.Write(SavedSortOrder.Value);
        }

        private static DateTime? ReadDate(BinaryReader reader)
        {
            return reader.ReadBoolean() ? DateTime.FromBinary(reader.ReadInt64()) : (DateTime?)null;
        }

        private static void WriteDate(BinaryWriter writer, DateTime? date)
        {
            writer.Write(date.HasValue);
            if (date.HasValue)
                writer.Write(date.Value.ToBinary());
        }
    }
}
