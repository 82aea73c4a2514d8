// Stand-in for Revit's user interface API: not Revit. Dialogs print to standard output, and the
// user's answers and picks are read from standard input, a line each (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(Document document) { ActiveUIDocument = new UIDocument(document); }
        public UIDocument ActiveUIDocument { get; }
        public ApplicationServices.Application Application => ActiveUIDocument.Document.Application;
    }

    public class UIDocument
    {
        internal UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
        /// <summary>
        /// Does nothing here; there is no view to redraw.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public enum TaskDialogIcon { TaskDialogIconNone, TaskDialogIconWarning, TaskDialogIconError, TaskDialogIconInformation, TaskDialogIconShield }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogCommandLinkId { CommandLink1, CommandLink2, CommandLink3, CommandLink4 }

    public enum TaskDialogResult { None, Ok, Cancel, Close, CommandLink1, CommandLink2, CommandLink3, CommandLink4 }

    /// <summary>Prints itself; a command link is chosen by typing its number.</summary>
    public class TaskDialog
    {
        private readonly List<(TaskDialogCommandLinkId Id, string Text)> m_links = [];

        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public TaskDialogIcon MainIcon { get; set; }
        public bool TitleAutoPrefix { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent) =>
            m_links.Add((id, $"{mainContent} {supportingContent}"));

        /// <summary>
        /// No buttons are offered: with no command links the result is Close when that button is
        /// set, else Ok, without asking the user.
        /// </summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine($"[{Title}] {MainInstruction}");
            if (!string.IsNullOrEmpty(MainContent))
                Console.WriteLine(MainContent);
            if (m_links.Count == 0)
                return CommonButtons.HasFlag(TaskDialogCommonButtons.Close) ? TaskDialogResult.Close : TaskDialogResult.Ok;

            for (int i = 0; i < m_links.Count; i++)
                Console.WriteLine($"  {i + 1}. {m_links[i].Text}");
            return int.TryParse(Console.ReadLine(), out int n) && n >= 1 && n <= m_links.Count
                ? (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), m_links[n - 1].Id.ToString())
                : TaskDialogResult.Cancel;
        }
    }

    public class UIControlledApplication
    {
        /// <summary>
        /// Does nothing, so a tab name already in use throws no ArgumentException as it does in
        /// Revit.
        /// </summary>
        public void CreateRibbonTab(string tabName) { }
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => new();
    }

    public class RibbonPanel
    {
        public RibbonItem AddItem(RibbonItemData itemData) => itemData is PulldownButtonData ? new PulldownButton() : new PushButton();
        public void AddSeparator() { }
    }

    public class RibbonItem { }

    public class PushButton : RibbonItem { }

    public class PulldownButton : RibbonItem
    {
        public PushButton AddPushButton(PushButtonData buttonData) => new();
    }

    public class RibbonItemData
    {
        public string ToolTip { get; set; }
    }

    public class ButtonData : RibbonItemData
    {
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        /// <summary>
        /// All arguments are ignored, so no command class is bound to the button.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) { }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// Starts with the model's selection attribute. A pick reads a line: an element id with an
    /// optional point (x y z; else the element's point or start), several ids for PickObjects, or a point for PickPoint. An empty
    /// line or the end of input is Esc.
    /// </summary>
    public class Selection
    {
        private readonly Document m_document;
        private List<ElementId> m_ids;

        internal Selection(Document document)
        {
            m_document = document;
            m_ids = Split((string)document.Root.Attribute("selection") ?? "").Select(s => new ElementId(long.Parse(s))).ToList();
        }

        public ICollection<ElementId> GetElementIds() => m_ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => m_ids = elementIds.ToList();

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                string[] fields = Prompt(statusPrompt);
                Element element = Pick(fields[0], selectionFilter);
                if (element != null)
                    return new Reference(element.Id, fields.Length >= 4 ? XYZ.Parse(string.Join(" ", fields.Skip(1))) : element.GetPoint("point") ?? element.GetPoint("start"));
            }
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            Prompt(statusPrompt).Select(id => Pick(id, selectionFilter)).Where(e => e != null).Select(e => new Reference(e.Id, null)).ToList();

        public XYZ PickPoint(string statusPrompt) => XYZ.Parse(string.Join(" ", Prompt(statusPrompt)));

        private Element Pick(string id, ISelectionFilter selectionFilter)
        {
            Element element = long.TryParse(id, out long value) ? m_document.GetElement(new ElementId(value)) : null;
            if (element != null && selectionFilter.AllowElement(element))
                return element;
            Console.WriteLine($"Element {id} can't be picked.");
            return null;
        }

        private static string[] Prompt(string statusPrompt)
        {
            Console.WriteLine(statusPrompt);
            string line = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                throw new OperationCanceledException("The user cancelled the pick.");
            return Split(line);
        }

        private static string[] Split(string text) => text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    }
}
