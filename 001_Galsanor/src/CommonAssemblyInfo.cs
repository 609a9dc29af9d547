using System.Reflection;

[assembly: AssemblyVersion("3.5.8278.27802")]
