using System.Reflection;

[assembly: AssemblyVersion("2.0.8903.33475")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BELLERO.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BELLERO.HostTests")]
