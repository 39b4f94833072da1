using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Urios")]
[assembly: AssemblyProduct("Urios")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("ZenvaVex.Tests")]
