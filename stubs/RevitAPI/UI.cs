// Stand-in for Revit's UI API (RevitAPIUI.dll): Revit is the host program and is not rebuilt. Only
// the types and members that ixdetro calls are here; a task dialog is written to standard output.
namespace Autodesk.Revit.UI
{
    using System;

    using Autodesk.Revit.DB;

    public enum Result { Succeeded, Failed }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIApplication
    {
        public Autodesk.Revit.ApplicationServices.Application Application { get; } = new Autodesk.Revit.ApplicationServices.Application();
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; } = new UIApplication();
    }

    public static class TaskDialog
    {
        public static void Show(string title, string text)
        {
            Console.WriteLine(title + ": " + text);
        }
    }
}
