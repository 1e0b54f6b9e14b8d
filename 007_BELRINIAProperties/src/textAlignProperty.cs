/*
 * Describes horizontal text alignment; the constructor calls the virtual PrepeaProperty, which
 * fills name, values and labels, so a subclass can supply its own set.
 */
namespace BELRINIA.Properties
{
	/// <summary>
	/// Сводка с описанием расположения текста.
	/// </summary>
	public class textAlignProperty:IProperty
	{
		public textAlignProperty()
		{
			PrepeaProperty();
		}

		/// <summary>
		/// Runs from the base constructor, before any subclass constructor body.
		/// </summary>
		protected virtual void PrepeaProperty()
		{
			name = ProprertyName.textAlign.ToString();
			displays = new string[]{"по левому краю","по центру","по правому краю"};
			values = new string[]{"left","center","right"};
		}

		protected string name;
		public string Name
		{
			get{return name;}
		}

		protected string[] values;
		public string[] Values
		{
			get{return values;}
		}

		protected string[] displays;
		public string[] Display
		{
			get{return displays;}
		}
	}
}
