/*
 * Wraps a proxy class that is compiled at runtime from a text template and then called through
 * reflection. The static constructor decides whether the proxy DLL beside the executing assembly
 * must be rebuilt, fills the template placeholders, compiles it, then loads it and caches four
 * method handles and one proxy instance. The public instance methods forward to that one shared
 * instance, so every wrapper object shares its state. Failures during setup surface when the type
 * is first used, wrapped by the runtime in a TypeInitializationException.
 */
namespace Subassembly
{
    using System;
    internal class FSS_Planumsknick_gesamt
    {
        /// <summary>
        /// Single proxy instance shared by all wrapper objects, created once in InitializeMethods.
        /// </summary>
        private static object _subassemblyProxy;
        /// <summary>
        /// Handles are looked up by name; GetMethod returns null when no public method of that name
        /// exists.
        /// </summary>
        private static System.Reflection.MethodInfo _DrawMethod;
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        private static System.Reflection.MethodInfo _GetInputParametersMethod;
        private static System.Reflection.MethodInfo _GetOutputParametersMethod;
        static FSS_Planumsknick_gesamt()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            string dllFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string dllFile = System.IO.Path.Combine(dllFolder, "d0ce8a0b00d643a29de55d8247eca28f_Proxy.dll");
            string exeFolder = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFile = System.IO.Path.Combine(exeFolder, "ProxyDllTemplate.tpl");
            bool needCompile = false;
            // Rebuild when the DLL is missing, or when the template exists and was written after
            // the DLL. If the DLL exists but the template does not, the existing DLL is used
            // unchanged.
            if (!System.IO.File.Exists(dllFile))
                needCompile = true;
            else if(System.IO.File.Exists(templateFile))
            {
                System.DateTime dllWriteTime = System.IO.File.GetLastWriteTime(dllFile);
                System.DateTime tplWriteTime = System.IO.File.GetLastWriteTime(templateFile);
                if (dllWriteTime < tplWriteTime)
                    needCompile = true;
            }
            if (needCompile)
            {
                string sourceCodes = System.IO.File.ReadAllText(templateFile);
                // Replace substitutes every occurrence and is case-sensitive, so placeholders must
                // match exactly.
                sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "FSS_Planumsknick_gesamt");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "d0ce8a0b00d643a29de55d8247eca28f");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "10.4.524.0");
                string [] assembliesReferenced = new string [] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};
                // The old DLL is removed first so that the compiler can write to the same path.
                if(System.IO.File.Exists(dllFile))
                    System.IO.File.Delete(dllFile);
                CompileCodes(sourceCodes, assembliesReferenced, dllFile);
            }
            // Runs whether or not a compile happened, loading whichever DLL is now on disk.
            InitializeMethods(dllFile);
        }
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, so that case reaches
                // the catch below.
                Type type = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.FSS_Planumsknick_gesamt", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                // Requires a public parameterless constructor on the proxy type.
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch(Exception e)
            {
                // Wraps any loading failure with the DLL path and keeps the original as the inner
                // exception.
                throw new ApplicationException("Failed to load the proxy from " + dllFile + "!", e);
            }
        }
        private static void CompileCodes(string sourceCodes, string [] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information for the output assembly.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults results = provider.CompileAssemblyFromSource(cp, new string [] { sourceCodes});
                // Only errors abort; warnings are ignored. The message joins each compiler error
                // on its own line.
                if (results.Errors.HasErrors)
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine
                        + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(results.Errors)));
            }
        }
        public void Draw()
        {
            // A null argument array means the proxy method takes no parameters; its return value
            // is discarded, and exceptions it throws arrive wrapped in TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames()
        {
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
