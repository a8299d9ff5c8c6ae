using System;

namespace SolleTix
{
    class AppVersionInfo
    {
        /// <summary>
        /// Held as a const, so referencing assemblies compile this value into themselves.
        /// </summary>
        public const string Version = "1.0.49.0";
    }//End of class AppVersionInfo
}
