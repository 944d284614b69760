using System;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// Does the host's part: loads the subassembly DLL, creates its class by reflection and calls
    /// the named methods, in order, on that one instance.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Usage: Example.exe &lt;subassembly DLL&gt; &lt;method&gt;...
        /// </summary>
        private static void Main(string[] args)
        {
            Assembly subassemblyDll = Assembly.LoadFrom(args[0]);
            Type type = subassemblyDll.GetType("Subassembly.CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020", true);
            object subassembly = Activator.CreateInstance(type, true);
            for (int i = 1; i < args.Length; i++)
            {
                type.GetMethod(args[i]).Invoke(subassembly, null);
            }
        }
    }
}
