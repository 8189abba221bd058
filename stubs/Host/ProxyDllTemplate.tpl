// Stands in for the CAD host program's proxy template: each method prints its call's name and the
// three filled-in values.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Print(string call)
        {
            System.Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
        public void Draw() { Print("Draw"); }
        public void GetLogicalNames() { Print("GetLogicalNames"); }
        public void GetInputParameters() { Print("GetInputParameters"); }
        public void GetOutputParameters() { Print("GetOutputParameters"); }
    }
}
