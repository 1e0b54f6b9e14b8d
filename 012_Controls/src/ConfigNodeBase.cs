/*
 * Provides abstract configuration pages that hold a description, a grid-layout flag, a modified
 * flag and extra text, plus a concrete grid page over a fixed array of node configs.
 * ConfigArrayNode takes a typed array once, hands it back from LoadNodes and routes lock checks to
 * a typed overload that subclasses can override.
 */
using System.Drawing;

public abstract class ConfigNodeBase : ConfigPageBase
{
    private readonly bool canActivate;

    private readonly bool usesGridLayout;

    private string description;

    private bool modified;

    private string extraText;

    public abstract void RunWith(ViewContext context, BDConfigTepl.NodeConfig[] nodes);

    public abstract void Run();

    /// <summary>
    /// The third argument is what IsReadOnlyView returns, the fourth becomes the description, and
    /// the fifth, true by default, is what UsesGridLayout returns.
    /// </summary>
    protected ConfigNodeBase(string имяГруппы, Image картинка, bool можнаАктивировать, string контролОтображения = null, bool МногоЛиУВыбор = true)
        : base(имяГруппы, картинка)
    {
        SetDescription(контролОтображения);
        usesGridLayout = МногоЛиУВыбор;
        canActivate = можнаАктивировать;
    }

    private void SetDescription(string value)
    {
        description = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public sealed override bool IsReadOnlyView()
    {
        return canActivate;
    }

    public sealed override bool UsesGridLayout()
    {
        return usesGridLayout;
    }

    internal bool GetModified()
    {
        return modified;
    }

    internal void SetModified(bool value)
    {
        modified = value;
    }

    internal string GetExtraText()
    {
        return extraText;
    }

    internal void SetExtraText(string value)
    {
        extraText = value;
    }
}
internal class ConfigArrayNode<TConfig> : NodeGridPage where TConfig : BDConfigTepl.NodeConfig
{
    private BDConfigTepl.NodeConfig[] nodes;

    public ConfigArrayNode(string имя, Image картинка, TConfig[] каталог)
        : base(имя, картинка)
    {
        if (каталог == null)
        {
            throw new System.ArgumentNullException("каталог");
        }

        // Copying into a new base-typed array means later element replacement in the caller's
        // array does not change what LoadNodes returns; the node objects themselves are shared.
        nodes = new BDConfigTepl.NodeConfig[каталог.Length];
        System.Array.Copy(каталог, nodes, каталог.Length);
    }

    protected sealed override BDConfigTepl.NodeConfig[] LoadNodes()
    {
        return nodes;
    }

    protected sealed override bool IsLocked(BDConfigTepl.NodeConfig node)
    {
        // The cast holds for nodes from LoadNodes because each came from the TConfig array; the
        // typed overload below leaves every node unlocked unless overridden.
        return IsLocked((TConfig)node);
    }

    protected virtual bool IsLocked(TConfig node)
    {
        return false;
    }
}
