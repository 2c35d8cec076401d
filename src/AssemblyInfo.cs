using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#region Assembly Attributes

[assembly: AssemblyCompany("Example Software Ltd")]
[assembly: AssemblyCopyright("Copyright © 2011 Example Software Ltd")]
[assembly: AssemblyProduct("Command line utility for bioPDF")]
[assembly: AssemblyTitle("pdfcmd")]
[assembly: ComVisible(false)]
#endregion

[assembly: AssemblyVersion("1.3.*")]
