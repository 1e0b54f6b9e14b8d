/*
 * Grid page of PointNode items titled "ModbusPoint"; a row is locked while its resource parameter
 * is SubLocked.
 */
using BDConfigTepl;

internal sealed class PointNodeGrid : ConfigArrayNode<PointNode>
{
    public PointNodeGrid(PointNode[] nodes) : base("ModbusPoint", Resources2.GetBitmap33(), nodes)
    {
    }

    protected sealed override bool IsLocked(PointNode point)
    {
        return point.ResourceParameter.SubLocked;
    }
}
