/*
 * Unit tests for three library parts: a binary heap with removal and in-place priority updates, A*
 * search on hand-built 4-connected grids with obstructed nodes, and tag-set matching against a
 * white list and a black list. Each test builds its input directly and checks the results by value
 * or by node identity.
 */
using System;
using Dravetor.Collections;
using Dravetor.Pathfinding;
using Xunit;

namespace Zeus.Tests.Dravetor
{
    public class BinaryHeapTests
    {
        /// <summary>
        /// Ordered only by its mutable Priority, so changing the field after insertion needs
        /// heap.Update before the heap's order holds again.
        /// </summary>
        class Item : IComparable<Item>
        {
            public int Priority;
            public int CompareTo(Item other) { return Priority.CompareTo(other.Priority); }
        }

        [Fact]
        public void ItemsComeOutInOrderAfterAddRemoveAndUpdate()
        {
            var heap = new BinaryHeap<Item>();
            var items = new Item[6];
            int[] priorities = { 5, 3, 9, 1, 7, 4 };
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new Item { Priority = priorities[i] };
                heap.Add(items[i]);
            }
            // The smallest of 5, 3, 9, 1, 7, 4 is 1, so Front peeks at the minimum without
            // removing it.
            Assert.Equal(1, heap.Front().Priority);

            // Removing by reference returns true for an item that is present, which leaves five
            // items in the heap.
            Assert.True(heap.Remove(items[1]));  // 3 leaves
            items[2].Priority = 0;               // 9 becomes the smallest
            heap.Update(items[2]);

            // Traced: with 3 gone and 9 lowered to 0, draining gives 0, 1, 4, 5, 7 and leaves the
            // heap empty.
            var order = new int[heap.Count];
            for (int i = 0; i < order.Length; i++)
                order[i] = heap.Remove().Priority;
            Assert.Equal(new[] { 0, 1, 4, 5, 7 }, order);
            Assert.Empty(heap);
        }
    }

    public class AStarTests
    {
        // A width x height grid, 4-connected, each step costing 10.
        static AStarNode[,] Grid(int width, int height)
        {
            // All nodes are created before any linking, so the second pass can refer to neighbours
            // that come later in the loop.
            var nodes = new AStarNode[width, height];
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    nodes[x, y] = new AStarNode { x = x, y = y };
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    var links = new System.Collections.Generic.List<AStarNode>();
                    // The bounds checks give corner nodes two links, edge nodes three and the
                    // centre four.
                    if (x > 0) links.Add(nodes[x - 1, y]);
                    if (x < width - 1) links.Add(nodes[x + 1, y]);
                    if (y > 0) links.Add(nodes[x, y - 1]);
                    if (y < height - 1) links.Add(nodes[x, y + 1]);
                    nodes[x, y].connectedNodes = links.ToArray();
                    nodes[x, y].connectedNodesCosts = new int[links.Count];
                    for (int i = 0; i < links.Count; i++) nodes[x, y].connectedNodesCosts[i] = 10;
                }
            return nodes;
        }

        [Fact]
        public void FindsTheCheapestPathRoundObstructedNodes()
        {
            var grid = Grid(3, 3);
            // With (1,0) and (1,1) blocked, the only route runs
            // (0,0),(0,1),(0,2),(1,2),(2,2),(2,1),(2,0): six steps of 10 for a cost of 60, seven
            // nodes, and (1,2) at index 3.
            grid[1, 0].obstructed = true;
            grid[1, 1].obstructed = true;
            // The 9 passed here equals the grid's node count.
            var astar = new AStar(9);

            int cost;
            var path = astar.findPath(grid[0, 0], grid[2, 0], out cost);

            Assert.Equal(60, cost);
            Assert.Equal(7, path.Length);
            Assert.DoesNotContain(path, n => n.obstructed);
            Assert.Same(grid[0, 0], path[0]);
            Assert.Same(grid[1, 2], path[3]);
            Assert.Same(grid[2, 0], path[6]);
        }

        [Fact]
        public void GivesNoPathWhenTheGoalIsWalledOff()
        {
            var grid = Grid(3, 3);
            // The whole middle column is blocked, so the search is expected to return an empty
            // path and a cost of 0, not null.
            for (int y = 0; y < 3; y++) grid[1, y].obstructed = true;
            var astar = new AStar(9);

            int cost;
            var path = astar.findPath(grid[0, 0], grid[2, 2], out cost);

            Assert.Empty(path);
            Assert.Equal(0, cost);
        }
    }

    public class TagSetTests
    {
        [Fact]
        public void MatchesByWhiteListAndBlackList()
        {
            var troop = new TagSet("Ground Melee");
            // "ground" matches "Ground Melee", so matching ignores case, as the lower-cased
            // ToString shows; an empty white list accepts the troop, and a black-listed tag
            // rejects it even when the white list matches.
            Assert.True(troop.Match(new TagSet("ground"), new TagSet("")));
            Assert.False(troop.Match(new TagSet("Air"), new TagSet("")));
            Assert.True(troop.Match(new TagSet(""), new TagSet("")));
            Assert.False(troop.Match(new TagSet("Ground"), new TagSet("Melee")));
            Assert.Equal("ground melee", troop.ToString());
        }
    }
}
