using System;
using System.Collections.Generic;

namespace UspdController
{
	public partial class USPD
	{
		/// <summary>
		/// Параметры данных со значением качеством и меткой
		/// </summary>
		public struct Parameter
		{
			/// <summary>
			/// Wire order is date (6 bytes), typed value, then 2-byte quality.
			/// </summary>
			public DateTime date;
			
			public object value;
			
			public ushort quality;
		}
		
		public class ParameterArray : List<Parameter>
		{
			public ParameterArray() : base() { }
		}
	}
}
