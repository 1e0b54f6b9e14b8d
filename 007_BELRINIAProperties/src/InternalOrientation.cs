namespace BELRINIA.Properties
{
	/// <summary>
	/// Ориентация.
	/// </summary>
	public enum InternalOrientation
	{
		/// <summary>
		/// The member order sets the order of TextOrientationProperty values and must match its
		/// display texts.
		/// </summary>
		Horizontal,
		Vertical
	}
}
