using System.Reflection;

namespace Helpers
{
    /// <summary>
    /// Reads the attributes of src/AssemblyInfo.cs from the program's assembly.
    /// </summary>
    public static class AssemblyInformation
    {
        public static class Attributes
        {
            /// <summary>
            /// Resolved from this class's own type, so the values describe the assembly that
            /// compiles it, not whichever assembly calls it.
            /// </summary>
            private static readonly Assembly assembly = typeof(AssemblyInformation).Assembly;

            public static string GetProduct()
            {
                return assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            }

            public static string GetVersion()
            {
                return assembly.GetName().Version.ToString();
            }

            public static string GetCopyright()
            {
                return assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
            }

            public static string GetCompany()
            {
                return assembly.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
            }
        }
    }
}
