// Stand-in for Revit's database API: not Revit. It holds only the types and members that the
// add-in calls, over a model kept as plain XML (see README.md), so that the add-in runs here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Thrown when the user presses Esc during a pick.</summary>
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    /// <summary>Thrown when an argument is not accepted, such as a ribbon tab name already in use.</summary>
    public class ArgumentException : Exception
    {
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public class Application
    {
        public string SharedParametersFilename { get; set; } = "";

        public Document OpenDocumentFile(string path) => new Document(this, path);

        /// <summary>Null where the file named by SharedParametersFilename does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : MEPCurve
    {
        internal CableTray(Document document, System.Xml.Linq.XElement xml) : base(document, xml) { }
    }

    public class Conduit : MEPCurve
    {
        internal Conduit(Document document, System.Xml.Linq.XElement xml) : base(document, xml) { }
    }
}

namespace Autodesk.Revit.DB
{
    using Application = Autodesk.Revit.ApplicationServices.Application;

    /// <summary>
    /// The numbers from OST_CableTray down run in sequence here and are not Revit's own category
    /// ids, so they match only ids made by this stub.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_CableTrayFitting = -2008126,
        OST_ConduitFitting = -2008128,
        OST_CableTray = -2000001,
        OST_Conduit = -2000002,
        OST_ElectricalEquipment = -2000003,
        OST_ElectricalFixtures = -2000004,
        OST_LightingFixtures = -2000005,
        OST_LightingDevices = -2000006,
        OST_CommunicationDevices = -2000007,
        OST_DataDevices = -2000008,
        OST_FireAlarmDevices = -2000009,
        OST_NurseCallDevices = -2000010,
        OST_SecurityDevices = -2000011,
        OST_TelephoneDevices = -2000012,
        OST_ElectricalCircuit = -2000013,
        OST_ProjectInformation = -2000014,
        OST_TextNotes = -2000015,
        OST_Views = -2000016,
    }

    /// <summary>Matched by name against the model file's parameters that have no GUID.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK,
        FAMILY_CONTENT_PART_TYPE,
        RBS_ELEC_SYSTEM_CLASSIFICATION_PARAM,
        RBS_WIRE_NUMBER,
        RBS_SYSTEM_ABBREVIATION_PARAM,
        RBS_SYSTEM_NAME_PARAM,
        STR_CATALOG_PART_DESCRIPTION_DETAILED,
        SYMBOL_NAME_PARAM,
        LEADER_FREE_PLACEMENT,
        LEADER_FREE_ANGLE,
        LEADER_ARROWHEAD_IS_DEFAULT_TERMINATOR,
        LINE_COLOR,
        LEADER_OFFSET_FROM_HOST,
        LINE_PEN_NAME,
        TEXT_FONT,
        TEXT_SIZE,
        TEXT_WIDTH_SCALE,
        TEXT_BOLD,
        TEXT_ITALIC,
        TEXT_UNDERLINE,
        LEADER_LINE_WEIGHT,
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public enum LeaderAtachement { TopLine, Midpoint, BottomLine }

    public enum HorizontalTextAlignment { Left, Center, Right }

    public enum VerticalTextAlignment { Top, Middle, Bottom }

    public enum TextNoteLeaderTypes { TNLT_ARC_L, TNLT_ARC_R, TNLT_STRAIGHT_L, TNLT_STRAIGHT_R }

    public class ElementId
    {
        public ElementId(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public class ElementSet { }

    public class XYZ
    {
        public static readonly XYZ BasisX = new(1, 0, 0);
        public static readonly XYZ BasisZ = new(0, 0, 1);

        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator /(XYZ a, double d) => new(a.X / d, a.Y / d, a.Z / d);

        public XYZ Subtract(XYZ other) => this - other;
        private double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        private XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        private double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this / GetLength();
        public double DistanceTo(XYZ other) => (this - other).GetLength();
        public bool IsAlmostEqualTo(XYZ other) => DistanceTo(other) < 1e-9;

        /// <summary>Counter-clockwise angle about normal from right to this vector, 0 to 2π.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            double angle = Math.Atan2(normal.DotProduct(right.CrossProduct(this)), right.DotProduct(this));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public override string ToString() => FormattableString.Invariant($"{X} {Y} {Z}");

        internal static XYZ Parse(string text)
        {
            if (text == null)
                return null;
            double[] v = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(v[0], v[1], v[2]);
        }
    }

    public class Transform
    {
        internal Transform(XYZ origin) { Origin = origin; }
        public XYZ Origin { get; }
    }

    public class Location { }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public class Curve { }

    public class Line : Curve
    {
        internal Line(XYZ start, XYZ end) { Direction = (end - start).Normalize(); }
        public XYZ Direction { get; }
    }

    public class Reference
    {
        internal Reference(ElementId elementId, XYZ globalPoint) { ElementId = elementId; GlobalPoint = globalPoint; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    public class Category
    {
        private Category(BuiltInCategory category) { Id = new ElementId((long)category); }
        public ElementId Id { get; }

        /// <summary>
        /// The document is ignored and a category is made for any value, INVALID included, where
        /// Revit gives null for a category the document does not have.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory category) => new(category);

        internal static Category Of(string name) => Enum.TryParse(name, out BuiltInCategory c) ? new(c) : null;
    }

    public class CategorySet
    {
        internal readonly List<ElementId> m_ids = [];
        /// <summary>
        /// Always returns true and adds a category already in the set a second time, where Revit
        /// returns false for it.
        /// </summary>
        public bool Insert(Category category)
        {
            m_ids.Add(category.Id);
            return true;
        }
    }

    public class Parameter
    {
        private readonly Element m_element;
        private readonly XElement m_xml;

        internal Parameter(Element element, XElement xml) { m_element = element; m_xml = xml; }

        public string AsString() => (string)m_xml.Attribute("value");
        /// <summary>
        /// Gives the raw stored value, where Revit formats it with the document's units.
        /// </summary>
        public string AsValueString() => (string)m_xml.Attribute("value");
        public int AsInteger() => (int?)m_xml.Attribute("value") ?? 0;
        public double AsDouble() => (double?)m_xml.Attribute("value") ?? 0;

        /// <summary>
        /// Only the open transaction is checked: any value is written over any parameter, with none
        /// of the read-only or storage-type checks that Revit makes.
        /// </summary>
        public bool Set(string value) => Write(value);
        public bool Set(int value) => Write(value);
        public bool Set(double value) => Write(value);

        private bool Write(object value)
        {
            m_element.Document.CheckModifiable();
            m_xml.SetAttributeValue("value", value);
            return true;
        }
    }

    public class Element
    {
        internal Element(Document document, XElement xml) { Document = document; Xml = xml; }

        internal XElement Xml { get; }
        public Document Document { get; }
        public ElementId Id => new((long)Xml.Attribute("id"));
        public string Name => (string)Xml.Attribute("name") ?? "";
        public Category Category => Category.Of((string)Xml.Attribute("category"));

        /// <summary>A line from start to end, or a point.</summary>
        public Location Location =>
            Xml.Attribute("start") != null ? new LocationCurve(new Line(GetPoint("start"), GetPoint("end")))
            : Xml.Attribute("point") != null ? new LocationPoint(GetPoint("point")) : null;

        public Parameter get_Parameter(BuiltInParameter parameter) =>
            Find(p => (string)p.Attribute("name") == parameter.ToString() && p.Attribute("guid") == null);

        public Parameter get_Parameter(Guid guid) => Find(p => (Guid?)p.Attribute("guid") == guid);

        private Parameter Find(Func<XElement, bool> match)
        {
            XElement xml = Xml.Elements("Parameter").FirstOrDefault(match);
            return xml == null ? null : new Parameter(this, xml);
        }

        internal XYZ GetPoint(string name) => XYZ.Parse((string)Xml.Attribute(name));

        internal void SetAttribute(string name, object value)
        {
            Document.CheckModifiable();
            Xml.SetAttributeValue(name, value);
        }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, XElement xml) : base(document, xml) { }

        /// <summary>
        /// No check that the name is free, so a second type of the same name is made, where Revit
        /// throws.
        /// </summary>
        public ElementType Duplicate(string name)
        {
            var xml = new XElement(Xml);
            xml.SetAttributeValue("name", name);
            return (ElementType)Document.Add(xml);
        }
    }

    public class View : Element
    {
        internal View(Document document, XElement xml) : base(document, xml) { }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document, XElement xml) : base(document, xml) { }
    }

    public class Family : Element
    {
        internal Family(Document document, XElement xml) : base(document, xml) { }
    }

    /// <summary>The type of a family instance; its family is the instance's Family child.</summary>
    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, XElement xml) : base(document, xml) { }
        public Family Family => Xml.Element("Family") is XElement family ? new Family(Document, family) : null;
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, XElement xml) : base(document, xml) { }
        /// <summary>
        /// The instance's own XML is wrapped as its type, so the symbol has the instance's Id and
        /// Name; in Revit the type is a separate element.
        /// </summary>
        public FamilySymbol Symbol => new(Document, Xml);
        public MEPModel MEPModel => new(new ConnectorManager(this));
        /// <summary>
        /// Carries only the origin, the zero point where the instance has none, with no rotation as
        /// a Revit transform has.
        /// </summary>
        public Transform GetTransform() => new(GetPoint("point") ?? new XYZ());
    }

    public class MEPModel
    {
        internal MEPModel(ConnectorManager connectorManager) { ConnectorManager = connectorManager; }
        public ConnectorManager ConnectorManager { get; }
    }

    /// <summary>Cable trays and conduits; sizes are in feet.</summary>
    public class MEPCurve : Element
    {
        internal MEPCurve(Document document, XElement xml) : base(document, xml) { }
        public ConnectorManager ConnectorManager => new(this);
        public double Width => (double?)Xml.Attribute("width") ?? 0;
        public double Height => (double?)Xml.Attribute("height") ?? 0;
        public double Diameter => (double?)Xml.Attribute("diameter") ?? 0;
    }

    public class ConnectorManager
    {
        private readonly Element m_owner;
        internal ConnectorManager(Element owner) { m_owner = owner; }

        public ConnectorSet Connectors => new(m_owner.Xml.Elements("Connector").Select(c => new Connector(m_owner, c)));

        public Connector Lookup(int id) => Connectors.m_connectors.FirstOrDefault(c => c.Id == id);
    }

    public class ConnectorSet : IEnumerable
    {
        internal readonly List<Connector> m_connectors;
        internal ConnectorSet(IEnumerable<Connector> connectors) { m_connectors = connectors.ToList(); }
        public bool IsEmpty => m_connectors.Count == 0;
        public IEnumerator GetEnumerator() => m_connectors.GetEnumerator();
    }

    /// <summary>A join is written on either end as joined="element:connector".</summary>
    public class Connector
    {
        private readonly XElement m_xml;
        internal Connector(Element owner, XElement xml) { Owner = owner; m_xml = xml; }

        public Element Owner { get; }
        public int Id => (int)m_xml.Attribute("id");
        public XYZ Origin => XYZ.Parse((string)m_xml.Attribute("origin"));

        public ConnectorSet AllRefs => new(Owner.Document.Root.Descendants("Connector")
            .Where(c => Joins(c, m_xml) || Joins(m_xml, c))
            .Select(c => new Connector(Owner.Document.Wrap(c.Parent), c)));

        private static bool Joins(XElement from, XElement to) =>
            ((string)from.Attribute("joined") ?? "").Split(' ').Contains($"{to.Parent.Attribute("id").Value}:{to.Attribute("id").Value}");
    }

    public class TextNoteType : ElementType
    {
        internal TextNoteType(Document document, XElement xml) : base(document, xml) { }
    }

    public class TextNote : Element
    {
        internal TextNote(Document document, XElement xml) : base(document, xml) { }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId) =>
            (TextNote)document.Add(new XElement("Element", new XAttribute("kind", "TextNote"), new XAttribute("category", "OST_TextNotes"),
                new XAttribute("view", viewId), new XAttribute("type", typeId), new XAttribute("point", position), new XAttribute("text", text)));

        public string Text => (string)Xml.Attribute("text");
        public LeaderAtachement LeaderLeftAttachment { set => SetAttribute("leaderLeft", value); }
        public LeaderAtachement LeaderRightAttachment { set => SetAttribute("leaderRight", value); }
        public VerticalTextAlignment VerticalAlignment { set => SetAttribute("verticalAlignment", value); }
        public HorizontalTextAlignment HorizontalAlignment { set => SetAttribute("horizontalAlignment", value); }

        public Leader AddLeader(TextNoteLeaderTypes leaderType)
        {
            Document.CheckModifiable();
            var xml = new XElement("Leader", new XAttribute("type", leaderType));
            Xml.Add(xml);
            return new Leader(this, xml);
        }
    }

    public class Leader
    {
        private readonly TextNote m_note;
        private readonly XElement m_xml;
        internal Leader(TextNote note, XElement xml) { m_note = note; m_xml = xml; }

        public XYZ End
        {
            set
            {
                m_note.Document.CheckModifiable();
                m_xml.SetAttributeValue("end", value);
            }
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        public FilteredElementCollector(Document document) { m_elements = document.Elements; }

        /// <summary>The elements that the view shows, and those drawn in it.</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            string[] shown = ((string)document.GetElement(viewId).Xml.Attribute("shows") ?? "").Split(' ');
            m_elements = document.Elements.Where(e => shown.Contains(e.Id.ToString()) || (string)e.Xml.Attribute("view") == viewId.ToString());
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.Id.Value == (long)category);
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
        public Element FirstElement() => m_elements.FirstOrDefault();

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            m_elements = m_elements.Where(predicate);
            return this;
        }

        /// <summary>
        /// Enumerates even with no filter applied, where Revit throws for a collector that has
        /// none.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => m_elements.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A model opened from an XML file: a Model root with Element children. Changes need an
    /// open transaction, and a transaction not committed is rolled back.
    /// </summary>
    public class Document
    {
        private XDocument m_xml;
        private int m_openTransactions;

        internal Document(Application application, string path)
        {
            Application = application;
            PathName = Path.GetFullPath(path);
            m_xml = XDocument.Load(PathName);
        }

        public Application Application { get; }
        public string PathName { get; }
        public View ActiveView => (View)GetElement(new ElementId((long)Root.Attribute("activeView")));
        public ProjectInfo ProjectInformation => Elements.OfType<ProjectInfo>().FirstOrDefault();
        public BindingMap ParameterBindings => new(this);

        internal XElement Root => m_xml.Root;
        internal IEnumerable<Element> Elements => Root.Elements("Element").Select(Wrap);

        public Element GetElement(ElementId id) => Elements.FirstOrDefault(e => e.Id.Equals(id));
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public void Save() => m_xml.Save(PathName);

        internal Element Wrap(XElement xml) => (string)xml.Attribute("kind") switch
        {
            "CableTray" => new CableTray(this, xml),
            "Conduit" => new Conduit(this, xml),
            "FamilyInstance" => new FamilyInstance(this, xml),
            "TextNoteType" => new TextNoteType(this, xml),
            "TextNote" => new TextNote(this, xml),
            "View" => new View(this, xml),
            "ProjectInfo" => new ProjectInfo(this, xml),
            _ => new Element(this, xml),
        };

        internal Element Add(XElement xml)
        {
            CheckModifiable();
            xml.SetAttributeValue("id", Root.Elements("Element").Max(e => (long)e.Attribute("id")) + 1);
            Root.Add(xml);
            return Wrap(xml);
        }

        internal void CheckModifiable()
        {
            if (m_openTransactions == 0)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
        }

        internal XElement Snapshot(int opened)
        {
            m_openTransactions += opened;
            return new XElement(Root);
        }

        internal void Close(XElement restore, int opened)
        {
            m_openTransactions -= opened;
            if (restore != null)
                m_xml = new XDocument(restore);
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document m_document;
        private XElement m_snapshot;

        public TransactionGroup(Document document) { m_document = document; }

        public TransactionStatus Start(string name)
        {
            m_snapshot = m_document.Snapshot(0);
            return TransactionStatus.Started;
        }

        public TransactionStatus Assimilate()
        {
            m_snapshot = null;
            return TransactionStatus.Committed;
        }

        public void Dispose()
        {
            if (m_snapshot != null)
                m_document.Close(m_snapshot, 0);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document m_document;
        private XElement m_snapshot;

        public Transaction(Document document) { m_document = document; }

        public TransactionStatus Start(string name)
        {
            m_snapshot = m_document.Snapshot(1);
            return TransactionStatus.Started;
        }

        /// <summary>
        /// Always reports Committed; Revit runs failure handling here and can roll back instead.
        /// </summary>
        public TransactionStatus Commit()
        {
            m_document.Close(null, 1);
            m_snapshot = null;
            return TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            m_document.Close(m_snapshot, 1);
            m_snapshot = null;
            return TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (m_snapshot != null)
                RollBack();
        }
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new("Length");
        public static ForgeTypeId Number { get; } = new("Number");

        public static class String
        {
            public static ForgeTypeId Text { get; } = new("Text");
        }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; }
        public ForgeTypeId Type { get; }
        public Guid GUID { get; set; } = Guid.NewGuid();
    }

    public class Definition
    {
        internal Definition(string[] fields) { GUID = Guid.Parse(fields[1]); Name = fields[2]; Type = new(fields[3]); }
        public string Name { get; }
        public Guid GUID { get; }
        internal ForgeTypeId Type { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string[] fields) : base(fields) { }
    }

    /// <summary>
    /// A shared parameter file of tab-separated lines: GROUP name, and PARAM guid name type group.
    /// </summary>
    public class DefinitionFile
    {
        private readonly string m_path;
        internal DefinitionFile(string path) { m_path = path; }

        public DefinitionGroups Groups => new(this);

        internal IEnumerable<string[]> Lines(string kind) =>
            File.ReadAllLines(m_path).Select(l => l.Split('\t')).Where(f => f[0] == kind);

        internal void Append(params string[] fields) => File.AppendAllText(m_path, string.Join("\t", fields) + "\n");
    }

    public class DefinitionGroups
    {
        private readonly DefinitionFile m_file;
        internal DefinitionGroups(DefinitionFile file) { m_file = file; }

        public DefinitionGroup get_Item(string name) =>
            m_file.Lines("GROUP").Any(f => f[1] == name) ? new DefinitionGroup(m_file, name) : null;

        public DefinitionGroup Create(string name)
        {
            m_file.Append("GROUP", name);
            return new DefinitionGroup(m_file, name);
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { Definitions = new Definitions(file, name); }
        public Definitions Definitions { get; }
    }

    public class Definitions
    {
        private readonly DefinitionFile m_file;
        private readonly string m_group;
        internal Definitions(DefinitionFile file, string group) { m_file = file; m_group = group; }

        public Definition get_Item(string name) =>
            m_file.Lines("PARAM").Where(f => f[4] == m_group && f[2] == name).Select(f => new ExternalDefinition(f)).FirstOrDefault();

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            string[] fields = ["PARAM", options.GUID.ToString(), options.Name, options.Type.TypeId, m_group];
            m_file.Append(fields);
            return new ExternalDefinition(fields);
        }
    }

    public class Binding { }

    public class InstanceBinding : Binding
    {
        public InstanceBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    /// <summary>
    /// Binding a shared parameter gives every element of a bound category that parameter, empty.
    /// An element that has it already keeps it as it is.
    /// </summary>
    public class BindingMap
    {
        private readonly Document m_document;
        internal BindingMap(Document document) { m_document = document; }

        /// <summary>
        /// Returns true only if some element gained the parameter, and any binding other than
        /// InstanceBinding fails the cast; in Revit the result tells whether the binding was added,
        /// and type bindings are accepted.
        /// </summary>
        public bool Insert(Definition definition, Binding binding)
        {
            m_document.CheckModifiable();
            string type = definition.Type.TypeId == "Text" ? "String" : "Double";
            var elements = m_document.Elements
                .Where(e => e.Category != null && ((InstanceBinding)binding).Categories.m_ids.Contains(e.Category.Id) && e.get_Parameter(definition.GUID) == null)
                .ToList();
            foreach (Element element in elements)
                element.Xml.Add(new XElement("Parameter", new XAttribute("name", definition.Name), new XAttribute("guid", definition.GUID), new XAttribute("type", type)));
            return elements.Count > 0;
        }
    }
}
