using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Collections.Generic;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// A cable tray or conduit with its end nodes, type and segments, all taken when it is created.
    /// </summary>
    internal class Cableway
    {
        private readonly List<Segment> m_segments = [];

        internal Cableway(Element element)
        {
            ElementId = element.Id;
            FromNode = Cablemanager.GetOrCreateNode(element, 0);
            ToNode = Cablemanager.GetOrCreateNode(element, 1);
            CablewayType = Cablemanager.GetOrCreateCablewayType(element);
            if (element is CableTray cableTray)
                Width = CablemanagerUtils.ConvertValueToMM(cableTray.Width);
            else if (element is Conduit conduit)
                Width = CablemanagerUtils.ConvertValueToMM(conduit.Diameter);

            // Segments 1 to 5 that have a segregation code; a missing width, fill factor or
            // installation method takes the cableway's width and the defaults.
            for (int n = 1; n <= 5; n++)
            {
                string code = CablemanagerParameters.GetSegregationCode(element, n);
                if (string.IsNullOrEmpty(code))
                    continue;
                double width = CablemanagerParameters.GetSegmentWidth(element, n);
                double fillFactor = CablemanagerParameters.GetSegmentFillFactor(element, n);
                string installationMethod = CablemanagerParameters.GetSegmentInstallationMethod(element, n);
                AddSegment($"Segment {n}", width, code, installationMethod, fillFactor);
            }

            if (m_segments.Count == 0)
                AddSegment("Segment 1", 0, CablemanagerSettings.GetDefaultSegregationCode(), "", 0);
        }

        internal ElementId ElementId { get; }
        internal Node FromNode { get; set; }
        internal Node ToNode { get; set; }
        internal CablewayType CablewayType { get; }
        /// <summary>
        /// Width in mm: a tray's width or a conduit's diameter.
        /// </summary>
        internal double Width { get; }

        internal IEnumerable<Segment> GetSegments()
        {
            return m_segments;
        }

        private void AddSegment(string name, double width, string code, string installationMethod, double fillFactor)
        {
            m_segments.Add(new Segment(
                name,
                width == 0 ? Width : width,
                Cablemanager.GetOrCreateSegregationCode(code),
                string.IsNullOrEmpty(installationMethod) ? CablemanagerSettings.GetDefaultInstallationMethod() : installationMethod,
                fillFactor == 0 ? CablemanagerSettings.GetDefaultFillFactor() : fillFactor));
        }
    }
}
