/*
 * Builds a layered graph of ship upgrades from a balance catalog with a breadth-first walk that
 * uses the nodes list itself as the queue. Each ship appears once as a node, at the depth where it
 * was first reached, while every non-null upgrade option produces an edge, so edges can point back
 * to earlier or same-depth nodes. Catalog ships not reachable from the default ship are added
 * after the main tree.
 */
using System.Collections.Generic;

namespace EVTATOR.UI
{
    public sealed class ShipTreeGraph
    {
        public IReadOnlyList<Node> Nodes => nodes;
        public IReadOnlyList<Edge> Edges => edges;

        readonly List<Node> nodes = new List<Node>();
        readonly List<Edge> edges = new List<Edge>();

        public ShipTreeGraph(GameBalanceCatalog catalog)
        {
            var initial = catalog?.DefaultShip;
            if (initial == null)
            {
                return;
            }

            var seen = new HashSet<ShipDefinition> { initial };
            nodes.Add(new Node(initial, 0));
            Traverse(seen, 0);

            // One past the deepest depth reached, computed once: with a deepest depth of 2, every
            // unreachable ship starts at depth 3 and its first upgrades sit at 4.
            var nextDepth = 1;
            foreach (var node in nodes)
            {
                if (node.Depth >= nextDepth)
                {
                    nextDepth = node.Depth + 1;
                }
            }

            if ((object)catalog.Ships == null)
            {
                return;
            }
            foreach (var ship in catalog.Ships)
            {
                if (ship == null || !seen.Add(ship))
                {
                    continue;
                }
                // All earlier nodes are already expanded, so the walk starts at the new node and
                // covers only what it adds.
                var start = nodes.Count;
                nodes.Add(new Node(ship, nextDepth));
                Traverse(seen, start);
            }
        }

        void Traverse(HashSet<ShipDefinition> seen, int start)
        {
            for (var index = start; index < nodes.Count; index++)
            {
                var parent = nodes[index];
                foreach (var child in parent.Ship.UpgradeOptions)
                {
                    if (child == null)
                    {
                        continue;
                    }
                    edges.Add(new Edge(parent.Ship, child));
                    if (seen.Add(child))
                    {
                        nodes.Add(new Node(child, parent.Depth + 1));
                    }
                }
            }
        }

        public readonly struct Node
        {
            public readonly ShipDefinition Ship;
            public readonly int Depth;

            public Node(ShipDefinition ship, int depth)
            {
                Ship = ship;
                Depth = depth;
            }
        }

        public readonly struct Edge
        {
            public readonly ShipDefinition From;
            public readonly ShipDefinition To;

            public Edge(ShipDefinition from, ShipDefinition to)
            {
                From = from;
                To = to;
            }
        }
    }
}
