/*
 * Loads a helper assembly by reflection, compiling it first from a text template when needed, and
 * forwards calls to one shared instance of a type inside it. The static constructor builds the
 * proxy path beside the running assembly and the template path beside the executable. It compiles
 * when the proxy is absent or older than the template. InitializeMethods then loads the proxy,
 * caches four parameterless methods and creates the instance that every public method here
 * invokes.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace Subassembly
{
    internal class CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020
    {
        // Define a dynamic class to get methods from the real subassembly class
        static object _subassemblyProxy = null;
        /// <summary>
        /// Filled only by InitializeMethods; they stay null if the constructor returns early
        /// because neither proxy nor template exists.
        /// </summary>
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// Runs once per application domain before first use; an exception here surfaces to callers
        /// as a TypeInitializationException.
        /// </summary>
        static CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020()
        {
            string assemblyFilename = Assembly.GetExecutingAssembly().Location;
            string localFolderOfProxy = Path.GetDirectoryName(assemblyFilename);
            string proxyModuleFilename = Path.Combine(localFolderOfProxy, string.Concat("ab6dbcfe74704e15bf2e844e5e11ccca", "_Proxy.dll"));

            string localFolderOfExecutable = Path.GetDirectoryName(Application.ExecutablePath);
            string templateSourceFile = Path.Combine(localFolderOfExecutable, "ProxyDllTemplate.tpl");

            // Decision example: proxy present and template missing keeps the existing proxy; proxy
            // present but written before the template forces a rebuild; both missing stops here.
            bool needCompile = false;
            if (!File.Exists(proxyModuleFilename))
            {
                if (!File.Exists(templateSourceFile))
                    return; // Nothing else we can do
                needCompile = true;
            }
            else if (File.Exists(templateSourceFile))
            {
                // If the template is update, needs re-compile
                DateTime dtProxyMod = File.GetLastWriteTime(proxyModuleFilename);
                DateTime dtTemplate = File.GetLastWriteTime(templateSourceFile);
                if (dtProxyMod < dtTemplate)
                    needCompile = true;
            }

            if (needCompile)
            {
                // The template must contain the placeholders below and yield a type named as
                // InitializeMethods expects.
                string proxyCode = File.ReadAllText(templateSourceFile);

                // Replace attributes
                proxyCode = proxyCode.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020");
                proxyCode = proxyCode.Replace("%XamlFileName_Proxy%", "ab6dbcfe74704e15bf2e844e5e11ccca");
                proxyCode = proxyCode.Replace("%Version_Proxy%", "13.0.613.0");

                // Need reference to the following dlls
                string windowsdll = "System.Windows.Forms.dll";
                string csharpdll = "Microsoft.CSharp.dll";
                string systemdll = "System.dll";
                
                // Plain file names, which the compiler resolves against its own framework search
                // paths.
                string[] assembliesFiles = new string[] {
                    windowsdll,
                    csharpdll,
                    systemdll,
                };

                // Removes the outdated proxy before the compiler writes a new one to the same
                // path.
                if (File.Exists(proxyModuleFilename))
                    File.Delete(proxyModuleFilename);

                // Compile C# source codes to get the proxy dll
                CompileCodes(proxyCode, assembliesFiles, proxyModuleFilename);
            }

            // Reached on every path except the early return, whether or not compilation happened.
            InitializeMethods(proxyModuleFilename);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any load, lookup or construction failure leaves the static constructor with its cause.
            try
            {
                // Get the Assembly of ProxyDll
                Assembly dll = Assembly.LoadFrom(dllFile);

                // Get the type which must present in the compiled code from above templates.
                Type type = dll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020", true);

                // Get dynamic methods
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                throw new System.ApplicationException("Failed to load the proxy assembly!", e);
            }
        }

        /// <summary>
        /// Compile codes to get the .dll file
        /// </summary>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information alongside the output assembly.
            CompilerParameters compilerParams = new CompilerParameters(assembliesReferenced, outputDLLPath, true);

            // Build dll file instead of exe
            compilerParams.GenerateExecutable = false;

            using (CSharpCodeProvider compiler = new CSharpCodeProvider())
            {
                CompilerResults results = compiler.CompileAssemblyFromSource(compilerParams, sourceCodes);

                // Loading errors ...
                if (results.Errors.HasErrors)
                {
                    // Each CompilerError is rendered by its ToString and placed on its own line,
                    // so the exception lists every error, not only the first.
                    throw new System.ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
                }
            }
        }

		public void Draw()
		{
			// Null arguments match the parameterless target; an exception thrown inside it arrives
			// wrapped in a TargetInvocationException.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetLogicalNames()
		{
			// Any value returned by the target is discarded, as in the other forwarding methods.
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
	}
}
