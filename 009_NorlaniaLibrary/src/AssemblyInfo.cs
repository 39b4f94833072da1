using System.Runtime.CompilerServices;
[assembly: InternalsVisibleTo("Norlania.Library.Tests")]
