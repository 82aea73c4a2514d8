// Stand-in for the Revit host program: not Revit. It does what Revit does when a ribbon button is
// clicked: loads the add-in named by the manifest beside it, creates the command named by the
// button's full class name, runs it on the opened model and saves the model when it succeeds.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RevitHost <model file> <full class name>");
                return 2;
            }

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string assemblyPath = XDocument.Load(Path.Combine(folder, "Cablemanager_R2024.addin")).Descendants("Assembly").First().Value;
            Assembly addIn = Assembly.LoadFrom(Path.Combine(folder, assemblyPath));
            var command = (IExternalCommand)addIn.CreateInstance(args[1]);
            if (command == null)
            {
                Console.Error.WriteLine($"No command {args[1]} in {assemblyPath}");
                return 2;
            }

            Document document = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(args[0]);
            string message = "";
            Result result = command.Execute(new ExternalCommandData(new UIApplication(document)), ref message, new ElementSet());
            Console.WriteLine(string.IsNullOrEmpty(message) ? $"Result: {result}" : $"Result: {result}: {message}");
            if (result == Result.Succeeded)
                document.Save();
            return 0;
        }
    }
}
