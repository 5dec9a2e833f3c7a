// Stand-in for the host shell's path helper (ReflectionStudio.Core).
using System;

namespace ReflectionStudio.Core
{
    public static class PathHelper
    {
        /// <summary>The running program's folder.</summary>
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
