/// <summary>
/// Database session that reports connection state, returns a value and closes.
/// </summary>
internal interface IDatabaseSession
{
	bool IsConnected();

	object GetValue();

	void Close();
}
