using System;
using System.Diagnostics;
using System.IO;
namespace Ralvotor.PriceHistoryMgr
{
    /// <summary>
    /// Provides a collection of extension methods for the System.Environment class
    /// </summary>
    /// <remarks>
    /// For now looks like all methods of System.Environment are available in PCL, so not all methods are implemented
    /// </remarks>
    internal static class EnvironmentExtension
    {
        /// <summary>
        /// Gets the fully qualified path of the current working directory
        /// </summary>
        /// <returns>A string containing a drive and path to the current directory</returns>
        public static string GetCurrentDirectory()
        {           
            
			// This is the process working directory, which can be changed at any time and need not
			// be the folder of the binary. Use GetExecutingAssemblyLocation to find files that sit
			// next to the executable.
			return Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Gets the fully qualified path of the file where the currently executing assembly is located
        /// </summary>
        /// <returns></returns>
        public static string GetExecutingAssemblyLocation()
        {
            //IMPORTANT NOTE: we use Process.GetCurrentProcess().MainModule.FileName  instead of Type.GetType(string typeName).Assembly.Location
            //We experienced a bug in Pricehistory with changing the folder of executed binary. 
            //Changing folder for just 1 time and running program cause crash 
            //through  Process.MainModule.get_FileName() in attempt to locate some dll 
            
            return Process.GetCurrentProcess().MainModule.FileName;
        }
    }
}
