/// <summary>
/// Pairs display text with a value; ToString shows the text, or empty.
/// </summary>
internal sealed class NamedValue
{
    public string Text;
    public object Value;

    public override string ToString()
    {
        return Text ?? string.Empty;
    }
}
