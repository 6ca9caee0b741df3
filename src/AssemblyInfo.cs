using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("7.4.29.102")]
[assembly: InternalsVisibleTo("Spreadsheet.Tests")]
