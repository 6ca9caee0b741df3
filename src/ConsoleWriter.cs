/*
 * Static console-style output helpers that route every write through the shared Output writer.
 * Output starts as Console.Out and can be replaced to redirect all output; volatile makes a
 * replacement visible to other threads on their next write.
 */
using System;
using System.IO;

internal class ConsoleWriter
{
	internal static volatile TextWriter Output = Console.Out;

	internal static void Write(string text)
	{
		Output.Write(text);
	}

	internal static void Write(object value)
	{
		Output.Write(value);
	}

	internal static void Write(string format, params object[] args)
	{
		Output.Write(format, args);
	}

	internal static void WriteLine()
	{
		Output.WriteLine("");
	}

	internal static void WriteLine(string text)
	{
		Output.WriteLine(text);
	}

	internal static void WriteLine(object value)
	{
		Output.WriteLine(value);
	}

	internal static void WriteLine(string format, params object[] args)
	{
		Output.WriteLine(format, args);
	}
}
