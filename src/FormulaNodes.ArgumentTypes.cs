using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// The token vocabulary of the formula byte code: the token kinds, the attribute flags, the
	/// reader over a stored token stream and the writer that builds one.
	/// </summary>
	internal static partial class ArgumentTypes
	{
		/// <summary>
		/// Formula token kinds. The values are the .xls (BIFF8) token codes, so a code read from a
		/// stream is the kind itself; class tokens come in three bands (reference, value and array)
		/// 32 apart. The kinds from OpenParenthesis on exist only while formula text is parsed.
		/// </summary>
		internal enum FunctionKind
		{
			/// <summary>No token.</summary>
			None = 0x00,
			/// <summary>Shared or array formula reference (ptgExp).</summary>
			Expression = 0x01,
			/// <summary>Data table reference (ptgTbl).</summary>
			Table = 0x02,
			Add = 0x03,
			Subtract = 0x04,
			Multiply = 0x05,
			Divide = 0x06,
			Power = 0x07,
			Concatenate = 0x08,
			LessThan = 0x09,
			LessOrEqual = 0x0A,
			Equal = 0x0B,
			GreaterOrEqual = 0x0C,
			GreaterThan = 0x0D,
			NotEqual = 0x0E,
			Intersect = 0x0F,
			Union = 0x10,
			Range = 0x11,
			UnaryPlus = 0x12,
			UnaryMinus = 0x13,
			Percent = 0x14,
			Parenthesis = 0x15,
			MissingArgument = 0x16,
			String = 0x17,
			/// <summary>Extended token; a subtype byte follows.</summary>
			Extended = 0x18,
			/// <summary>Attribute token; an InstructionFlags byte and a word follow.</summary>
			Attribute = 0x19,
			ErrorConstant = 0x1C,
			Boolean = 0x1D,
			Integer = 0x1E,
			Number = 0x1F,
			// Class tokens: reference class from 0x20, value class from 0x40 and array class from 0x60.
			ArrayConstant = 0x20,
			Function = 0x21,
			FunctionVar = 0x22,
			Name = 0x23,
			Reference = 0x24,
			Area = 0x25,
			MemArea = 0x26,
			MemError = 0x27,
			MemNoMemory = 0x28,
			MemoryFunction = 0x29,
			ReferenceError = 0x2A,
			AreaError = 0x2B,
			ReferenceN = 0x2C,
			AreaN = 0x2D,
			MemAreaN = 0x2E,
			MemNoMemoryN = 0x2F,
			NameX = 0x39,
			Reference3D = 0x3A,
			Area3D = 0x3B,
			ReferenceError3D = 0x3C,
			AreaError3D = 0x3D,
			ArrayConstantValue = 0x40,
			FunctionValue = 0x41,
			FunctionVarValue = 0x42,
			NameValue = 0x43,
			ReferenceValue = 0x44,
			AreaValue = 0x45,
			MemAreaValue = 0x46,
			MemErrorValue = 0x47,
			MemNoMemoryValue = 0x48,
			MemoryFunctionValue = 0x49,
			ReferenceErrorValue = 0x4A,
			AreaErrorValue = 0x4B,
			ReferenceNValue = 0x4C,
			AreaNValue = 0x4D,
			MemAreaNValue = 0x4E,
			MemNoMemoryNValue = 0x4F,
			NameXValue = 0x59,
			Reference3DValue = 0x5A,
			Area3DValue = 0x5B,
			ReferenceError3DValue = 0x5C,
			AreaError3DValue = 0x5D,
			ArrayConstantArray = 0x60,
			FunctionArray = 0x61,
			FunctionVarArray = 0x62,
			NameArray = 0x63,
			ReferenceArray = 0x64,
			AreaArray = 0x65,
			MemAreaArray = 0x66,
			MemErrorArray = 0x67,
			MemNoMemoryArray = 0x68,
			MemoryFunctionArray = 0x69,
			ReferenceErrorArray = 0x6A,
			AreaErrorArray = 0x6B,
			ReferenceNArray = 0x6C,
			AreaNArray = 0x6D,
			MemAreaNArray = 0x6E,
			MemNoMemoryNArray = 0x6F,
			NameXArray = 0x79,
			Reference3DArray = 0x7A,
			Area3DArray = 0x7B,
			ReferenceError3DArray = 0x7C,
			AreaError3DArray = 0x7D,
			/// <summary>Parser-only tokens from here on; they are never written.</summary>
			OpenParenthesis = 0x80,
			CloseParenthesis = 0x81,
			OpenBrace = 0x82,
			CloseBrace = 0x83,
			ListSeparator = 0x84,
			RowSeparator = 0x85,
			/// <summary>A reference that starts with a book or sheet prefix and is resolved as a name.</summary>
			NameReference = 0x86,
		}

		/// <summary>
		/// Flags byte of an Attribute token.
		/// </summary>
		[Flags]
		internal enum InstructionFlags
		{
			/// <summary>IF: jump past the true branch when the condition is false.</summary>
			JumpIfFalse = 0x02,
			/// <summary>CHOOSE: a jump table of (count + 1) words follows.</summary>
			AttributeChoose = 0x04,
			/// <summary>Jump to the end of the construct.</summary>
			Skip = 0x08,
			/// <summary>SUM of a single argument.</summary>
			Sum = 0x10,
			/// <summary>White space before the next token.</summary>
			Space = 0x40,
		}
	}
}
