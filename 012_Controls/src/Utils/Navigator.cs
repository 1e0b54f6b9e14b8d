using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// The database node the node belongs to, or null.
        /// </summary>
        public static BDNode FindBDNode(NodeConfig node)
        {
            while (node != null && !(node is BDNode))
                node = node.ParentNode;
            return (BDNode)node;
        }

        public static DictionariesNode FindDictonarys(NodeConfig node) => FindBDNode(node)?.Dictionaries;

        /// <summary>
        /// The nearest ancestor of the given type, or null.
        /// </summary>
        public static NodeConfig FindParent(NodeConfig node, NodeConfig.TypeNodeConfig type)
        {
            for (node = node?.ParentNode; node != null; node = node.ParentNode)
                if (node.typ == type)
                    return node;
            return null;
        }

        /// <summary>
        /// Calls the action for the node and every node under it, parents first.
        /// </summary>
        public static void ReqursiveLoop(NodeConfig node, Action<NodeConfig> action)
        {
            action(node);
            foreach (NodeConfig child in node.ChildNod)
                ReqursiveLoop(child, action);
        }

        /// <summary>
        /// Calls the function for the node and the nodes under it, parents first, until it
        /// returns true for one of them; true when that happened.
        /// </summary>
        public static bool ReqursiveLoop(NodeConfig node, Func<NodeConfig, bool> action)
        {
            return action(node) || node.ChildNod.Any(child => ReqursiveLoop(child, action));
        }

        /// <summary>
        /// ReqursiveLoop over the children each node had when the walk reached it, so the
        /// function may add or remove nodes.
        /// </summary>
        public static bool ReqursiveLoopFix(NodeConfig node, Func<NodeConfig, bool> action)
        {
            NodeConfig[] children = node.ChildNod.ToArray();
            return action(node) || children.Any(child => ReqursiveLoopFix(child, action));
        }
        /// <summary>
        /// The resource parameters of the selected nodes and under them, each once, in tree
        /// order.
        /// </summary>
        public static ResourceParameter[] GetResourceParamFromObjects(NodeConfig.TypeNodeConfig type, NodeConfig[] nodes)
        {
            var parameters = new List<ResourceParameter>();
            foreach (NodeConfig node in nodes)
                ReqursiveLoop(node, (NodeConfig n) =>
                {
                    if (n is ResourceParameter parameter && !parameters.Contains(parameter))
                        parameters.Add(parameter);
                });
            return parameters.ToArray();
        }

        /// <summary>
        /// Takes the items the filter accepts out of the list, in their order, and returns them.
        /// </summary>
        public static IList<T2> FilterRange<T1, T2>(IList<T1> items, Func<T1, bool> filter)
        {
            var range = new List<T2>();
            for (int i = 0; i < items.Count; )
            {
                if (filter(items[i]))
                {
                    range.Add((T2)(object)items[i]);
                    items.RemoveAt(i);
                }
                else
                    i++;
            }
            return range;
        }
    }
}
