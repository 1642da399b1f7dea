using System.Reflection;

[assembly: AssemblyCompany("Telerik")]
[assembly: AssemblyProduct("Telerik Wiki")]
[assembly: AssemblyCopyright("Copyright Telerik 2007 - 2008")]
[assembly: AssemblyVersion("3.7.2096.2")]
[assembly: AssemblyFileVersion("3.7.2096.2")]
