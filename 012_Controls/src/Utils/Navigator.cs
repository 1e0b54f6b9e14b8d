using System;
using System.Collections.Generic;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;

namespace Utils
{
    /// <summary>
    /// Обход дерева конфигурации.
    /// </summary>
    public static class Navigator
    {
        public static BDNode FindBDNode(NodeConfig node) => throw new NotImplementedException();
        public static DictionariesNode FindDictonarys(NodeConfig node) => throw new NotImplementedException();
        public static NodeConfig FindParent(NodeConfig node, NodeConfig.TypeNodeConfig type) => throw new NotImplementedException();
        public static void ReqursiveLoop(NodeConfig node, Action<NodeConfig> action) => throw new NotImplementedException();
        public static void ReqursiveLoop(NodeConfig node, Func<NodeConfig, bool> action) => throw new NotImplementedException();
        public static void ReqursiveLoopFix(NodeConfig node, Func<NodeConfig, bool> action) => throw new NotImplementedException();
        public static ResourceParameter[] GetResourceParamFromObjects(NodeConfig.TypeNodeConfig type, NodeConfig[] nodes) => throw new NotImplementedException();
        public static IList<T2> FilterRange<T1, T2>(IList<T1> items, Func<T1, bool> filter) => throw new NotImplementedException();
    }
}
