/// <summary>
/// Provides database sessions through its single OpenSession method.
/// </summary>
internal interface ISessionProvider
{
	IDatabaseSession OpenSession();
}
