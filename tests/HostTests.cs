namespace Tests
{
    using System;
    using System.IO;
    using Xunit;
    /// <summary>
    /// Each test runs the stand-in host under mono in a process of its own, because the static
    /// constructor runs once per process; the host and the library lie in different folders.
    /// </summary>
    public class HostTests : IDisposable
    {
        /// <summary>
        /// Text each forwarded call prints after its call name; the proxy file name below begins
        /// with its middle token.
        /// </summary>
        private const string Values = " FSS_Planumsknick_gesamt d0ce8a0b00d643a29de55d8247eca28f 10.4.524.0";
        private const string ProxyName = "d0ce8a0b00d643a29de55d8247eca28f_Proxy.dll";
        private readonly string _exeFolder = NewFolder();
        private readonly string _dllFolder = NewFolder();
        /// <summary>
        /// The template lies beside Host.exe, not beside the library, so the first test can tell
        /// the two folders apart.
        /// </summary>
        private string Template { get { return Path.Combine(_exeFolder, "ProxyDllTemplate.tpl"); } }
        public HostTests()
        {
            string built = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(built, "Host.exe"), Path.Combine(_exeFolder, "Host.exe"));
            File.Copy(Path.Combine(built, "ProxyDllTemplate.tpl"), Template);
            File.Copy(Path.Combine(built, "Subassembly.dll"), Path.Combine(_dllFolder, "Subassembly.dll"));
        }
        public void Dispose()
        {
            Directory.Delete(_exeFolder, true);
            Directory.Delete(_dllFolder, true);
        }
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }
        /// <summary>
        /// The returned output is standard output followed by standard error, and the return value
        /// is the host's exit code.
        /// </summary>
        private int Run(out string output)
        {
            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + Path.Combine(_exeFolder, "Host.exe") + "\" \"" + Path.Combine(_dllFolder, "Subassembly.dll") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
        [Fact]
        public void FirstUseCompilesTheProxyNextToTheLibraryAndForwardsAllFourCalls()
        {
            string output;
            Assert.Equal(0, Run(out output));
            // Each call prints its name plus Values, ending in a bare "\n", in the order the host
            // invokes them.
            Assert.Equal("GetLogicalNames" + Values + "\nGetInputParameters" + Values + "\nGetOutputParameters" + Values
                + "\nDraw" + Values + "\n", output);
            Assert.True(File.Exists(Path.Combine(_dllFolder, ProxyName)));
            Assert.False(File.Exists(Path.Combine(_exeFolder, ProxyName)));
        }
        [Fact]
        public void TheProxyIsRebuiltOnlyWhenTheTemplateIsStrictlyNewer()
        {
            string output;
            Run(out output);
            // A rebuilt proxy then prints "changed" after each call name, which marks whether the
            // next run recompiled.
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("call + \" ", "call + \" changed "));
            DateTime time = DateTime.Now.AddHours(-1);
            File.SetLastWriteTime(Path.Combine(_dllFolder, ProxyName), time);
            // Equal times count as not newer, so the run below must still print the old text.
            File.SetLastWriteTime(Template, time);
            Run(out output);
            Assert.Contains("Draw" + Values, output);
            // One second newer is enough to force a rebuild.
            File.SetLastWriteTime(Template, time.AddSeconds(1));
            Run(out output);
            Assert.Contains("Draw changed" + Values, output);
            // Without a template, the proxy already compiled is used and the run still succeeds.
            File.Delete(Template);
            Assert.Equal(0, Run(out output));
            Assert.Contains("Draw changed" + Values, output);
        }
        [Fact]
        public void ATemplateThatFailsToCompileFailsTheRun()
        {
            File.WriteAllText(Template, "not C#");
            string output;
            Assert.NotEqual(0, Run(out output));
            Assert.Contains("Failed to compile assembly from source!", output);
        }
    }
}
