// Stand-in for the maker's product information (SelsaRen.Common.Misc.ProductInfo): the product name and
// the running program's assembly version.
using System;
using System.Reflection;

namespace SelsaRen.Common.Misc
{
    /// <summary>
    /// Name and version of the product; the version is the assembly version of the program.
    /// </summary>
    public static class ProductInfo
    {
        public static string ProductName
        {
            get { return "SelsaRen Monitor"; }
        }

        public static Version Version
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version; }
        }

        /// <summary>
        /// The version for display, e.g. "1.2.3" (major.minor.build).
        /// </summary>
        public static string FormatVersion
        {
            get { return Version.ToString(3); }
        }
    }
}
