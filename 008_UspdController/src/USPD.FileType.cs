namespace UspdController
{
	public partial class USPD
	{
		/// <summary>
		/// Типы файлов
		/// </summary>
		public enum FileType
		{
			/// <summary>
			/// Файл прошивки
			/// </summary>
			Firmware,
			/// <summary>
			/// Файл лога
			/// </summary>
			Log,
			/// <summary>
			/// Файл структуры
			/// </summary>
			Struct
		}


	}
}
