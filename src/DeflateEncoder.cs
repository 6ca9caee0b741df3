/// <summary>
/// Turns a sequence of literal bytes and back-references into DEFLATE-compressed bytes on a stream.
/// Callers call Reset with a stream, feed AddLiteral and AddMatch, may call Flush to end a block,
/// and call Finish last. Each add counts symbol frequencies and appends a tag to a block buffer,
/// with match details kept in a parallel list. When the buffer fills, or on Flush or Finish,
/// WriteBlock builds dynamic Huffman trees and prices them against the shared fixed trees. It then
/// writes the cheaper block and clears the block state. Bits are packed least significant first by
/// WriteBits into a byte buffer that goes to the stream when full.
/// </summary>
internal class DeflateEncoder
	{
		/// <summary>
		/// Holds a code length and a bit-reversed code for each symbol; a length of zero means the
		/// symbol has no code.
		/// </summary>
		internal class CodeTree
		{
			private readonly byte[] lengths;

			private readonly int[] codes;

			internal byte[] Lengths()
			{
				return lengths;
			}

			internal int[] Codes()
			{
				return codes;
			}

			internal CodeTree(int size)
			{
				lengths = new byte[size];
				codes = new int[size];
			}

			/// <summary>
			/// Returns one past the last symbol with a nonzero length, but never less than
			/// minLength. If the last nonzero literal length is at 260, GetTrimmedLength(257) gives
			/// 261; an all-zero distance tree with minLength 1 gives 1.
			/// </summary>
			internal int GetTrimmedLength(int minLength)
			{
				byte[] values = lengths;
				int length = values.Length;
				for (; length > minLength; length--)
				{
					if (values[length - 1] != 0)
					{
						break;
					}
				}
				return length;
			}
		}

		/// <summary>
		/// Builds length-limited canonical Huffman codes into its three trees, reusing the same
		/// scratch arrays and heap for every build, so builds on one instance must not overlap.
		/// </summary>
		internal class HuffmanBuilder
		{
			private const int MaxNodes = 571;

			internal readonly DeflateEncoder.CodeTree LiteralTree;

			internal readonly DeflateEncoder.CodeTree DistanceTree;

			internal readonly DeflateEncoder.CodeTree CodeLengthTree;

			/// <summary>
			/// Together with depths, indexed by node: 286 leaf slots, then merged nodes numbered
			/// from 286 upward.
			/// </summary>
			private int[] parents;

			private int[] depths;

			private int[] lengthCounts;

			private int[] nextCodes;

			private DeflateEncoder.MinHeap heap;

			/// <summary>
			/// The dynamic instance sizes its literal tree to 286 symbols and leaves the lengths to
			/// Build. The fixed instance fills the 288 fixed DEFLATE literal lengths and thirty
			/// 5-bit distance lengths, then generates their codes once here.
			/// </summary>
			internal HuffmanBuilder(bool isDynamic)
			{
				parents = new int[571];
				depths = new int[571];
				heap = new DeflateEncoder.MinHeap(286);
				lengthCounts = new int[16];
				nextCodes = new int[16];
				int literalSize = isDynamic ? 286 : 288;
				LiteralTree = new DeflateEncoder.CodeTree(literalSize);
				DistanceTree = new DeflateEncoder.CodeTree(30);
				CodeLengthTree = new DeflateEncoder.CodeTree(19);
				if (!isDynamic)
				{
					byte[] treeLengths = LiteralTree.Lengths();
					for (int symbol = 0; symbol < treeLengths.Length; symbol++)
					{
						treeLengths[symbol] = (byte)((symbol < 144) ? 8 : ((symbol < 256) ? 9 : ((symbol < 280) ? 7 : 8)));
					}
					GenerateCodes(LiteralTree);
					treeLengths = DistanceTree.Lengths();
					for (int symbol = 0; symbol < treeLengths.Length; symbol++)
					{
						treeLengths[symbol] = 5;
					}
					GenerateCodes(DistanceTree);
				}
			}

			/// <summary>
			/// Replaces the tree's lengths from frequencies, capped near maxLength bits, then
			/// derives codes; BuildLimited may change the caller's frequencies.
			/// </summary>
			internal void Build(DeflateEncoder.CodeTree tree, int[] frequencies, int maxLength)
			{
				BuildLimited(frequencies, tree.Lengths(), maxLength);
				GenerateCodes(tree);
			}

			internal void GenerateCodes(DeflateEncoder.CodeTree tree)
			{
				AssignCodes(tree.Lengths(), tree.Codes(), lengthCounts, nextCodes);
			}

			/// <summary>
			/// Canonical assignment: counts symbols per length, sets next[bits] to the first code
			/// of each length, then hands out codes of each length in symbol order. For lengths
			/// {2,1,3,3}: next[1]=0, next[2]=2, next[3]=6, so the codes are 10, 0, 110, 111.
			/// </summary>
			private void AssignCodes(byte[] lengths, int[] codes, int[] counts, int[] next)
			{
				ArrayUtil.ZeroFill(counts);
				for (int symbol = 0; symbol < lengths.Length; symbol++)
				{
					int length = lengths[symbol];
					counts[length]++;
				}
				int code = 0;
				for (int bits = 1; bits < 16; bits++)
				{
					next[bits] = code;
					code += counts[bits];
					code <<= 1;
				}
				for (int symbol = 0; symbol < lengths.Length; symbol++)
				{
					int length = lengths[symbol];
					// Length-zero symbols skip the inner loop and keep code 0.
					code = next[length]++;
					codes[symbol] = 0;
					// The code is stored bit-reversed because WriteBits emits the low bit first,
					// while DEFLATE sends Huffman codes top bit first; 110 is stored as 011.
					for (int bit = 0; bit < length; bit++)
					{
						codes[symbol] = (codes[symbol] << 1 | (code & 1));
						code >>= 1;
					}
				}
			}

			/// <summary>
			/// Builds a Huffman tree with the min-heap by repeatedly merging the two lightest nodes
			/// into a new node. Each symbol's depth in that tree becomes its code length.
			/// </summary>
			private void ComputeLengths(int[] frequencies, byte[] lengths)
			{
				ArrayUtil.ZeroFill(parents);
				heap.Clear();
				for (int symbol = 0; symbol < frequencies.Length; symbol++)
				{
					if (frequencies[symbol] > 0)
					{
						heap.Push(symbol, frequencies[symbol]);
					}
				}
				int nextNode = 286;
				while (heap.Count() > 1)
				{
					DeflateEncoder.MinHeap.HeapNode first = heap.Pop();
					DeflateEncoder.MinHeap.HeapNode second = heap.Pop();
					parents[first.index] = (parents[second.index] = nextNode);
					heap.Push(nextNode, first.weight + second.weight);
					nextNode++;
				}
				ArrayUtil.ZeroFill(depths);
				// Every merged node is numbered above its children, so walking downward sets a
				// parent's depth before its children. The root keeps parent 0 and depth 0.
				// Example: weights A=1, B=1, C=2 merge A and B into 286, then C and 286 into 287,
				// so C gets length 1 and A and B get length 2.
				int node = nextNode - 1;
				while (node-- != 0)
				{
					if (parents[node] != 0)
					{
						depths[node] = 1 + depths[parents[node]];
					}
				}
				for (int symbol = 0; symbol < lengths.Length; symbol++)
				{
					// Unused symbols have no parent and get length 0; the clamp only keeps the
					// value within a byte.
					lengths[symbol] = (byte)System.Math.Min(depths[symbol], 255);
				}
			}

			/// <summary>
			/// With exactly one used symbol, a partner of frequency 1 is added (symbol 0, or 1 if 0
			/// is the used one). The tree then has two leaves, and the used symbol gets a 1-bit
			/// code instead of depth 0. With no used symbols, every length stays zero.
			/// </summary>
			private void BuildLimited(int[] frequencies, byte[] lengths, int maxLength)
			{
				int usedCount = 0;
				for (int symbol = 0; symbol < frequencies.Length; symbol++)
				{
					if (frequencies[symbol] != 0)
					{
						usedCount++;
					}
				}
				if (usedCount == 1)
				{
					if (frequencies[0] == 0)
					{
						frequencies[0] = 1;
					}
					else
					{
						frequencies[1] = 1;
					}
					usedCount = 2;
				}
				ComputeLengths(frequencies, lengths);
				for (int symbol = 0; symbol != lengths.Length; symbol++)
				{
					// On the first over-long length, every nonzero frequency is raised by the same
					// amount: ceil((total − min × limit) / (limit − usedCount)), with the limit
					// chosen by maxLength. This flattens the weights, and the lengths are
					// recomputed once.
					if (lengths[symbol] > maxLength)
					{
						int limit = maxLength == 15 ? 2584 : 55;
						int total = 0;
						int minFrequency = int.MaxValue;
						for (int index = 0; index < frequencies.Length; index++)
						{
							int frequency = frequencies[index];
							if (frequency != 0)
							{
								if (frequency < minFrequency)
								{
									minFrequency = frequency;
								}
								total += frequency;
							}
						}
						int excess = total - minFrequency * limit;
						int divisor = limit - usedCount;
						int increment = (excess + divisor - 1) / divisor;
						for (int index = 0; index < frequencies.Length; index++)
						{
							if (frequencies[index] != 0)
							{
								frequencies[index] += increment;
							}
						}
						ComputeLengths(frequencies, lengths);
						break;
					}
				}
			}
		}

		private enum SymbolKind : byte
		{
			Literal,
			Match,
			Reserved
		}

		/// <summary>
		/// Maps code lengths onto the code-length alphabet. Values 0–15 are literal; 16 repeats the
		/// previous length 3–6 times with 2 extra bits; 17 and 18 give 3–10 and 11–138 zeros with 3
		/// and 7 extra bits. ComputeCost and WriteTrees make identical run choices, so the tree
		/// built from the counted frequencies has a code for every symbol later written.
		/// </summary>
		private struct CodeLengthEncoder
		{
			internal int symbol;

			/// <summary>
			/// -1 means no previous length, so the first nonzero length can never start a repeat.
			/// </summary>
			internal int prevLength;

			internal int extraValue;

			internal int extraBitCount;

			internal void ResetPrevious()
			{
				prevLength = -1;
			}

			/// <summary>
			/// Counts code-length symbols over both arrays into frequencies and returns their total
			/// extra bits. prevLength carries from the literal array into the distance array,
			/// exactly as in WriteTrees.
			/// </summary>
			internal int ComputeCost(DeflateEncoder.HuffmanBuilder builder, int literalCount, int distanceCount, int[] frequencies)
			{
				ArrayUtil.ZeroFill(frequencies);
				ResetPrevious();
				return CountSymbols(builder.LiteralTree.Lengths(), literalCount, frequencies) + CountSymbols(builder.DistanceTree.Lengths(), distanceCount, frequencies);
			}

			private int CountSymbols(byte[] lengths, int count, int[] frequencies)
			{
				int position = 0;
				int extraBits = 0;
				// Runs at least once; counts here are at least 1 because GetTrimmedLength's
				// minimums are 257 and 1.
				do
				{
					EncodeRun(lengths, ref position, count);
					frequencies[symbol]++;
					extraBits += extraBitCount;
				}
				while (position < count);
				return extraBits;
			}

			/// <summary>
			/// Must receive the same counts as ComputeCost and run after CodeLengthTree is built
			/// from its frequencies.
			/// </summary>
			internal void WriteTrees(DeflateEncoder encoder, int literalCount, int distanceCount)
			{
				ResetPrevious();
				DeflateEncoder.HuffmanBuilder builder = encoder.dynamicBuilder;
				WriteLengths(builder.LiteralTree.Lengths(), literalCount, encoder);
				WriteLengths(builder.DistanceTree.Lengths(), distanceCount, encoder);
			}

			private void WriteLengths(byte[] lengths, int count, DeflateEncoder encoder)
			{
				int position = 0;
				DeflateEncoder.CodeTree tree = encoder.dynamicBuilder.CodeLengthTree;
				while (position < count)
				{
					EncodeRun(lengths, ref position, count);
					encoder.WriteBits((uint)tree.Codes()[symbol], tree.Lengths()[symbol]);
					if (extraBitCount != 0)
					{
						encoder.WriteBits((uint)extraValue, extraBitCount);
					}
				}
			}

			/// <summary>
			/// Consumes one run starting at position. A zero allows up to 138 copies, and a nonzero
			/// length equal to the previous one allows 6. A new nonzero length is sent alone and
			/// becomes the previous. Example: after a 4, five 5s give symbol 5, then 16 with extra
			/// value 1 for four copies; twelve zeros give 18 with extra value 1.
			/// </summary>
			internal void EncodeRun(byte[] lengths, ref int position, int count)
			{
				int previous = prevLength;
				int length = lengths[position];
				prevLength = (symbol = length);
				extraBitCount = 0;
				int maxRun = (length == 0) ? 138 : ((length == previous) ? 6 : 1);
				// Keeps the run inside count so it never reads past the array part being encoded.
				if (maxRun > count - position)
				{
					maxRun = count - position;
				}
				int run;
				for (run = 1; run < maxRun; run++)
				{
					if (lengths[position + run] != length)
					{
						break;
					}
				}
				// Runs shorter than 3 are sent as one plain length, and the rest are handled on
				// later calls.
				if (run < 3)
				{
					run = 1;
				}
				else if (length == 0)
				{
					if (run <= 10)
					{
						symbol = 17;
						extraBitCount = 3;
						extraValue = run - 3;
					}
					else
					{
						symbol = 18;
						extraBitCount = 7;
						extraValue = run - 11;
					}
				}
				else
				{
					symbol = 16;
					extraBitCount = 2;
					extraValue = run - 3;
				}
				position += run;
			}
		}

		/// <summary>
		/// Holds one match already split into codes and extra values (offsets from the range
		/// minimum), so WriteSymbols can emit it without lookups.
		/// </summary>
		private struct MatchRecord
		{
			private readonly ushort lengthCode;

			private readonly byte lengthExtraBits;

			private readonly byte lengthExtraValue;

			private readonly byte distanceCode;

			private readonly byte distanceExtraBits;

			private readonly ushort distanceExtraValue;

			internal int LengthCode()
			{
				return lengthCode;
			}

			internal int LengthExtraBits()
			{
				return lengthExtraBits;
			}

			internal int LengthExtraValue()
			{
				return lengthExtraValue;
			}

			internal int DistanceCode()
			{
				return distanceCode;
			}

			internal int DistanceExtraBits()
			{
				return distanceExtraBits;
			}

			internal int DistanceExtraValue()
			{
				return distanceExtraValue;
			}

			internal MatchRecord(int lengthCode, int lengthExtraBits, int lengthExtraValue, int distanceCode, int distanceExtraBits, int distanceExtraValue)
			{
				this.lengthCode = (ushort)lengthCode;
				this.lengthExtraBits = (byte)lengthExtraBits;
				this.lengthExtraValue = (byte)lengthExtraValue;
				this.distanceCode = (byte)distanceCode;
				this.distanceExtraBits = (byte)distanceExtraBits;
				this.distanceExtraValue = (ushort)distanceExtraValue;
			}
		}

		/// <summary>
		/// One DEFLATE length or distance code, its extra-bit count and its inclusive value range;
		/// value − MinValue always fits in ExtraBits bits, e.g. 284 covers 227–257 with 5 bits.
		/// </summary>
		private struct CodeRange
		{
			private ushort code;

			private ushort extraBits;

			private ushort minValue;

			private ushort maxValue;

			internal int Code()
			{
				return code;
			}

			internal int ExtraBits()
			{
				return extraBits;
			}

			internal int MinValue()
			{
				return minValue;
			}

			internal int MaxValue()
			{
				return maxValue;
			}

			internal CodeRange(int code, int extraBits, int minValue, int maxValue)
			{
				this.code = (ushort)code;
				this.extraBits = (ushort)extraBits;
				this.minValue = (ushort)minValue;
				this.maxValue = (ushort)maxValue;
			}
		}

		/// <summary>
		/// Binary min-heap on weight carrying node numbers. Capacity 286 suffices because each
		/// merge pops two and pushes one, so it never exceeds the used symbols pushed first.
		/// </summary>
		private struct MinHeap
		{
			internal struct HeapNode
			{
				internal int weight;

				internal int index;

				internal HeapNode(int weight, int index)
				{
					this.weight = weight;
					this.index = index;
				}
			}

			private DeflateEncoder.MinHeap.HeapNode[] nodes;

			private int count;

			internal int Count()
			{
				return count;
			}

			internal void Clear()
			{
				count = 0;
			}

			internal MinHeap(int capacity)
			{
				nodes = new DeflateEncoder.MinHeap.HeapNode[capacity];
				count = 0;
			}

			private static int Parent(int position)
			{
				return (position - 1) / 2;
			}

			private static int LeftChild(int position)
			{
				return position * 2 + 1;
			}

			private static int RightChild(int position)
			{
				return position * 2 + 2;
			}

			/// <summary>
			/// Sift-up stops on equal weight, so an earlier node of equal weight stays above the
			/// new one.
			/// </summary>
			internal void Push(int index, int weight)
			{
				int position = count;
				nodes[count++] = new DeflateEncoder.MinHeap.HeapNode(weight, index);
				int parent;
				for (; position > 0; position = parent)
				{
					parent = Parent(position);
					if (nodes[position].weight >= nodes[parent].weight)
					{
						break;
					}
					DeflateEncoder.MinHeap.HeapNode swap = nodes[position];
					nodes[position] = nodes[parent];
					nodes[parent] = swap;
				}
			}

			/// <summary>
			/// Caller must ensure the heap is not empty; ComputeLengths only pops while Count is
			/// above 1. On sift-down ties, the right child is taken.
			/// </summary>
			internal DeflateEncoder.MinHeap.HeapNode Pop()
			{
				count--;
				DeflateEncoder.MinHeap.HeapNode top = nodes[0];
				nodes[0] = nodes[count];
				int child;
				for (int position = 0; (child = LeftChild(position)) < count; position = child)
				{
					int right = RightChild(position);
					if (right < count && nodes[child].weight >= nodes[right].weight)
					{
						child = right;
					}
					if (nodes[position].weight <= nodes[child].weight)
					{
						break;
					}
					DeflateEncoder.MinHeap.HeapNode swap = nodes[position];
					nodes[position] = nodes[child];
					nodes[child] = swap;
				}
				return top;
			}
		}

		private const int LiteralCodeCount = 286;

		private const int EndOfBlock = 256;

		private const int MaxBitLength = 16;

		private const int WindowSize = 32768;

		/// <summary>
		/// Pending bits not yet forming a whole byte, low bit first; bitCount stays below 8 after
		/// each WriteBits.
		/// </summary>
		private uint bitBuffer;

		private int bitCount;

		private System.IO.Stream output;

		private int outputLength;

		private const int OutputBufferSize = 4096;

		private bool isFinal;

		private byte[] outputBuffer = new byte[4096];

		/// <summary>
		/// Tag stream for the current block. 1 means take the next record from matches, 0 escapes a
		/// following literal 0 or 1, and any other byte is itself a literal.
		/// </summary>
		private byte[] symbols;

		private int symbolCount = 0;

		/// <summary>
		/// Per-block counts, cleared at the end of every WriteBlock.
		/// </summary>
		private int[] literalFrequencies = new int[286];

		private int[] distanceFrequencies = new int[30];

		private int[] codeLengthFrequencies = new int[19];

		private DeflateEncoder.MatchRecord[] matches;

		private int matchCount;

		/// <summary>
		/// Built once by the static constructor and shared by all instances; only read afterwards.
		/// </summary>
		private static DeflateEncoder.HuffmanBuilder fixedBuilder;

		/// <summary>
		/// Maps a match length 3–258 to its entry in lengthCodes; distanceCodeIndex does the same
		/// for distances 1–32768.
		/// </summary>
		private static byte[] lengthCodeIndex;

		private static byte[] distanceCodeIndex;

		private static byte[] codeLengthOrder;

		private static readonly DeflateEncoder.CodeRange[] lengthCodes;

		private static readonly DeflateEncoder.CodeRange[] distanceCodes;

		private DeflateEncoder.HuffmanBuilder dynamicBuilder = new DeflateEncoder.HuffmanBuilder(true);

		/// <summary>
		/// Both buffers hold 32768 entries. CheckBlockFull writes a block at 32767 tags, so a
		/// two-byte literal escape always fits, and matches never outnumber tags.
		/// </summary>
		internal DeflateEncoder()
		{
			symbols = new byte[32768];
			matches = new DeflateEncoder.MatchRecord[32768];
		}

		/// <summary>
		/// Must be called before any other use, since output starts null; it resets positions and
		/// bit state.
		/// </summary>
		internal void Reset(System.IO.Stream stream)
		{
			isFinal = false;
			output = stream;
			symbolCount = (outputLength = (matchCount = 0));
			bitCount = 0;
		}

		/// <summary>
		/// Marks the block final and writes it, even with no symbols, where it holds only
		/// end-of-block. It then pads the last partial byte with zero bits, writes the buffered
		/// bytes and detaches the stream, so Reset is needed before reuse.
		/// </summary>
		internal void Finish()
		{
			isFinal = true;
			Flush();
			if (bitCount != 0)
			{
				WriteBits(0u, 8 - bitCount);
			}
			if (outputLength != 0)
			{
				output.Write(outputBuffer, 0, outputLength);
			}
			output = null;
		}

		/// <summary>
		/// Appends the low count bits of value after the pending bits; value must have no set bits
		/// at or above count. Past 32 total bits, the low 16 go first: 7 pending bits plus a 28-bit
		/// distance write become 16 then 12.
		/// </summary>
		internal void WriteBits(uint value, int count)
		{
			if (bitCount + count > 32)
			{
				WriteBits(value & 65535u, 16);
				value >>= 16;
				count -= 16;
			}
			value = (bitBuffer | value << bitCount);
			for (count += bitCount; count >= 8; count -= 8)
			{
				if (outputLength == outputBuffer.Length)
				{
					output.Write(outputBuffer, 0, outputLength);
					outputLength = 0;
				}
				outputBuffer[outputLength++] = (byte)value;
				value >>= 8;
			}
			bitBuffer = value;
			bitCount = count;
		}

		/// <summary>
		/// Ends the current block as non-final, even if it holds no symbols.
		/// </summary>
		internal void Flush()
		{
			WriteBlock();
		}

		/// <summary>
		/// Literals 0 and 1 would collide with the tag values, so they are stored as an escape 0
		/// then the value: literal 1 becomes 0, 1.
		/// </summary>
		internal void AddLiteral(byte value)
		{
			literalFrequencies[value]++;
			if (value < 2)
			{
				symbols[symbolCount] = 0;
				symbols[symbolCount + 1] = value;
				symbolCount += 2;
			}
			else
			{
				symbols[symbolCount++] = value;
			}
			CheckBlockFull();
		}

		internal void CheckBlockFull()
		{
			if (symbolCount >= 32767)
			{
				WriteBlock();
			}
		}

		/// <summary>
		/// Length must be 3–258 and distance 1–32768 for the index tables. Example: length 20 is
		/// code 269 with 2 extra bits of value 1; distance 100 is code 13 with 5 extra bits of
		/// value 3.
		/// </summary>
		internal void AddMatch(int distance, int length)
		{
			DeflateEncoder.CodeRange lengthRange = lengthCodes[lengthCodeIndex[length]];
			literalFrequencies[lengthRange.Code()]++;
			DeflateEncoder.CodeRange distanceRange = distanceCodes[distanceCodeIndex[distance]];
			distanceFrequencies[distanceRange.Code()]++;
			symbols[symbolCount++] = 1;
			matches[matchCount++] = new DeflateEncoder.MatchRecord(lengthRange.Code(), lengthRange.ExtraBits(), length - lengthRange.MinValue(), distanceRange.Code(), distanceRange.ExtraBits(), distance - distanceRange.MinValue());
			CheckBlockFull();
		}

		private void WriteBlock()
		{
			DeflateEncoder.HuffmanBuilder builder = dynamicBuilder;
			// End-of-block is counted once so it always receives a code.
			literalFrequencies[256] = 1;
			builder.Build(builder.LiteralTree, literalFrequencies, 15);
			builder.Build(builder.DistanceTree, distanceFrequencies, 15);
			// Trimmed counts never fall below the header minimums of 257 literal and 1 distance
			// lengths.
			int literalCount = builder.LiteralTree.GetTrimmedLength(257);
			int distanceCount = builder.DistanceTree.GetTrimmedLength(1);
			DeflateEncoder.CodeLengthEncoder encoder = default(DeflateEncoder.CodeLengthEncoder);
			int treeCost = encoder.ComputeCost(builder, literalCount, distanceCount, codeLengthFrequencies);
			// Code-length codes are capped at 7 bits because the header stores each of their
			// lengths in 3 bits.
			builder.Build(builder.CodeLengthTree, codeLengthFrequencies, 7);
			int codeLengthCount = 19;
			// Drops trailing zero lengths in transmission order, keeping at least 4.
			for (; codeLengthCount > 4; codeLengthCount--)
			{
				if (builder.CodeLengthTree.Lengths()[codeLengthOrder[codeLengthCount - 1]] != 0)
				{
					break;
				}
			}
			int dynamicCost = 17;
			// 17 covers 3 block-header bits plus the 5, 5 and 4 bits of the three counts; each
			// transmitted code-length length costs 3 bits.
			dynamicCost = 17 + 3 * codeLengthCount;
			dynamicCost += treeCost;
			for (int symbol = 0; symbol < codeLengthFrequencies.Length; symbol++)
			{
				dynamicCost += builder.CodeLengthTree.Lengths()[symbol] * codeLengthFrequencies[symbol];
			}
			dynamicCost += builder.LiteralTree.Lengths()[256];
			// Match extra bits are left out of both totals because they are the same under either
			// tree choice.
			int fixedCost = 3;
			DeflateEncoder.HuffmanBuilder fixedTrees = fixedBuilder;
			fixedCost = 3 + fixedTrees.LiteralTree.Lengths()[256];
			DeflateEncoder.AddCosts(literalFrequencies, builder.LiteralTree.Lengths(), fixedTrees.LiteralTree.Lengths(), ref dynamicCost, ref fixedCost);
			DeflateEncoder.AddCosts(distanceFrequencies, builder.DistanceTree.Lengths(), fixedTrees.DistanceTree.Lengths(), ref dynamicCost, ref fixedCost);
			// Ties choose the fixed trees.
			bool useDynamic = fixedCost > dynamicCost;
			DeflateEncoder.HuffmanBuilder chosen = useDynamic ? builder : fixedTrees;
			// Block header: the final flag, then the type, 1 for fixed and 2 for dynamic.
			WriteBits(isFinal ? 1u : 0u, 1);
			WriteBits((uint)(useDynamic ? 2 : 1), 2);
			if (useDynamic)
			{
				WriteBits((uint)(literalCount - 257), 5);
				WriteBits((uint)(distanceCount - 1), 5);
				WriteBits((uint)(codeLengthCount - 4), 4);
				for (int i = 0; i < codeLengthCount; i++)
				{
					WriteBits(builder.CodeLengthTree.Lengths()[codeLengthOrder[i]], 3);
				}
				encoder.WriteTrees(this, literalCount, distanceCount);
			}
			WriteSymbols(chosen);
			WriteBits((uint)chosen.LiteralTree.Codes()[256], chosen.LiteralTree.Lengths()[256]);
			// Clears the block state so the next block starts counting from zero.
			matchCount = (symbolCount = 0);
			ArrayUtil.ZeroFill(literalFrequencies);
			ArrayUtil.ZeroFill(distanceFrequencies);
			ArrayUtil.ZeroFill(codeLengthFrequencies);
		}

		/// <summary>
		/// Adds the sum of frequency × length under each tree to that tree's running total.
		/// </summary>
		private static void AddCosts(int[] frequencies, byte[] dynamicLengths, byte[] fixedLengths, ref int dynamicCost, ref int fixedCost)
		{
			int dynamicSum = 0;
			int fixedSum = 0;
			for (int i = 0; i < frequencies.Length; i++)
			{
				int frequency = frequencies[i];
				dynamicSum += dynamicLengths[i] * frequency;
				fixedSum += fixedLengths[i] * frequency;
			}
			dynamicCost += dynamicSum;
			fixedCost += fixedSum;
		}

		/// <summary>
		/// Walks tags in order and takes match records in the same order AddMatch stored them.
		/// </summary>
		private void WriteSymbols(DeflateEncoder.HuffmanBuilder builder)
		{
			int matchIndex = 0;
			byte[] buffer = symbols;
			int[] literalCodes = builder.LiteralTree.Codes();
			byte[] literalLengths = builder.LiteralTree.Lengths();
			int[] distanceCodesOut = builder.DistanceTree.Codes();
			byte[] distanceLengths = builder.DistanceTree.Lengths();
			for (int i = 0; i < symbolCount; i++)
			{
				byte symbol = buffer[i];
				switch ((DeflateEncoder.SymbolKind)symbol)
				{
				case DeflateEncoder.SymbolKind.Literal:
					symbol = buffer[++i];
					WriteBits((uint)literalCodes[symbol], literalLengths[symbol]);
					break;
				case DeflateEncoder.SymbolKind.Match:
				{
					DeflateEncoder.MatchRecord match = matches[matchIndex++];
					int length = literalLengths[match.LengthCode()];
					// Sends code and extra bits in one call, with the extra value shifted above
					// the code's length.
					WriteBits((uint)(literalCodes[match.LengthCode()] | match.LengthExtraValue() << length), length + match.LengthExtraBits());
					length = distanceLengths[match.DistanceCode()];
					WriteBits((uint)(distanceCodesOut[match.DistanceCode()] | match.DistanceExtraValue() << length), length + match.DistanceExtraBits());
					break;
				}
				default:
					WriteBits((uint)literalCodes[symbol], literalLengths[symbol]);
					break;
				}
			}
		}

		static DeflateEncoder()
		{
			// The order in which DEFLATE transmits the code-length code lengths.
			codeLengthOrder = new byte[]
			{
				16,
				17,
				18,
				0,
				8,
				7,
				9,
				6,
				10,
				5,
				11,
				4,
				12,
				3,
				13,
				2,
				14,
				1,
				15
			};
			lengthCodes = new DeflateEncoder.CodeRange[]
			{
				new DeflateEncoder.CodeRange(257, 0, 3, 3),
				new DeflateEncoder.CodeRange(258, 0, 4, 4),
				new DeflateEncoder.CodeRange(259, 0, 5, 5),
				new DeflateEncoder.CodeRange(260, 0, 6, 6),
				new DeflateEncoder.CodeRange(261, 0, 7, 7),
				new DeflateEncoder.CodeRange(262, 0, 8, 8),
				new DeflateEncoder.CodeRange(263, 0, 9, 9),
				new DeflateEncoder.CodeRange(264, 0, 10, 10),
				new DeflateEncoder.CodeRange(265, 1, 11, 12),
				new DeflateEncoder.CodeRange(266, 1, 13, 14),
				new DeflateEncoder.CodeRange(267, 1, 15, 16),
				new DeflateEncoder.CodeRange(268, 1, 17, 18),
				new DeflateEncoder.CodeRange(269, 2, 19, 22),
				new DeflateEncoder.CodeRange(270, 2, 23, 26),
				new DeflateEncoder.CodeRange(271, 2, 27, 30),
				new DeflateEncoder.CodeRange(272, 2, 31, 34),
				new DeflateEncoder.CodeRange(273, 3, 35, 42),
				new DeflateEncoder.CodeRange(274, 3, 43, 50),
				new DeflateEncoder.CodeRange(275, 3, 51, 58),
				new DeflateEncoder.CodeRange(276, 3, 59, 66),
				new DeflateEncoder.CodeRange(277, 4, 67, 82),
				new DeflateEncoder.CodeRange(278, 4, 83, 98),
				new DeflateEncoder.CodeRange(279, 4, 99, 114),
				new DeflateEncoder.CodeRange(280, 4, 115, 130),
				new DeflateEncoder.CodeRange(281, 5, 131, 162),
				new DeflateEncoder.CodeRange(282, 5, 163, 194),
				new DeflateEncoder.CodeRange(283, 5, 195, 226),
				new DeflateEncoder.CodeRange(284, 5, 227, 257),
				new DeflateEncoder.CodeRange(285, 0, 258, 258)
			};
			distanceCodes = new DeflateEncoder.CodeRange[]
			{
				new DeflateEncoder.CodeRange(0, 0, 1, 1),
				new DeflateEncoder.CodeRange(1, 0, 2, 2),
				new DeflateEncoder.CodeRange(2, 0, 3, 3),
				new DeflateEncoder.CodeRange(3, 0, 4, 4),
				new DeflateEncoder.CodeRange(4, 1, 5, 6),
				new DeflateEncoder.CodeRange(5, 1, 7, 8),
				new DeflateEncoder.CodeRange(6, 2, 9, 12),
				new DeflateEncoder.CodeRange(7, 2, 13, 16),
				new DeflateEncoder.CodeRange(8, 3, 17, 24),
				new DeflateEncoder.CodeRange(9, 3, 25, 32),
				new DeflateEncoder.CodeRange(10, 4, 33, 48),
				new DeflateEncoder.CodeRange(11, 4, 49, 64),
				new DeflateEncoder.CodeRange(12, 5, 65, 96),
				new DeflateEncoder.CodeRange(13, 5, 97, 128),
				new DeflateEncoder.CodeRange(14, 6, 129, 192),
				new DeflateEncoder.CodeRange(15, 6, 193, 256),
				new DeflateEncoder.CodeRange(16, 7, 257, 384),
				new DeflateEncoder.CodeRange(17, 7, 385, 512),
				new DeflateEncoder.CodeRange(18, 8, 513, 768),
				new DeflateEncoder.CodeRange(19, 8, 769, 1024),
				new DeflateEncoder.CodeRange(20, 9, 1025, 1536),
				new DeflateEncoder.CodeRange(21, 9, 1537, 2048),
				new DeflateEncoder.CodeRange(22, 10, 2049, 3072),
				new DeflateEncoder.CodeRange(23, 10, 3073, 4096),
				new DeflateEncoder.CodeRange(24, 11, 4097, 6144),
				new DeflateEncoder.CodeRange(25, 11, 6145, 8192),
				new DeflateEncoder.CodeRange(26, 12, 8193, 12288),
				new DeflateEncoder.CodeRange(27, 12, 12289, 16384),
				new DeflateEncoder.CodeRange(28, 13, 16385, 24576),
				new DeflateEncoder.CodeRange(29, 13, 24577, 32768)
			};
			// Reverse lookups: every value in a range points to its entry, so lengthCodeIndex[20]
			// is 12 (code 269) and distanceCodeIndex[100] is 13.
			lengthCodeIndex = new byte[259];
			for (int i = 0; i < DeflateEncoder.lengthCodes.Length; i++)
			{
				DeflateEncoder.CodeRange range = DeflateEncoder.lengthCodes[i];
				for (int j = range.MinValue(); j <= range.MaxValue(); j++)
				{
					lengthCodeIndex[j] = (byte)i;
				}
			}
			distanceCodeIndex = new byte[32769];
			for (int k = 0; k < DeflateEncoder.distanceCodes.Length; k++)
			{
				DeflateEncoder.CodeRange range = DeflateEncoder.distanceCodes[k];
				for (int l = range.MinValue(); l <= range.MaxValue(); l++)
				{
					distanceCodeIndex[l] = (byte)k;
				}
			}
			DeflateEncoder.fixedBuilder = new DeflateEncoder.HuffmanBuilder(false);
		}
	}
