using System.Reflection;

[assembly: AssemblyVersion("7.4.29.102")]
