/*
 * Runs A* search over a graph of AStarNode objects linked through connectedNodes, with a per-edge
 * cost array. findPath seeds a min-heap ordered by f with the start node, then repeatedly pops the
 * cheapest node, closes it and expands its neighbours. addConnectedNodes computes g, the heuristic
 * h and f for each neighbour. Every touched node is logged in _accessedNodes so resetNodes can
 * clear its search state afterwards. Because that state lives on the nodes themselves, searches
 * over the same graph must not overlap, and the path is rebuilt by following parent links back
 * from the end.
 */
using UnityEngine;

using System;

using Dravetor.Collections;

namespace Dravetor.Pathfinding
{
    public class AStar
    {
        public struct HeuristicCostData
        {
            public int startX;
            public int startY;

            public int endX;
            public int endY;

            public int movementCost;
        }

        /// <summary>
        /// Each node is logged at most once per search, so mapLength must be at least the number of
        /// nodes a search can reach.
        /// </summary>
        private AStarNode[] _accessedNodes;
        private int _accessedNodesLength;

        private BinaryHeap<AStarNode> _openHeap;

        private int movementXCost = 7;
        private int movementYCost = 7;
        private int movementDiagonalCost = 14;

        /// <summary>
        /// Defaults to 14-(7+7)=0, making the default heuristic plain weighted Manhattan. Each cost
        /// setter recomputes it.
        /// </summary>
        private int movementDiagonalMinusXY;

        /// <summary>
        /// Only forwarded to a custom heuristic function.
        /// </summary>
        public int MovementCost { get; set; }

        private Func<HeuristicCostData, int> heuristCostFunction;

        public AStar(int mapLength, Func<HeuristicCostData, int> heuristCostFunction)
        {
            this._openHeap = new BinaryHeap<AStarNode>(mapLength);
            this._accessedNodes = new AStarNode[mapLength];
            this._accessedNodesLength = 0;
            this.movementDiagonalMinusXY = this.movementDiagonalCost - (this.movementXCost + this.movementYCost);


            this.heuristCostFunction = heuristCostFunction;

        }

        public AStar(int mapLength) : this(mapLength, null)
        { }

        /// <summary>
        /// After this, findPath fails because the heap and node log are gone.
        /// </summary>
        public void dispose()
        {
            this._accessedNodes = null;
            this._accessedNodesLength = 0;
            if(this._openHeap != null)
            {
                this._openHeap.Clear();
                this._openHeap = null;
            }
            
        }

        public int MovementXCost
        {
            get
            {
                return movementXCost;
            }

            set
            {
                movementXCost = value;
                this.movementDiagonalMinusXY = this.movementDiagonalCost - (this.movementXCost + this.movementYCost);
            }
        }

        public int MovementYCost
        {
            get
            {
                return movementYCost;
            }

            set
            {
                movementYCost = value;
                this.movementDiagonalMinusXY = this.movementDiagonalCost - (this.movementXCost + this.movementYCost);
            }
        }

        public int MovementDiagonalCost
        {
            get
            {
                return movementDiagonalCost;
            }

            set
            {
                movementDiagonalCost = value;
                this.movementDiagonalMinusXY = this.movementDiagonalCost - (this.movementXCost + this.movementYCost);
            }
        }

        public AStarNode[] findPath(AStarNode start, AStarNode end)
        {
            int pClosed;
            return this.findPath(start, end, true, out pClosed);
        }

        public AStarNode[] findPath(AStarNode start, AStarNode end, out int pathCost)
        {
            return this.findPath(start, end, true, out pathCost);
        }

        /// <summary>
        /// Identical start and end returns a one-node path costing 0. An empty array with cost 0
        /// means no path.
        /// </summary>
        public AStarNode[] findPath(AStarNode start, AStarNode end, bool checkObstructions, out int pathCost)
        {
            if (start == end)
            {
                pathCost = 0;
                return new AStarNode[] { start };
            }

            this._openHeap.Clear();
            // The start node keeps its own g, which is 0 on a fresh or cleared node.
            this._openHeap.Add(start);
            this._accessedNodes[_accessedNodesLength] = start;
            this._accessedNodesLength++;


            while (this.
                _openHeap.Count > 0)
            {
                AStarNode currentNode = this._openHeap.Remove();
                currentNode.onClosedList = true;
                // The goal is recognised by coordinates, but the path and cost are read from the
                // end object.
                if (currentNode.x == end.x && currentNode.y == end.y)
                {
                    AStarNode[] finalPath = this.extractPath(end);
                    pathCost = end.g;

                    // Extraction and cost must happen before reset, since Clear nulls parent and
                    // zeroes g.
                    this.resetNodes();
                    return finalPath;
                }

                this.addConnectedNodes(currentNode, end, checkObstructions);
            }

            this.resetNodes();
            pathCost = 0;
            return new AStarNode[0];
        }

        /// <summary>
        /// Clears only nodes touched by this search, so the cost scales with nodes visited, not
        /// with map size.
        /// </summary>
        private void resetNodes()
        {
            for (int i = 0; i < this._accessedNodesLength; i++)
            {
                this._accessedNodes[i].Clear();
            }
            this._accessedNodesLength = 0;
        }

        private void addConnectedNodes(AStarNode parent, AStarNode endNode, bool checkObstructions)
        {
            AStarNode[] children = parent.connectedNodes;
            int m = children.GetLength(0);
            AStarNode child;
            for (int i = 0; i < m; i++)
            {
                child = children[i];
                //already closed discard it
                if (child.onClosedList)
                    continue;
                //it's a wall or something discard it
                if (child.obstructed && checkObstructions)
                    continue;

                //score = parent score + cost of the move to the child
                int score = parent.g + parent.connectedNodesCosts[i];


                // A cheaper route to an open node only lowers g and f while h stays fixed, which
                // is why sifting up in BinaryHeap.Update is enough.
                if (child.onOpenList)
                {


                    //if the child node node is already in the open list and F score from new parent + cost less that old parent + cost then update it
                    if (score
                        < child.g)
                    {
                        child.parent = parent;
                        // h, the heuristic, is calculated only once
                        if (child.h < 0)
                        {
                            throw new System.Exception("Should already be set!");
                        }
                        child.g = score;
                        child.f = child.h + score;// recalculate f with new parent
                        this._openHeap.Update(child);
                    }
                }
                else
                {
                    //add it into the mix for path finding
                    child.parent = parent;

                    if(heuristCostFunction == null) {
                        child.h = this.ChebyshevDistanceHeuristic(child.x, child.y, endNode.x, endNode.y);
                    } else {
                        HeuristicCostData heuristicCostData;
                        heuristicCostData = new HeuristicCostData();
                        heuristicCostData.startX = child.x;
                        heuristicCostData.startY = child.y;
                        heuristicCostData.endX = endNode.x;
                        heuristicCostData.endY = endNode.y;
                        heuristicCostData.movementCost = MovementCost;
                        child.h = this.heuristCostFunction(heuristicCostData);
                    }
                    child.g = score;
                    child.f = child.h + score;// recalculate f with new parent
                    child.onOpenList = true;
                    this._openHeap.Add(child);
                    // Logged so resetNodes will clear it.
                    this._accessedNodes[_accessedNodesLength] = child;
                    this._accessedNodesLength++;
                }
            }
        }

        /// <summary>
        /// Extract the path from the end node
        /// </summary>
        /// <param name="endNode"> the end node</param>
        /// <returns></returns>
        private AStarNode[] extractPath(AStarNode endNode)
        {
            // Counts the chain first, then fills backward so index 0 is the start. For example,
            // end←B←start gives [start, B, end].
            int length = 1;

            //count 
            AStarNode parent = endNode;
            while (parent.parent != null)
            {
                parent = parent.parent;
                length++;
            }
            parent = endNode;
            AStarNode[] path = new AStarNode[length];
            for (int i = length - 1; i >= 0; i--)
            {
                path[i] = parent;
                parent = parent.parent;
            }
            return path;
        }

        /// <summary>
        /// With the default costs, dx=3 and dy=1 give 3*7+1*7=28.
        /// </summary>
        private int ManhattanDistanceHeuristic(int currentX, int currentY, int targetX, int targetY)
        {
            int dx = Math.Abs(currentX - targetX);
            int dy = Math.Abs(currentY - targetY);
            return ((dx) * movementXCost + (dy) * movementYCost);
        }

        private int ChebyshevDistanceHeuristic(int currentX, int currentY, int targetX, int targetY)
        {
            int dx = Math.Abs(currentX - targetX);
            int dy = Math.Abs(currentY - targetY);
            // Each diagonal step replaces an X plus a Y step. With a diagonal cost of 10 the
            // correction is 10-14=-4, so dx=3, dy=1 gives 21+7-4=24, i.e. two straight steps plus
            // one diagonal.
            return ((dx) * movementXCost + (dy) * movementYCost + movementDiagonalMinusXY * (Math.Min(dx, dy)));
        }
    }

    /// <summary>
    /// Holds grid position, graph links and per-search state. CompareTo uses only f, so the heap
    /// orders nodes by f and treats equal-f nodes as equal.
    /// </summary>
    public class AStarNode : IComparable<AStarNode>
    {
        public int x, y;
        //Cost to target
        internal int h;
        /// <summary>
        /// Estimated total cost, g + h.
        /// </summary>
        internal int f;
        /// <summary>
        /// Cost accumulated from the start along the current parent chain.
        /// </summary>
        internal int g;

        public AStarNode[] connectedNodes;
        public int[] connectedNodesCosts;

        internal AStarNode parent;

        /// <summary>
        /// Open means queued in the heap; closed means popped and finalised.
        /// </summary>
        internal bool onOpenList;
        internal bool onClosedList;

        /// <summary>
        /// Skipped during expansion only when checkObstructions is true.
        /// </summary>
        public bool obstructed;

        public AStarNode()
        {
        }

        /// <summary>
        /// Resets search state only; position, links and obstruction stay.
        /// </summary>
        public void Clear()
        {
            this.f = 0;
            this.g = 0;
            this.h = 0;
            this.parent = null;
            this.onOpenList = false;
            this.onClosedList = false;
        }

        /// <summary>
        /// Uses reference equality and returns the index that also selects the edge cost in
        /// connectedNodesCosts, or -1.
        /// </summary>
        public int IndexOf(AStarNode node)
        {
            int connectedNodesLength = connectedNodes.GetLength(0);
            for (int i = 0; i < connectedNodesLength; i++)
            {
                if (node == connectedNodes[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public int CompareTo(AStarNode node)
        {
            if (this.f < node.f)
                return -1;
            else if (this.f > node.f)
                return 1;
            return 0;
        }

        public static bool PositionsEqual(AStarNode left, AStarNode right)
        {
            return left.x == right.x && left.y == right.y;
        }
    }
}
