using BDConfigTepl;

/// <summary>
/// Базовый класс, привязанный к типу ноды
/// </summary>
public abstract class NodeTypeBase
{
    /// <summary>
    /// Тип ноды
    /// </summary>
    protected readonly NodeConfig.TypeNodeConfig nodeType;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="nodeType">Тип ноды</param>
    protected NodeTypeBase(NodeConfig.TypeNodeConfig nodeType)
    {
        // Fixed at construction; subclasses cannot change it.
        this.nodeType = nodeType;
    }
}
