/*
 * A yes/no property registered under the OnFormul key via GetName.
 */
namespace BELRINIA.Properties
{
	public class OnFormulProperty: BooleanProperty
	{
		public OnFormulProperty()
		{
			
		}
		protected override string GetName()
		{
			return ProprertyName.OnFormul.ToString();
		}
	}
}
