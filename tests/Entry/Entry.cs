/// <summary>
/// The tests' entry program: run once in the tests' domain, it makes that domain's entry
/// assembly an exe, as the main program's is.
/// </summary>
static class Entry
{
    static void Main()
    {
    }
}
