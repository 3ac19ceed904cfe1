// Stand-in for Revit, the host program, which is not rebuilt: it does Revit's part in running an
// external command and no more. `Revit.exe <manifest.addin>` reads the add-in manifest, loads its
// Assembly (a relative path is taken from the manifest's folder), creates its FullClassName and
// calls Execute on an STA thread, then prints the Result and the message.
namespace Revit
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml.Linq;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string manifest = Path.GetFullPath(args[0]);
            XElement add_in = XDocument.Load(manifest).Root.Element("AddIn");
            string assembly = Path.Combine(Path.GetDirectoryName(manifest), (string)add_in.Element("Assembly"));
            IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(assembly).CreateInstance((string)add_in.Element("FullClassName"));

            string message = "";
            Result result = command.Execute(new ExternalCommandData(), ref message, new ElementSet());
            Console.WriteLine("{0} {1}", result, message);
            return result == Result.Succeeded ? 0 : 1;
        }
    }
}
