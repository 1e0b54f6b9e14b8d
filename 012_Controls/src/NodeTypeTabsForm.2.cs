using System;

internal sealed partial class NodeTypeTabsForm
{
    private void ApplyConfiguration(AssessmentPanel panel) => throw new NotImplementedException();
}
