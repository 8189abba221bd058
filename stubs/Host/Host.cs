// Stands in for the CAD host program: loads the subassembly library named by the one argument and
// calls the four methods of FSS_Planumsknick_gesamt, as the host does. It does nothing else.
namespace Host
{
    using System;
    internal class Program
    {
        private static void Main(string [] args)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(args[0]);
            // The class is internal, so it is found by name and created by reflection.
            Type type = asm.GetType("Subassembly.FSS_Planumsknick_gesamt", true);
            object subassembly = Activator.CreateInstance(type);
            foreach (string name in new string [] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                type.GetMethod(name).Invoke(subassembly, null);
        }
    }
}
