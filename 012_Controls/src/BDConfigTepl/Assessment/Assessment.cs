using System;
using BDConfigTepl.Dictionary;
using ReaderTepl;

namespace BDConfigTepl.Assessment
{
    /// <summary>
    /// Корень мест учета.
    /// </summary>
    public class Nodes : NodeConfig
    {
        public NodeConfig Connects;
        public BDNode ParentBDNode;

        public void AddConnectionGroup(bool value) => throw new NotImplementedException();
    }

    /// <summary>
    /// Место учета.
    /// </summary>
    public class Node : NodeConfig
    {
        public Node(string name, string p2, TypePlaceNode type) => throw new NotImplementedException();

        public ConnectsNode Connects;
        public Resource[] Resource;
        public NodeConfig USPD2;

        public void AddConnectionGroup(bool value) => throw new NotImplementedException();
        public Resource NewResource(TypeResource type) => throw new NotImplementedException();
        public NodeConfig AddUSPD() => throw new NotImplementedException();
        public NodeConfig AddUSPD2() => throw new NotImplementedException();
        public NodeConfig FindConfig() => throw new NotImplementedException();
    }

    public class Resource : NodeConfig
    {
        public TypeResource Type;
        public ResourceGroup[] GroupParametrs;
        public Node ParentNod;

        public ResourceGroup NewResourceGroup(TypeResourceGroup type) => throw new NotImplementedException();
        public ResourceParameter GetPriorityResourceParameter(NodeConfig node, bool deprecateTask) => throw new NotImplementedException();
    }

    public class ResourceGroup : NodeConfig
    {
        public TypeResourceGroup Type;
        public Resource ParentResource;

        public ResourceParameter NewResourceParametr(TypeResourceParameter type) => throw new NotImplementedException();
    }

    public class ResourceParameter : NodeConfig
    {
        public TypeResourceParameter Type;
        public TaskParametr ParametrTasks;
        public PointNode PointNod;
        public bool componentTask;
        public DirectReador TaskReadInterface;
        public DateTime ReadingTime;
        public bool Flag;
        public bool CRC;
        public bool TimeSync;
        public bool Regpod;
        public bool Utro;
        public bool Month;
        public ResourceGroup ParentResourceGroup;

        public void WriteRegister(DirectReador reader) => throw new NotImplementedException();
        public ResourceParameter GetPriorityResourceParameter(NodeConfig node, bool deprecateTask) => throw new NotImplementedException();
    }

    public class ScalesResourceParameter : ResourceParameter
    {
    }

    public class BitResourceParameter : ResourceParameter
    {
    }
}
