using System;
using System.Collections;

namespace com.valmeza.rms.lib.compression {
	/// <summary>
	/// A priority queue, that is implemented using C# built in array list
	/// It supports all default behaviours of a proiroty queue (push,pop, peek, etc)
	/// </summary>
	public class PriorityQueue {
		/// <summary>
		/// Priority queue container
		/// </summary>
		protected ArrayList container;

		/// <summary>
		/// reversed is false by default, when set false the highest node goes to the top
		/// when set true the lowest node goes to the top
		/// </summary>
		protected bool reversed;

		/// <summary>
		/// Just an empty cosntructor, this is equvilent to calling this(false)
		/// </summary>
		public PriorityQueue() {
			this.container = new ArrayList();
			this.reversed = false;
		}

		/// <summary>
		/// Standard constructor with reversed parameter to indicate to reverse
		/// the compareto, when reversed == true, it will
		/// bring the low numbers up rather then the high numbers up
		/// </summary>
		/// <param name="reversed">Reversed, default is false</param>
		public PriorityQueue(bool reversed) {
			this.container = new ArrayList();
			this.reversed = reversed;
		}

		/// <summary>
		/// Swap two array list objects index with each-other
		/// </summary>
		/// <param name="index1">The first index</param>
		/// <param name="index2">The second index</param>
		protected void Swap(int index1, int index2) {
			object temp = container[index1];
			container[index1] = container[index2];
			container[index2] = temp;
		}

		/// <summary>
		/// Pushes up nodes towards the heap by binary array indexing
		/// Where the parent node is floor(i-1/2), and left child is 2i + 1 and rigth child 2i + 2
		/// In this implementation IComparable is used in orer to compare the nodes in the array list
		/// </summary>
		/// <param name="nodeIndex"></param>
		protected void Push_up(int nodeIndex) {
			int parentIndex = (nodeIndex - 1)/2; // initial parent node index after pushing an node to the arraylist
			bool compareResult = true;

			// keep pushing up nodes while a swap happened && nodeIndex != 0(root index)
			// Get compareto result from the two nodes, 
			// if reversed is true, then the compare result is inverted
			while (nodeIndex > 0 && compareResult != false) {
				// With reversed set, XOR turns "greater" into "not greater", so a child equal to
				// its parent also moves up. The loop stops at the first comparison without a swap,
				// or at the root.
				compareResult = ((IComparable)container[nodeIndex]).CompareTo(container[parentIndex]) > 0;
				compareResult = (reversed ^ compareResult);
				if (compareResult) Swap(nodeIndex, parentIndex);
				nodeIndex = parentIndex;
				parentIndex = (nodeIndex-1)/2;
			}
		}
		
		/// <summary>
		/// Pushes values downwards the heap tree, depending on the compare to value 
		/// Assuming that the queue is already formed a heap binary tree, (as so by using
		/// Push_up method of this class)
		/// The left index of a parent node is int = 2 * parentNodeIndex + 1, and the right index is 2 * parentNodeIndex + 2
		/// </summary>
		/// <param name="parentIndex">Parent node index to start pushing down from</param>
		protected void Push_down(int parentIndex) {
			int size = container.Count;
			bool swaploc = false;

			// Keep going down if the parent index is smaller then the queue size
			if (parentIndex < size) {
				int son = 2*parentIndex + 1; // Initial left index of the parentIndex

				// if the left node is already larger then the container size, then that node
				// or left node does not exist, then don't proceed further
				if (son < size) {
					if (son+1 < size) {
						// son (left node) is smaller (or bigger) then son+1 (right node) then son++ (take the right node)
						swaploc = ((IComparable) container[son+1]).CompareTo(container[son]) > 0;
						// Pick the child that belongs higher in the heap, using the same reversed
						// rule.
						swaploc = (reversed ^ swaploc); // bitwise XOR using the reversed flag and the compared result, if reversed is true, then reversed ^ 1 = 0
						if (swaploc) son++;
					}

					// compare the parent node and son node (left or right), then perform swap
					swaploc = ((IComparable) container[son]).CompareTo(container[parentIndex]) > 0;
					swaploc = (reversed ^ swaploc); // bitwise XOR using the reversed flag and the compared result, if reversed is true, then reversed ^ 1 = 0

		    		// swaploc stays false when the parent has no children or no swap is needed.
		    		// That ends the recursive push down.
		    		if (swaploc) Swap(son,parentIndex);
				}

				// If no swap needed, then the node is already in place
				// -> stop pushing down and giveup
				if (swaploc) Push_down(son);
			}
		}

		/// <summary>
		/// Number of nodes in the queue
		/// </summary>
		/// <returns>Nroamll bahaviour as normal priority queue</returns>
		public int Size() {
			return this.container.Count;
		}

		/// <summary>
		/// Removes all nodes from the queue
		/// </summary>
		public void Clear() {
			this.container.Clear();
		}

		/// <summary>
		/// Normal behaviour as priority queue
		/// But use the heap algorithm to push the new node up to its place
		/// </summary>
		/// <param name="node">The value to push onto the priority queue</param>
		public void Push(IComparable node) {
			this.container.Add(node);
			Push_up(this.container.Count-1);
		}
		
		/// <summary>
		/// Normal behaviour as priority queue
		/// Removes the top node, moves the last node to index 0
		/// and pushes it down to its place in the heap
		/// </summary>
		public void Pop() {
			// Moving the last node to the root keeps the array a complete tree. On an empty queue,
			// Count-1 is -1 and ArrayList indexing throws, so callers check Size() first.
			Swap(0,container.Count-1);
			container.RemoveAt(container.Count-1);
			Push_down(0);
		}
		
		/// <summary>
		/// Normal behaviour as priority queue
		/// </summary>
		/// <returns>The first node in the queue</returns>
		public object Top() {
			// Throws on an empty queue, because ArrayList index 0 does not exist.
			return this.container[0];
		}
	}
}
