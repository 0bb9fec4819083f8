using System;
using System.Reflection;

[assembly: AssemblyVersion(AssemblyVersionInformation.Version)]
