/*
 * Tests end to end whether the example's calls reach a generated proxy DLL and when that proxy is
 * rebuilt from the template. Each test instance copies Example.exe, the template and the
 * subassembly DLL into its own temp folder. Run then starts the example there under mono and
 * returns its exit code and combined output. The facts compare that output and check whether the
 * proxy file exists after the template is edited, redated or deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each case lays a fresh folder (Example.exe and the template in it, the subassembly DLL in
    /// sub/) and runs the example there in a new process, since the static constructor runs once.
    /// </summary>
    public class ProxyTests
    {
        /// <summary>
        /// Each call is expected to print its name, then this text (which starts with a space),
        /// then "\n", e.g. "Draw" + Subassembly + "\n".
        /// </summary>
        private const string Subassembly = " CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020 ab6dbcfe74704e15bf2e844e5e11ccca 13.0.613.0";
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and xUnit builds a new instance per
        /// fact, so each fact gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string proxy;
        private readonly string template;

        public ProxyTests()
        {
            string built = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            // The proxy is expected inside sub/, beside the subassembly DLL; the first fact checks
            // that no copy appears in the folder root.
            proxy = Path.Combine(folder, "sub", "ab6dbcfe74704e15bf2e844e5e11ccca_Proxy.dll");
            template = Path.Combine(folder, "ProxyDllTemplate.tpl");
            File.Copy(Path.Combine(built, "Example.exe"), Path.Combine(folder, "Example.exe"));
            File.Copy(Path.Combine(built, "ProxyDllTemplate.tpl"), template);
            File.Copy(Path.Combine(built, "CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020.dll"), Path.Combine(folder, "sub", "CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020.dll"));
        }

        /// <summary>
        /// Runs the example on the subassembly with the given calls; returns its exit code.
        /// </summary>
        private int Run(out string output, params string[] calls)
        {
            // The paths are relative, so they resolve against the working directory set next. Each
            // call name becomes a separate argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Example.exe sub/CH_DE_Kabeltrog_Ausfuehrungsart_2_V2020.dll " + string.Join(" ", calls));
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // Stderr is drained asynchronously while stdout is read, so a full pipe cannot
                // stall the child. The output is stdout followed by stderr.
                Task<string> errors = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + errors.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void FirstUseBuildsTheProxyBesideTheSubassemblyAndEveryCallReachesIt()
        {
            string output;
            Assert.Equal(0, Run(out output, "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters"));
            Assert.Equal("Draw" + Subassembly + "\nGetLogicalNames" + Subassembly + "\nGetInputParameters" + Subassembly + "\nGetOutputParameters" + Subassembly + "\n", output);
            Assert.True(File.Exists(proxy));
            Assert.False(File.Exists(Path.Combine(folder, "ab6dbcfe74704e15bf2e844e5e11ccca_Proxy.dll")));
        }

        [Fact]
        public void OnlyATemplateWrittenAfterTheProxyRebuildsIt()
        {
            string output;
            Run(out output, "Draw");
            // Prefixes the text the proxy prints with "changed ", so a rebuild from this template
            // shows in the output.
            File.WriteAllText(template, File.ReadAllText(template).Replace("call + \" %", "\"changed \" + call + \" %"));
            // The template is now an hour older than the proxy, so the existing proxy is expected
            // to be kept and the output to stay unchanged.
            File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(-1));
            Run(out output, "Draw");
            Assert.Equal("Draw" + Subassembly + "\n", output);
            // The template is now newer than the proxy, which is expected to trigger a rebuild
            // with the edited text.
            File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(1));
            Run(out output, "Draw");
            Assert.Equal("changed Draw" + Subassembly + "\n", output);
        }

        [Fact]
        public void AProxyWithNoTemplateIsLoadedAsItIs()
        {
            string output;
            Run(out output, "Draw");
            File.Delete(template);
            Assert.Equal(0, Run(out output, "GetLogicalNames"));
            Assert.Equal("GetLogicalNames" + Subassembly + "\n", output);
        }

        [Fact]
        public void WithNeitherProxyNorTemplateCallsFail()
        {
            string output;
            // Deleted before the first run, so neither a proxy nor a template ever exists.
            File.Delete(template);
            Assert.NotEqual(0, Run(out output, "Draw"));
            Assert.Contains("NullReferenceException", output);
            Assert.False(File.Exists(proxy));
        }

        [Fact]
        public void ABrokenTemplateFailsWithItsCompilerErrorsAndLeavesNoProxy()
        {
            string output;
            Run(out output, "Draw");
            File.WriteAllText(template, "not C#");
            // Dating the template after the proxy forces a rebuild attempt. That attempt should
            // report C# compiler errors and leave no proxy behind.
            File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(1));
            Assert.NotEqual(0, Run(out output, "Draw"));
            Assert.Contains("error CS", output);
            Assert.False(File.Exists(proxy));
        }
    }
}
