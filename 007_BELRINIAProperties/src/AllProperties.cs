/*
 * Builds a table of property descriptions keyed by Name, then serves the key list or one entry's
 * value and label arrays. The constructor fills it once; the other methods only read it.
 */
using System.Collections;

namespace BELRINIA.Properties
{
	/// <summary>
	/// Сводка по всем свойствам
	/// </summary>
	public class AllProperties
	{
		private Hashtable properties;

		public AllProperties()
		{
			properties = new Hashtable();
			IProperty prop = new BackgroundColorProperty();
			// Hashtable.Add throws on a repeated key, so every registered Name must differ.
			properties.Add(prop.Name,prop);

			prop =  new ColumnWidthProperty();			
			properties.Add(prop.Name,prop);

			prop = new FontNameProperty();			
			properties.Add(prop.Name,prop);

			prop = new FontSizeProperty();			
			properties.Add(prop.Name,prop);

			prop =  new TextColorProperty();			
			properties.Add(prop.Name,prop);

			prop = new TextOrientationProperty();			
			properties.Add(prop.Name,prop);

			prop = new WrapTextProperty();			
			properties.Add(prop.Name,prop);

			prop =  new TotalProperty();			
			properties.Add(prop.Name,prop);

			prop =  new OnFormulProperty();			
			properties.Add(prop.Name,prop);

			prop =  new textAlignProperty();			
			properties.Add(prop.Name,prop);

			prop =  new verticalAlignProperty();			
			properties.Add(prop.Name,prop);
			
			
			
		}

		public string[] GetNames()
		{
			ArrayList ret = new ArrayList();
			// Hashtable enumeration order is unspecified, so names arrive in no set order.
			foreach(IProperty prop in properties.Values)
			{
				ret.Add(prop.Name);
			}
			return (string[])ret.ToArray(typeof(string));
		}


		public PropertyContent GetContent(string name)
		{
			IProperty prop = (IProperty)properties[name];
			// An unknown name yields null here, so reading Values throws; columnWidth and fontSize
			// throw from their own Values getters.
			return new PropertyContent(prop.Values,prop.Display);		
		
		}
	}
}
