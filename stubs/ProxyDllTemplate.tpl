// Stand-in for the host's proxy template, which the host keeps beside its executable; it only reports each call.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    /// <summary>
    /// Proxy built for one subassembly; each call prints its name and the subassembly it was built for.
    /// </summary>
    public class %SubassemblyClassName_Proxy%
    {
        private static void Report(string call)
        {
            Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw()
        {
            Report("Draw");
        }

        public void GetLogicalNames()
        {
            Report("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Report("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Report("GetOutputParameters");
        }
    }
}
