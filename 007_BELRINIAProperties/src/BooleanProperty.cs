/*
 * Offers a yes/no choice whose values are the strings of true and false, paired by index with the
 * two labels.
 */
namespace BELRINIA.Properties
{
	/// <summary>
	/// Логическое свойство
	/// </summary>
	public class BooleanProperty:IProperty
	{
		string[] values = new string[]{true.ToString(), false.ToString()};
		string[] displays = new string[]{"Да","Нет"};

		
		/// <summary>
		/// Subclasses override this to set the key that Name returns.
		/// </summary>
		protected virtual string GetName()
		{
			return "BooleanType";
		}
		private string name
		{
			get{return GetName();}
		}
		
		public string Name
		{
			get{return name;}
		}
		
		
		
		public string[] Values
		{
			get{return values;}			
		}

		public string[] Display
		{
			get{return displays;}			
		}

		public BooleanProperty()
		{			

		}


	}
}
