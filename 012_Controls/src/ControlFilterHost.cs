using System.Windows.Forms;

using PlatformTools.ext;

public sealed partial class ControlFilterHost : BaseControl, IMessageFilter
{
}
