using System.Reflection;

[assembly: AssemblyVersion("2.0.8903.33475")]
