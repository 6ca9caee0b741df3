/*
 * Sorts a range of an array in place with an introspective sort. There are two versions: a generic
 * one driven by an IComparer and a double one that uses the built-in operators. SortSegment and
 * SortDoubleSegment first even out mirrored pairs, return early when the range is already ordered,
 * and may narrow the range past ordered runs at both ends. What is left goes to a quicksort loop
 * that picks a pivot from five or nine samples, splits the range three ways around it, recurses
 * into the smaller side and loops on the larger. Ranges under twelve elements go to insertion sort
 * or fixed two- and three-element sorts, and a spent depth budget switches to heap sort.
 */
using System.Collections.Generic;

internal class IntrospectiveSort
{
	/// <summary>
	/// Sorts items[start .. start+count-1] ascending by comparer. A count of 0 or 1 returns at
	/// once.
	/// </summary>
	internal static void SortSegment<T>(T[] items, int start, int count, IComparer<T> comparer, bool option = true)
	{
		if (count > 1)
		{
			int low = start;
			int high = start + count - 1;
			T left;
			T right;
			// Swaps each mirrored pair that is out of order, so afterwards items[start+i] is not
			// greater than items[start+count-1-i]. A fully descending range comes out sorted:
			// 5,4,3,2,1 becomes 1,4,3,2,5 and then 1,2,3,4,5.
			for (; low < high; low++, high--)
			{
				left = items[low];
				right = items[high];
				if (comparer.Compare(left, right) > 0)
				{
					items[low] = right;
					items[high] = left;
				}
			}
			low = start;
			// headLength counts the elements of the non-decreasing run that starts at start.
			int headLength = 1;
			left = items[low];
			while (true)
			{
				right = items[low + headLength];
				if (comparer.Compare(left, right) > 0)
				{
					break;
				}
				// If the front run spans the whole range, nothing is left to sort.
				if ((headLength = headLength + 1) >= count)
				{
					return;
				}
				left = right;
			}
			high = start + count - 1;
			// No bounds check is needed in the backward scan below: the front scan found a
			// descent, so this scan stops at or before it.
			int tailLength = 1;
			right = items[high];
			while (true)
			{
				left = items[high - tailLength];
				if (comparer.Compare(left, right) > 0)
				{
					break;
				}
				tailLength++;
				right = left;
			}
			// Narrows only when the two runs together exceed a sixteenth of the range. For count
			// 100, count >> 4 is 6, so head and tail must total at least 7.
			if (headLength + tailLength > (count >> 4))
			{
				// low and high now point at the last element of the head run and the first of the
				// tail run. The loop finds the minimum and maximum of everything from one to the
				// other, inclusive.
				low += headLength - 1;
				high -= tailLength - 1;
				T min = items[low];
				T max = min;
				for (; low <= high; low++)
				{
					left = items[low];
					if (comparer.Compare(left, min) < 0)
					{
						min = left;
					}
					else if (comparer.Compare(left, max) > 0)
					{
						max = left;
					}
				}
				// Moves low back while head elements are greater than min, and high forward while
				// tail elements are less than max; high may end one past the range. The sort then
				// covers low through high - 1.
				low = start + headLength - 1;
				while (low > start && comparer.Compare(min, items[low]) < 0)
				{
					low--;
				}
				while (high < start + count && comparer.Compare(max, items[high]) > 0)
				{
					high++;
				}
				start = low;
				count = high - low;
			}
			// The recursion budget is twice what MathHelper.Log2Floor returns for the narrowed
			// count. IntroSort switches to heap sort when the budget runs out.
			int depthLimit = MathHelper.Log2Floor(count) * 2;
			SortState state = null;
			IntrospectiveSort.IntroSort(items, start, start + count - 1, depthLimit, comparer, state);
		}
	}

	private static void Swap<T>(ref T first, ref T second)
	{
		T temp = first;
		first = second;
		second = temp;
	}

	/// <summary>
	/// Returns a pivot built from five samples: the first and last elements and those a quarter,
	/// half and three quarters in. Only local copies are reordered; the array is untouched. Trace
	/// with samples 3,1,5,2,4 in that order: middle and last swap to 4,5, then middle and first to
	/// 3,4, then first drops to 2 and rises back to 3, the median.
	/// </summary>
	private static T MedianOfFive<T>(T[] items, IComparer<T> comparer, int start, int length)
	{
		int step = length >> 2;
		T first = items[start];
		T quarter = items[start + step];
		T middle = items[start + (length >> 1)];
		T threeQuarter = items[start + length - 1 - step];
		T last = items[start + length - 1];
		if (comparer.Compare(quarter, middle) > 0)
		{
			T temp = quarter;
			quarter = middle;
			middle = temp;
		}
		if (comparer.Compare(threeQuarter, last) > 0)
		{
			T temp = threeQuarter;
			threeQuarter = last;
			last = temp;
		}
		if (comparer.Compare(quarter, threeQuarter) > 0)
		{
			T temp = quarter;
			quarter = threeQuarter;
			threeQuarter = temp;
		}
		if (comparer.Compare(middle, last) > 0)
		{
			T temp = middle;
			middle = last;
			last = temp;
		}
		if (comparer.Compare(middle, first) > 0)
		{
			T temp = middle;
			middle = first;
			first = temp;
		}
		if (comparer.Compare(first, threeQuarter) > 0)
		{
			first = threeQuarter;
			if (comparer.Compare(middle, first) > 0)
			{
				first = middle;
			}
		}
		return first;
	}

	/// <summary>
	/// Returns a pivot picked by a fixed sequence of compare-and-swaps over nine samples. The
	/// samples sit length/8 apart near the start, around the middle and near the end; for length
	/// 4000 the step is 500. As in MedianOfFive, only the local copies move.
	/// </summary>
	private static T MedianOfNine<T>(T[] items, IComparer<T> comparer, int start, int length)
	{
		int step = length >> 3;
		int mid = start + (length >> 1);
		int last = start + length - 1;
		T first = items[start];
		T second = items[start + step];
		T third = items[start + step + step];
		T fourth = items[mid - step];
		T fifth = items[mid];
		T sixth = items[mid + step];
		T seventh = items[mid + step + step];
		T eighth = items[last - step];
		T ninth = items[last];
		if (comparer.Compare(second, third) > 0)
		{
			T temp = second;
			second = third;
			third = temp;
		}
		if (comparer.Compare(first, sixth) > 0)
		{
			T temp = first;
			first = sixth;
			sixth = temp;
		}
		if (comparer.Compare(eighth, ninth) > 0)
		{
			T temp = eighth;
			eighth = ninth;
			ninth = temp;
		}
		if (comparer.Compare(fifth, second) > 0)
		{
			T temp = fifth;
			fifth = second;
			second = temp;
		}
		if (comparer.Compare(fourth, first) > 0)
		{
			T temp = fourth;
			fourth = first;
			first = temp;
		}
		if (comparer.Compare(seventh, eighth) > 0)
		{
			T temp = seventh;
			seventh = eighth;
			eighth = temp;
		}
		if (comparer.Compare(second, third) > 0)
		{
			T temp = second;
			second = third;
			third = temp;
		}
		if (comparer.Compare(first, sixth) > 0)
		{
			T temp = first;
			first = sixth;
			sixth = temp;
		}
		if (comparer.Compare(eighth, ninth) > 0)
		{
			T temp = eighth;
			eighth = ninth;
			ninth = temp;
		}
		if (comparer.Compare(fifth, fourth) > 0)
		{
			T temp = fifth;
			fifth = fourth;
			fourth = temp;
		}
		if (comparer.Compare(sixth, ninth) > 0)
		{
			T temp = sixth;
			sixth = ninth;
			ninth = temp;
		}
		if (comparer.Compare(first, eighth) > 0)
		{
			T temp = first;
			first = eighth;
			eighth = temp;
		}
		if (comparer.Compare(fourth, seventh) > 0)
		{
			T temp = fourth;
			fourth = seventh;
			seventh = temp;
		}
		if (comparer.Compare(second, first) > 0)
		{
			T temp = second;
			second = first;
			first = temp;
		}
		if (comparer.Compare(third, sixth) > 0)
		{
			T temp = third;
			third = sixth;
			sixth = temp;
		}
		if (comparer.Compare(first, eighth) > 0)
		{
			T temp = first;
			first = eighth;
			eighth = temp;
		}
		if (comparer.Compare(first, third) > 0)
		{
			T temp = first;
			first = third;
			third = temp;
		}
		if (comparer.Compare(seventh, first) > 0)
		{
			T temp = seventh;
			seventh = first;
			first = temp;
			if (comparer.Compare(first, third) > 0)
			{
				T temp2 = first;
				first = third;
				third = temp2;
			}
		}
		return first;
	}

	/// <summary>
	/// Sorts items[low..high] inclusive. Each pass of the outer loop does one of three things: it
	/// finishes a small range, it leaves for heap sort once depthLimit is used up, or it
	/// partitions, recurses into the smaller part and keeps looping on the larger. Recursing only
	/// into the smaller part, which is at most half the range, keeps the recursion depth
	/// logarithmic.
	/// </summary>
	private static void IntroSort<T>(T[] items, int low, int high, int depthLimit, IComparer<T> comparer, SortState state)
	{
		int length;
		while (true)
		{
			length = high - low + 1;
			switch (length)
			{
			case 0:
			case 1:
				return;
			case 2:
				IntrospectiveSort.SortTwo<T>(items, low, comparer);
				return;
			case 3:
				IntrospectiveSort.SortThree<T>(items, low, comparer);
				return;
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
			case 11:
				IntrospectiveSort.InsertionSort<T>(items, low, length, comparer);
				return;
			}
			// The budget is decremented before each partition. Reaching zero leaves the loop with
			// length still holding the current range size for the heap sort at the end.
			if ((depthLimit = depthLimit - 1) == 0)
			{
				break;
			}
			// Up to 3000 elements five samples choose the pivot; above that, nine.
			T pivot = ((length <= 3000) ? IntrospectiveSort.MedianOfFive<T>(items, comparer, low, length) : IntrospectiveSort.MedianOfNine<T>(items, comparer, low, length));
			// Partition invariant: [low, lessStart) holds elements equal to the pivot, [lessStart,
			// scanLow) smaller ones, (scanHigh, greaterEnd] larger ones and (greaterEnd, high]
			// equal ones again. The unscanned middle shrinks until scanLow passes scanHigh.
			int lessStart = low;
			int scanLow = lessStart;
			int greaterEnd = high;
			int scanHigh = greaterEnd;
			while (true)
			{
				int lowOrder;
				while (scanLow <= scanHigh && (lowOrder = comparer.Compare(items[scanLow], pivot)) <= 0)
				{
					if (lowOrder == 0)
					{
						IntrospectiveSort.Swap<T>(ref items[lessStart++], ref items[scanLow]);
					}
					scanLow++;
				}
				int highOrder;
				while (scanHigh >= scanLow && (highOrder = comparer.Compare(items[scanHigh], pivot)) >= 0)
				{
					if (highOrder == 0)
					{
						IntrospectiveSort.Swap<T>(ref items[greaterEnd--], ref items[scanHigh]);
					}
					scanHigh--;
				}
				if (scanLow > scanHigh)
				{
					break;
				}
				// Both scans stopped at misplaced elements, a larger one at scanLow and a smaller
				// one at scanHigh. Exchanging them lets both scans continue.
				IntrospectiveSort.Swap<T>(ref items[scanLow++], ref items[scanHigh--]);
			}
			// lessStart past high means the left scan found every element equal to the pivot, so
			// the range is already in order.
			if (lessStart > high)
			{
				return;
			}
			// Swaps the equal block at the front with the end of the smaller-than block, moving
			// only as many elements as the shorter of the two, and does the same at the back, so
			// the range ends as smaller, equal, larger. Trace for 2,1,3,2 with pivot 2: the scans
			// leave lessStart 1, scanLow 2, scanHigh 1 and greaterEnd 2, and one swap at each end
			// gives 1,2,2,3.
			int lessCount = scanLow - lessStart;
			int lowEqualCount = lessStart - low;
			int moveCount = ((lowEqualCount < lessCount) ? lowEqualCount : lessCount);
			for (int index = 0; index < moveCount; index++)
			{
				IntrospectiveSort.Swap<T>(ref items[low + index], ref items[scanLow - index - 1]);
			}
			int greaterCount = greaterEnd - scanHigh;
			int highEqualCount = high - greaterEnd;
			moveCount = ((highEqualCount < greaterCount) ? highEqualCount : greaterCount);
			for (int index = 0; index < moveCount; index++)
			{
				IntrospectiveSort.Swap<T>(ref items[high - index], ref items[scanHigh + index + 1]);
			}
			int partLow;
			int partHigh;
			// The smaller outer part is sorted by recursion and the larger becomes the new
			// low..high. The equal middle block is in its final place and is left out of both.
			if (lessCount < greaterCount)
			{
				partLow = low;
				partHigh = low + lessCount - 1;
				low = high - greaterCount + 1;
			}
			else
			{
				partLow = high - greaterCount + 1;
				partHigh = high;
				high = low + lessCount - 1;
			}
			IntrospectiveSort.IntroSort(items, partLow, partHigh, depthLimit, comparer, null);
		}
		// Reached only when the depth budget ran out.
		IntrospectiveSort.HeapSort<T>(items, low, length, comparer);
	}

	/// <summary>
	/// Sorts items[start .. start+count-1] by heap sort. Slot 0 is held apart while a max-heap is
	/// built over relative positions 1 to count-1, where node i has children 2i and 2i+1. Each
	/// ExtractMax moves the largest of positions 0 through node to position node, and SortThree
	/// finishes the last three. For count 8, nodes 4 to 1 are sifted over positions 1 to 7, then
	/// extraction runs for 7 down to 3.
	/// </summary>
	internal static void HeapSort<T>(T[] items, int start, int count, IComparer<T> comparer)
	{
		switch (count)
		{
		default:
			break;
		case 1:
			return;
		case 2:
			IntrospectiveSort.SortTwo<T>(items, start, comparer);
			return;
		case 3:
			IntrospectiveSort.SortThree<T>(items, start, comparer);
			return;
		}
		int node = count / 2;
		// From here count holds the last relative position, not the length.
		count--;
		for (; node > 0; node--)
		{
			IntrospectiveSort.SiftDown<T>(items, start, node, count, comparer);
		}
		node = count;
		for (; node >= 3; node--)
		{
			IntrospectiveSort.ExtractMax<T>(items, start, node, comparer);
		}
		IntrospectiveSort.SortThree<T>(items, start, comparer);
	}

	/// <summary>
	/// Moves the value at relative position node down the heap that ends at relative position last.
	/// At each level the larger child shifts up until the value is not less than it, and the value
	/// is written once at its final slot.
	/// </summary>
	private static void SiftDown<T>(T[] items, int start, int node, int last, IComparer<T> comparer)
	{
		T value = items[start + node];
		int child = node;
		while (last >= (child = child + child))
		{
			// child != last makes sure the right child, child + 1, is inside the heap before it is
			// compared.
			if (child != last && comparer.Compare(items[start + child], items[start + child + 1]) < 0)
			{
				child++;
			}
			if (comparer.Compare(value, items[start + child]) >= 0)
			{
				break;
			}
			items[start + node] = items[start + child];
			node = child;
		}
		items[start + node] = value;
	}

	/// <summary>
	/// Moves the largest of relative positions 0 through last to position last. The candidates are
	/// slot 0 and the heap root at 1; if the root is larger, slot 0's value is sifted into the heap
	/// in its place. Either way the leaf at last then moves to slot 0, and removing a leaf keeps
	/// the heap over 1 through last - 1 valid.
	/// </summary>
	private static void ExtractMax<T>(T[] items, int start, int last, IComparer<T> comparer)
	{
		T first = items[start];
		T second = items[start + 1];
		if (comparer.Compare(first, second) < 0)
		{
			items[start + 1] = first;
			IntrospectiveSort.SiftDown<T>(items, start, 1, last, comparer);
			items[start] = items[start + last];
			items[start + last] = second;
			return;
		}
		items[start] = items[start + last];
		items[start + last] = first;
	}

	/// <summary>
	/// Sorts items[start .. start+count-1] by insertion. An element not smaller than its left
	/// neighbour costs one comparison. Otherwise the value slides left past every element not
	/// smaller than itself, so equal keys do not keep their order.
	/// </summary>
	internal static void InsertionSort<T>(T[] items, int start, int count, IComparer<T> comparer)
	{
		int last = start + count - 1;
		int index = start;
		while (index < last)
		{
			T value = items[index = index + 1];
			if (comparer.Compare(items[index - 1], value) > 0)
			{
				int position = index;
				for (; position > start; position--)
				{
					T previous = items[position - 1];
					if (comparer.Compare(value, previous) > 0)
					{
						break;
					}
					items[position] = previous;
				}
				items[position] = value;
			}
		}
	}

	/// <summary>
	/// Orders the elements at start and start+1; equal ones stay put.
	/// </summary>
	internal static void SortTwo<T>(T[] items, int start, IComparer<T> comparer)
	{
		T second = items[start + 1];
		if (comparer.Compare(items[start], second) > 0)
		{
			items[start + 1] = items[start];
			items[start] = second;
		}
	}

	/// <summary>
	/// Orders the three elements at start with at most three comparisons. Trace for 3,1,2: second
	/// is not greater than first, and third is not greater than first but is greater than second,
	/// so the result is 1,2,3.
	/// </summary>
	internal static void SortThree<T>(T[] items, int start, IComparer<T> comparer)
	{
		T first = items[start];
		T second = items[start + 1];
		T third = items[start + 2];
		if (comparer.Compare(second, first) > 0)
		{
			if (comparer.Compare(third, second) > 0)
			{
				return;
			}
			if (comparer.Compare(third, first) > 0)
			{
				items[start + 1] = third;
				items[start + 2] = second;
				return;
			}
			items[start] = third;
			items[start + 1] = first;
			items[start + 2] = second;
		}
		else
		{
			if (comparer.Compare(third, first) > 0)
			{
				items[start] = second;
				items[start + 1] = first;
				return;
			}
			if (comparer.Compare(third, second) > 0)
			{
				items[start] = second;
				items[start + 1] = third;
				items[start + 2] = first;
				return;
			}
			items[start] = third;
			items[start + 2] = first;
		}
	}

	/// <summary>
	/// Follows the same steps as SortSegment on a double array, using the operators instead of a
	/// comparer. Some tests are written as negations, such as !(left &lt;= right). Because every
	/// comparison with a NaN is false, a NaN ends the sorted-run scans and keeps low and high
	/// moving in the narrowing loops.
	/// </summary>
	internal static void SortDoubleSegment(double[] items, int start, int count)
	{
		if (count > 1)
		{
			int low = start;
			int high = start + count - 1;
			double left;
			double right;
			for (; low < high; low++, high--)
			{
				left = items[low];
				right = items[high];
				if (left > right)
				{
					items[low] = right;
					items[high] = left;
				}
			}
			low = start;
			int headLength = 1;
			left = items[low];
			while (true)
			{
				right = items[low + headLength];
				if (!(left <= right))
				{
					break;
				}
				if ((headLength = headLength + 1) >= count)
				{
					return;
				}
				left = right;
			}
			high = start + count - 1;
			int tailLength = 1;
			right = items[high];
			while (true)
			{
				left = items[high - tailLength];
				if (!(left <= right))
				{
					break;
				}
				tailLength++;
				right = left;
			}
			if (headLength + tailLength > (count >> 4))
			{
				low += headLength - 1;
				high -= tailLength - 1;
				double min = items[low];
				double max = min;
				for (; low <= high; low++)
				{
					left = items[low];
					if (left < min)
					{
						min = left;
					}
					else if (left > max)
					{
						max = left;
					}
				}
				low = start + headLength - 1;
				while (low > start && !(min >= items[low]))
				{
					low--;
				}
				while (high < start + count && !(max <= items[high]))
				{
					high++;
				}
				start = low;
				count = high - low;
			}
			int depthLimit = MathHelper.Log2Floor(count) * 2;
			SortState state = null;
			IntrospectiveSort.IntroSortDouble(items, start, start + count - 1, depthLimit, state);
		}
	}

	/// <summary>
	/// Same sampling and compare sequence as MedianOfFive, on doubles.
	/// </summary>
	private static double MedianOfFiveDouble(double[] items, int start, int length)
	{
		int step = length >> 2;
		double first = items[start];
		double quarter = items[start + step];
		double middle = items[start + (length >> 1)];
		double threeQuarter = items[start + length - 1 - step];
		double last = items[start + length - 1];
		if (quarter > middle)
		{
			double temp = quarter;
			quarter = middle;
			middle = temp;
		}
		if (threeQuarter > last)
		{
			double temp = threeQuarter;
			threeQuarter = last;
			last = temp;
		}
		if (quarter > threeQuarter)
		{
			double temp = quarter;
			quarter = threeQuarter;
			threeQuarter = temp;
		}
		if (middle > last)
		{
			double temp = middle;
			middle = last;
			last = temp;
		}
		if (middle > first)
		{
			double temp = middle;
			middle = first;
			first = temp;
		}
		if (first > threeQuarter)
		{
			first = threeQuarter;
			if (middle > first)
			{
				first = middle;
			}
		}
		return first;
	}

	/// <summary>
	/// Same sampling and compare sequence as MedianOfNine, on doubles.
	/// </summary>
	private static double MedianOfNineDouble(double[] items, int start, int length)
	{
		int step = length >> 3;
		int mid = start + (length >> 1);
		int last = start + length - 1;
		double first = items[start];
		double second = items[start + step];
		double third = items[start + step + step];
		double fourth = items[mid - step];
		double fifth = items[mid];
		double sixth = items[mid + step];
		double seventh = items[mid + step + step];
		double eighth = items[last - step];
		double ninth = items[last];
		if (second > third)
		{
			double temp = second;
			second = third;
			third = temp;
		}
		if (first > sixth)
		{
			double temp = first;
			first = sixth;
			sixth = temp;
		}
		if (eighth > ninth)
		{
			double temp = eighth;
			eighth = ninth;
			ninth = temp;
		}
		if (fifth > second)
		{
			double temp = fifth;
			fifth = second;
			second = temp;
		}
		if (fourth > first)
		{
			double temp = fourth;
			fourth = first;
			first = temp;
		}
		if (seventh > eighth)
		{
			double temp = seventh;
			seventh = eighth;
			eighth = temp;
		}
		if (second > third)
		{
			double temp = second;
			second = third;
			third = temp;
		}
		if (first > sixth)
		{
			double temp = first;
			first = sixth;
			sixth = temp;
		}
		if (eighth > ninth)
		{
			double temp = eighth;
			eighth = ninth;
			ninth = temp;
		}
		if (fifth > fourth)
		{
			double temp = fifth;
			fifth = fourth;
			fourth = temp;
		}
		if (sixth > ninth)
		{
			double temp = sixth;
			sixth = ninth;
			ninth = temp;
		}
		if (first > eighth)
		{
			double temp = first;
			first = eighth;
			eighth = temp;
		}
		if (fourth > seventh)
		{
			double temp = fourth;
			fourth = seventh;
			seventh = temp;
		}
		if (second > first)
		{
			double temp = second;
			second = first;
			first = temp;
		}
		if (third > sixth)
		{
			double temp = third;
			third = sixth;
			sixth = temp;
		}
		if (first > eighth)
		{
			double temp = first;
			first = eighth;
			eighth = temp;
		}
		if (first > third)
		{
			double temp = first;
			first = third;
			third = temp;
		}
		if (seventh > first)
		{
			double temp = seventh;
			seventh = first;
			first = temp;
			if (first > third)
			{
				double temp2 = first;
				first = third;
				third = temp2;
			}
		}
		return first;
	}

	/// <summary>
	/// Same loop, budget, partition and recursion as IntroSort, with the pivot compared by
	/// operators.
	/// </summary>
	private static void IntroSortDouble(double[] items, int low, int high, int depthLimit, SortState state)
	{
		int length;
		while (true)
		{
			length = high - low + 1;
			switch (length)
			{
			case 0:
			case 1:
				return;
			case 2:
				IntrospectiveSort.SortTwoDouble(items, low);
				return;
			case 3:
				IntrospectiveSort.SortThreeDouble(items, low);
				return;
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
			case 11:
				IntrospectiveSort.InsertionSortDouble(items, low, length);
				return;
			}
			if ((depthLimit = depthLimit - 1) == 0)
			{
				break;
			}
			double pivot = ((length <= 3000) ? IntrospectiveSort.MedianOfFiveDouble(items, low, length) : IntrospectiveSort.MedianOfNineDouble(items, low, length));
			int lessStart = low;
			int scanLow = lessStart;
			int greaterEnd = high;
			int scanHigh = greaterEnd;
			while (true)
			{
				double lowValue;
				// The left scan keeps any value not greater than the pivot and the right scan any
				// value not less than it. A NaN passes both tests, so whichever scan reaches it
				// first passes over it, and it is never counted as equal to the pivot.
				while (scanLow <= scanHigh && !((lowValue = items[scanLow]) > pivot))
				{
					if (lowValue == pivot)
					{
						IntrospectiveSort.Swap<double>(ref items[lessStart++], ref items[scanLow]);
					}
					scanLow++;
				}
				double highValue;
				while (scanHigh >= scanLow && !((highValue = items[scanHigh]) < pivot))
				{
					if (highValue == pivot)
					{
						IntrospectiveSort.Swap<double>(ref items[greaterEnd--], ref items[scanHigh]);
					}
					scanHigh--;
				}
				if (scanLow > scanHigh)
				{
					break;
				}
				IntrospectiveSort.Swap<double>(ref items[scanLow++], ref items[scanHigh--]);
			}
			if (lessStart > high)
			{
				return;
			}
			int lessCount = scanLow - lessStart;
			int lowEqualCount = lessStart - low;
			int moveCount = ((lowEqualCount < lessCount) ? lowEqualCount : lessCount);
			for (int index = 0; index < moveCount; index++)
			{
				IntrospectiveSort.Swap<double>(ref items[low + index], ref items[scanLow - index - 1]);
			}
			int greaterCount = greaterEnd - scanHigh;
			int highEqualCount = high - greaterEnd;
			moveCount = ((highEqualCount < greaterCount) ? highEqualCount : greaterCount);
			for (int index = 0; index < moveCount; index++)
			{
				IntrospectiveSort.Swap<double>(ref items[high - index], ref items[scanHigh + index + 1]);
			}
			int partLow;
			int partHigh;
			if (lessCount < greaterCount)
			{
				partLow = low;
				partHigh = low + lessCount - 1;
				low = high - greaterCount + 1;
			}
			else
			{
				partLow = high - greaterCount + 1;
				partHigh = high;
				high = low + lessCount - 1;
			}
			IntrospectiveSort.IntroSortDouble(items, partLow, partHigh, depthLimit, null);
		}
		IntrospectiveSort.HeapSortDouble(items, low, length);
	}

	/// <summary>
	/// Same layout as HeapSort: slot 0 apart and a max-heap over relative positions 1 to count-1.
	/// </summary>
	private static void HeapSortDouble(double[] items, int start, int count)
	{
		switch (count)
		{
		default:
			break;
		case 1:
			return;
		case 2:
			IntrospectiveSort.SortTwoDouble(items, start);
			return;
		case 3:
			IntrospectiveSort.SortThreeDouble(items, start);
			return;
		}
		int node = count / 2;
		count--;
		for (; node > 0; node--)
		{
			IntrospectiveSort.SiftDownDouble(items, start, node, count);
		}
		node = count;
		for (; node >= 3; node--)
		{
			IntrospectiveSort.ExtractMaxDouble(items, start, node);
		}
		IntrospectiveSort.SortThreeDouble(items, start);
	}

	/// <summary>
	/// Same sift as SiftDown: the larger child moves up until the value is not less than it.
	/// </summary>
	private static void SiftDownDouble(double[] items, int start, int node, int last)
	{
		double value = items[start + node];
		int child = node;
		while (last >= (child = child + child))
		{
			if (child != last && items[start + child] < items[start + child + 1])
			{
				child++;
			}
			if (value >= items[start + child])
			{
				break;
			}
			items[start + node] = items[start + child];
			node = child;
		}
		items[start + node] = value;
	}

	/// <summary>
	/// Same as ExtractMax: the larger of slot 0 and the root goes to last, and the leaf at last
	/// goes to slot 0.
	/// </summary>
	private static void ExtractMaxDouble(double[] items, int start, int last)
	{
		double first = items[start];
		double second = items[start + 1];
		if (first < second)
		{
			items[start + 1] = first;
			IntrospectiveSort.SiftDownDouble(items, start, 1, last);
			items[start] = items[start + last];
			items[start + last] = second;
			return;
		}
		items[start] = items[start + last];
		items[start + last] = first;
	}

	/// <summary>
	/// Same insertion sort as InsertionSort, using the operators.
	/// </summary>
	private static void InsertionSortDouble(double[] items, int start, int count)
	{
		int last = start + count - 1;
		int index = start;
		while (index < last)
		{
			double value = items[index = index + 1];
			if (items[index - 1] > value)
			{
				int position = index;
				for (; position > start; position--)
				{
					double previous = items[position - 1];
					if (value > previous)
					{
						break;
					}
					items[position] = previous;
				}
				items[position] = value;
			}
		}
	}

	private static void SortTwoDouble(double[] items, int start)
	{
		double second = items[start + 1];
		if (items[start] > second)
		{
			items[start + 1] = items[start];
			items[start] = second;
		}
	}

	/// <summary>
	/// Same decision tree as SortThree, using the operators.
	/// </summary>
	private static void SortThreeDouble(double[] items, int start)
	{
		double first = items[start];
		double second = items[start + 1];
		double third = items[start + 2];
		if (second > first)
		{
			if (third > second)
			{
				return;
			}
			if (third > first)
			{
				items[start + 1] = third;
				items[start + 2] = second;
				return;
			}
			items[start] = third;
			items[start + 1] = first;
			items[start + 2] = second;
		}
		else
		{
			if (third > first)
			{
				items[start] = second;
				items[start + 1] = first;
				return;
			}
			if (third > second)
			{
				items[start] = second;
				items[start + 1] = third;
				items[start + 2] = first;
				return;
			}
			items[start] = third;
			items[start + 2] = first;
		}
	}
}
