/*
 * Lets tests drive commands without a user. Open gives each test its own editable copy of the
 * sample model. Run feeds the typed input, answers forms as they open and captures what the
 * command prints. Text, Value and Get read shared parameters by their enum name. Because Run swaps
 * the process-wide console and hooks the global Idle event, the assembly runs its tests one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalneRia.CablemanagerIntegration.Tests
{
    /// <summary>
    /// Opens copies of the sample model and runs commands on them as RevitHost does, with the
    /// user's typed answers and the forms answered in turn.
    /// </summary>
    internal static class Host
    {
        internal static Document Open(Action<XDocument> edit = null)
        {
            XDocument xml = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml"));
            edit?.Invoke(xml);
            // A new GUID-named temp file for each call, so edits and saves never touch sample.xml
            // or another test's copy.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            xml.Save(path);
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        internal static (Result Result, string Output) Run(IExternalCommand command, Document document, string input, params Action<Form>[] answers)
        {
            var pending = new Queue<Action<Form>>(answers);
            var answered = new List<Form>();
            EventHandler idle = (sender, e) =>
            {
                // Only the topmost open form is considered, and only once: the answered list keeps
                // a form that stays open across idle moments from being answered twice.
                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form != null && form.Visible && !answered.Contains(form) && pending.Count > 0)
                {
                    answered.Add(form);
                    Action<Form> answer = pending.Dequeue();
                    // BeginInvoke runs the answer after the idle handler returns, on the form's
                    // own message loop.
                    form.BeginInvoke((Action)(() => answer(form)));
                }
            };
            var output = new StringWriter();
            TextWriter console = Console.Out;
            System.Windows.Forms.Application.Idle += idle;
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                string message = "";
                Result result = command.Execute(new ExternalCommandData(new UIApplication(document)), ref message, new ElementSet());
                return (result, output.ToString());
            }
            finally
            {
                // Unhooking here keeps any leftover answers from firing on the forms of a later
                // run.
                System.Windows.Forms.Application.Idle -= idle;
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// Types a file name into an open or save dialog and accepts it.
        /// </summary>
        internal static void ChooseFile(Form dialog, string path)
        {
            List<Control> controls = All(dialog).ToList();
            controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        }

        /// <summary>
        /// Flattens the control tree depth first, each control before its children, so dialog
        /// controls nested inside panels are found.
        /// </summary>
        internal static IEnumerable<Control> All(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        internal static double Value(Element element, string name) => Get(element, name).AsDouble();

        internal static string Text(Element element, string name) => Get(element, name).AsString();

        /// <summary>
        /// Enum.Parse throws for a name that is not a CablemanagerParameter member, which fails the
        /// test at once.
        /// </summary>
        private static Parameter Get(Element element, string name) =>
            element.get_Parameter(CablemanagerParameters.GetGuid((CablemanagerParameter)Enum.Parse(typeof(CablemanagerParameter), name)));
    }
}
