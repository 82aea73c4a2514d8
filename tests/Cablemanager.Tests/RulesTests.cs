/*
 * Checks how the Cablemanager model is built from Revit elements by calling its static builder
 * directly instead of going through a command. Cableways take their segments from coded parameters
 * or from the configured defaults, and fittings merge the ends of their cableways into shared
 * nodes. A transition places its node at a midpoint or at the fitting it joins. Each case edits a
 * copy of the sample model, runs Export and reads back the nodes, cableways and segments by
 * position.
 */
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Xunit;
using ZalneRia.CablemanagerIntegration;

namespace ZalneRia.CablemanagerIntegration.Tests
{
    /// <summary>
    /// The rules of the export model that the export rests on.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Single throws when the id is absent or repeated, so a bad id fails the edit at once.
        /// </summary>
        private static XElement Element(XDocument xml, int id) => xml.Root.Elements("Element").Single(e => (int)e.Attribute("id") == id);

        private static XElement Parameter(XDocument xml, int id, string name) => Element(xml, id).Elements("Parameter").Single(p => (string)p.Attribute("name") == name);

        private static Node[] Export(Document document, params long[] ids)
        {
            // The builder keeps its lists in static state, so they are cleared first; otherwise
            // cableways and nodes from earlier tests would remain.
            Cablemanager.ClearAllLists();
            CablemanagerSettings.Initialize(document);
            foreach (Element element in ids.Select(id => document.GetElement(new ElementId(id))))
            {
                // Family instances are treated as fittings that join existing cableway ends; every
                // call here passes the cableways before the fitting.
                if (element is FamilyInstance fitting)
                    Cablemanager.ConnectCablewayNodes(fitting);
                else
                    Cablemanager.CreateCableway(element);
            }
            return Cablemanager.GetNodes().ToArray();
        }

        [Fact]
        public void CablewaysTakeTheirCodedSegmentsAndTheDefaults()
        {
            Document document = Host.Open(xml =>
            {
                Parameter(xml, 10, "SegregationCode2").Attribute("value").Remove();
                Parameter(xml, 10, "SegregationCode4").SetAttributeValue("value", "FA");
                Element(xml, 20).Elements("Parameter").Where(p => p.Attribute("guid") != null).Remove();
            });
            // Set after Open and before Export, these values supply what tray segment 4 and the
            // stripped conduit lack.
            CablemanagerSettings.UseBuildingInNaming = false;
            CablemanagerSettings.SetDefaultSegregationCode("GEN");
            CablemanagerSettings.SetDefaultInstallationMethod("C");
            CablemanagerSettings.SetDefaultFillFactor(0.8);

            Export(document, 10, 20);

            Segment[] tray = Cablemanager.GetCableways().First().GetSegments().ToArray();
            Assert.Equal(new[] { "Segment 1", "Segment 4" }, tray.Select(s => s.Name));
            Assert.Equal(new object[] { 150d, "LV", "E", 0.4 }, new object[] { tray[0].Width, tray[0].SegregationCode.Name, tray[0].InstallationMethod, tray[0].FillFactor });
            // Segment 4 keeps its coded FA and its width but takes installation method C and fill
            // factor 0.8 from the defaults.
            Assert.Equal(new object[] { 300d, "FA", "C", 0.8 }, new object[] { tray[1].Width, tray[1].SegregationCode.Name, tray[1].InstallationMethod, tray[1].FillFactor });
            Segment conduit = Cablemanager.GetCableways().Last().GetSegments().Single();
            Assert.Equal(new object[] { "Segment 1", 25d, "GEN", "C", 0.8 }, new object[] { conduit.Name, conduit.Width, conduit.SegregationCode.Name, conduit.InstallationMethod, conduit.FillFactor });
            // Codes are listed in the order they are met: LV and FA from the tray, then GEN from
            // the conduit.
            Assert.Equal(new[] { "LV", "FA", "GEN" }, Cablemanager.GetSegregationCodes().Select(c => c.Name));
        }

        [Fact]
        public void AFittingJoinsTheEndsOfItsCablewaysInOneNode()
        {
            Node[] nodes = Export(Host.Open(), 10, 11, 12);

            Assert.Equal(new[] { "CT_10-0", "CT_11-1", "L1_12" }, nodes.Select(n => n.Name));
            Cableway[] cableways = Cablemanager.GetCableways().ToArray();
            Assert.Same(nodes[2], cableways[0].ToNode);
            Assert.Same(nodes[2], cableways[1].FromNode);
            // Node coordinates come out in metres at 0.3048 per foot, so X is 10.5 × 0.3048 =
            // 3.2004.
            Assert.Equal(new[] { 10.5 * 0.3048, 0, 10 * 0.3048 }, new[] { nodes[2].X, nodes[2].Y, nodes[2].Z });

            // A fitting whose origin is at one of its connectors keeps the node found there.
            nodes = Export(Host.Open(xml => Element(xml, 12).SetAttributeValue("point", "10 0 10")), 10, 11, 12);
            Assert.Equal(new[] { "CT_10-0", "CT_10-1", "CT_11-1" }, nodes.Select(n => n.Name));
            Assert.All(Cablemanager.GetCableways(), c => Assert.Contains(c.FromNode, nodes));
        }

        [Fact]
        public void ATransitionsNodeIsTheMidpointOfItsConnectorsOrTheFittingItJoins()
        {
            void MakeTransition(XDocument xml) => Element(xml, 12).Element("Family").Element("Parameter").SetAttributeValue("value", 39);

            Node[] nodes = Export(Host.Open(MakeTransition), 10, 11, 12);
            // Point is compared in the model's units, not in the metres of X, Y and Z.
            Assert.True(nodes[2].Point.IsAlmostEqualTo(new XYZ(10.25, 0.25, 10)));

            nodes = Export(Host.Open(xml =>
            {
                MakeTransition(xml);
                xml.Root.Add(XElement.Parse("<Element id=\"13\" kind=\"FamilyInstance\" category=\"OST_CableTrayFitting\" point=\"11 1 10\"><Connector id=\"0\" origin=\"10.5 0.5 10\" joined=\"12:1\" /></Element>"));
            }), 10, 11, 12, 13);
            Assert.Equal(3, nodes.Length);
            // With a fitting joined, the transition's node moves to that fitting's point and takes
            // its description.
            Assert.True(nodes[2].Point.IsAlmostEqualTo(new XYZ(11, 1, 10)));
            Assert.Equal("Cable Tray Fitting - 13", nodes[2].Description);
        }
    }
}
