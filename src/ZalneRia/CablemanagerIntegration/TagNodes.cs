/*
 * Lets the user tag cable trays, conduits and their fittings with leadered text notes that name
 * the picked element and one of its connectors. Execute asks once whether to add the building
 * value, then resolves the text note type and the active view. It then loops: pick an element,
 * pick a placement point, build the note text and leader end, and create the note in its own
 * transaction. All of these transactions sit inside one transaction group, which is assimilated
 * when the user cancels a pick. The leader end and the text both depend on the element kind and on
 * which connector lies nearest the picked point.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// Manual mode is required because Execute opens its own TransactionGroup and a Transaction per
    /// note.
    /// </summary>
    [Transaction(TransactionMode.Manual)]

    public class TagNodes : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Get UIDocument and Document
            var uidoc = commandData.Application.ActiveUIDocument;
            var doc = uidoc.Document;

            // Ask if building name should be included in node id
            var dlg = new TaskDialog("Cablemanager")
            {
                TitleAutoPrefix = false,
                MainInstruction = "Node Naming",
                MainContent = "Use building identification in node names?"
            };

            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Yes", "(BUILDING_LEVEL_ID)");
            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "No", "(LEVEL_ID)");

            // Any result other than the first command link, including closing the dialog, counts
            // as "No".
            var useBuilding = dlg.Show() == TaskDialogResult.CommandLink1;

            // Restricts PickObject to fittings, cable trays and conduits, so CreateTextNoteText
            // sees only those kinds.
            var selectionFilter = new SelectionFilter();

            using (var tg = new TransactionGroup(doc))
            {
                tg.Start("Node Id");
                // Resolved once before the loop, and inside the group, so a type created here is
                // merged into the same undo step as the notes.
                var noteTypeId = GetOrCreateTextNoteType(doc).Id;
                // Notes go into the view that is active when the command starts.
                var viewId = doc.ActiveView.Id;

                // The only exit is the cancellation caught below, so the user keeps placing notes
                // until they press Escape at either pick.
                while (true)
                {
                    try
                    {
                        using (var t = new Transaction(doc))
                        {
                            // The transaction starts before the picks, so a cancelled pick leaves
                            // it uncommitted and disposing it rolls it back with nothing created.
                            t.Start("Create Text Note");

                            // Prompt user to pick an element
                            var reference = uidoc.Selection.PickObject(ObjectType.Element, selectionFilter, "Please pick a cable tray, conduit or fitting");
                            // GlobalPoint is where on the element the user clicked, and it decides
                            // which connector is treated as nearest.
                            var globalPoint = reference.GlobalPoint;

                            // Prompt user to pick placement point for id
                            var idPoint = uidoc.Selection.PickPoint("Please pick id placement");

                            var element = doc.GetElement(reference);
                            var leaderEndPoint = GetLeaderEndPoint(element, globalPoint);
                            var textNoteText = CreateTextNoteText(element, globalPoint, useBuilding);
                            // AngleOnPlaneTo with normal Z measures, in the XY plane, the
                            // direction from the leader end towards the text against the X axis,
                            // giving radians from 0 to 2π.
                            var angle = (idPoint.Subtract(leaderEndPoint)).Normalize().AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                            // For example, π/2 radians becomes 90 degrees, which
                            // GetHorizontalAlignment maps to Right.
                            var rotationAngle = angle * (180 / Math.PI); // Convert from radians to degrees

                            var textNote = TextNote.Create(doc, viewId, idPoint, textNoteText, noteTypeId);
                            textNote.LeaderLeftAttachment = LeaderAtachement.Midpoint;
                            textNote.LeaderRightAttachment = LeaderAtachement.Midpoint;
                            textNote.VerticalAlignment = VerticalTextAlignment.Bottom;
                            textNote.HorizontalAlignment = GetHorizontalAlignment(rotationAngle);
                            // The leader is added first and only then has its end moved to the
                            // connector origin or the fitting location.
                            var leader = textNote.AddLeader(TextNoteLeaderTypes.TNLT_ARC_L);
                            leader.End = leaderEndPoint;

                            t.Commit();

                        }
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        // Leaves the loop with the current transaction rolled back; the notes
                        // already committed stay in the group.
                        break;
                    }
                }

                // Assimilate merges every per-note transaction into a single undo entry named
                // "Node Id".
                tg.Assimilate();
            }
                

            return Result.Succeeded;
        }
        /// <summary>
        /// Returns the first TextNoteType named "Cablemanager". Otherwise it duplicates the first
        /// TextNoteType in the document under that name and sets its leader and text parameters in
        /// its own transaction, so later runs reuse the created type.
        /// </summary>
        private TextNoteType GetOrCreateTextNoteType(Document doc)
        {
            const string noteTypeName = "Cablemanager";

            // Try to find the TextNoteType by name
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(TextNoteType));

            foreach (Element element in collector)
            {
                if (element.Name == noteTypeName)
                {
                    return element as TextNoteType;
                }
            }

            // TextNoteType not found, create a new one
            using (Transaction t = new Transaction(doc))
            {
                t.Start("Create Text Note Type");

                // FirstElement reruns the same class filter, so the duplicate is based on
                // whichever text type the collector yields first.
                TextNoteType originalType = collector.FirstElement() as TextNoteType;
                TextNoteType newType = originalType.Duplicate(noteTypeName) as TextNoteType;

                newType.get_Parameter(BuiltInParameter.LEADER_FREE_PLACEMENT).Set(0);
                newType.get_Parameter(BuiltInParameter.LEADER_FREE_ANGLE).Set(1);
                newType.get_Parameter(BuiltInParameter.LEADER_ARROWHEAD_IS_DEFAULT_TERMINATOR).Set(1);
                newType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(0);
                // Leader offset and text size are both 2 mm, converted to Revit internal units.
                newType.get_Parameter(BuiltInParameter.LEADER_OFFSET_FROM_HOST).Set(CablemanagerUtils.ConvertMMToInternalUnits(2));
                newType.get_Parameter(BuiltInParameter.LINE_PEN_NAME).Set(0);
                newType.get_Parameter(BuiltInParameter.TEXT_FONT).Set("Arial");
                newType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(CablemanagerUtils.ConvertMMToInternalUnits(2));
                newType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(1.0);
                newType.get_Parameter(BuiltInParameter.TEXT_BOLD).Set(0);
                newType.get_Parameter(BuiltInParameter.TEXT_ITALIC).Set(0);
                newType.get_Parameter(BuiltInParameter.TEXT_UNDERLINE).Set(0);
                newType.get_Parameter(BuiltInParameter.LEADER_LINE_WEIGHT).Set(1);

                t.Commit();

                return newType;
            }
        }
        /// <summary>
        /// Picks alignment from the leader-to-text angle in degrees. For example, 90 and 270 give
        /// Right, 180 gives Center, and 30 and 300 give Left. Exact boundaries such as 80, 100, 260
        /// and 280 match no range, so they fall through to Left.
        /// </summary>
        private HorizontalTextAlignment GetHorizontalAlignment(double rotationAngle)
        {
            int downFrom = 260;
            int downTo = 280;
            int upFrom = 80;
            int upTo = 100;

            // Angle is between 260 and 280 degrees
            if (rotationAngle > downFrom && rotationAngle < downTo)
            {
                return HorizontalTextAlignment.Right;
            }

            // Angle is between 80 and 100 degrees
            if (rotationAngle > upFrom && rotationAngle < upTo)
            {
                return HorizontalTextAlignment.Right;
            }

            // Angle is between 100 and 260 degrees
            if (rotationAngle > upTo && rotationAngle < downFrom)
            {
                return HorizontalTextAlignment.Center;
            }

            // Angle is between 280 and 80 degrees
            if (rotationAngle > downTo)
            {
                return HorizontalTextAlignment.Left;
            }

            return HorizontalTextAlignment.Left;
        }
        /// <summary>
        /// Builds the note text. Null input or an element of another kind gives an empty string.
        /// Building and system or family names are upper-cased, and building becomes "?" when the
        /// parameter is missing or AsString gives null. For example, building "b1", system "power",
        /// element 1234 and connector 1 give "B1_POWER_1234-1", and without the building the text
        /// is "POWER_1234-1".
        /// </summary>
        private string CreateTextNoteText(Element element, XYZ globalPoint, bool useBuilding)
        {
            if (element == null)
            {
                return "";
            }
            if (globalPoint == null)
            {
                return "";
            }

            var elementId = element.Id;

            if (element is CableTray || element is Conduit)
            {
                var systemName = element.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsValueString()?.ToUpper() ?? "";

                // Vertical runs are labelled at both ends, one line per connector (Lookup 0 then
                // 1), regardless of which end was nearer the pick.
                if (ElementIsVertical(element))
                {
                    var connector1 = GetConnector(element, 0);
                    var connector2 = GetConnector(element, 1);

                    if (useBuilding)
                    {
                        var building = element.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.Building))?.AsString()?.ToUpper() ?? "?";
                        return $"{building}_{systemName}_{elementId}-{connector1.Id}\n{building}_{systemName}_{elementId}-{connector2.Id}";
                    }
                    else
                    {
                        return $"{systemName}_{elementId}-{connector1.Id}\n{systemName}_{elementId}-{connector2.Id}";
                    }
                }

                // Non-vertical runs name only the connector nearest the picked point.
                var connector = GetNearestConnector(element, globalPoint);

                if (useBuilding)
                {
                    var building = element.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.Building))?.AsString()?.ToUpper() ?? "?";
                    return $"{building}_{systemName}_{elementId}-{connector.Id}";
                }
                else
                {
                    return $"{systemName}_{elementId}-{connector.Id}";
                }
            }
            else if (element is FamilyInstance)
            {
                // Fittings reach this branch as FamilyInstance and are named by type name and
                // element id, with no connector suffix.
                var familyName = element.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM)?.AsValueString()?.ToUpper() ?? "";

                if (useBuilding)
                {
                    var building = element.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.Building))?.AsString()?.ToUpper() ?? "?";
                    return $"{building}_{familyName}_{elementId}";
                }
                else
                {
                    return $"{familyName}_{elementId}";
                }
            }

            return "";
        }
        /// <summary>
        /// Indexes 0 and 1 are used as the two ends of a tray or conduit; any other element kind
        /// gives null.
        /// </summary>
        private Connector GetConnector(Element element, int index)
        {
            if (element is CableTray tray)
            {
                return tray.ConnectorManager.Lookup(index);
            }
            else if (element is Conduit conduit)
            {
                return conduit.ConnectorManager.Lookup(index);
            }

            return null;
        }
        /// <summary>
        /// True only when the location line's direction is within Revit's tolerance of straight up
        /// or straight down; elements without a curve location count as not vertical.
        /// </summary>
        private bool ElementIsVertical(Element element)
        {
            var vertDownDirection = new XYZ(0, 0, -1);
            var vertUpDirection = new XYZ(0, 0, 1);

            if (element.Location is LocationCurve locationCurve)
            {
                var elementCurve = locationCurve.Curve as Line;
                var direction = elementCurve.Direction;

                if (direction.IsAlmostEqualTo(vertDownDirection) || direction.IsAlmostEqualTo(vertUpDirection))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Trays and conduits end the leader at the nearest connector's origin, and fittings end it
        /// at their location point. Other kinds, or fittings without a point location, give null.
        /// </summary>
        private XYZ GetLeaderEndPoint(Element element, XYZ globalPoint)
        {
            if (element == null)
            {
                return null;
            }
            if (globalPoint == null)
            {
                return null;
            }

            if (element is CableTray || element is Conduit)
            {
                var connector = GetNearestConnector(element, globalPoint);
                return connector.Origin;
            }
            else if (element is FamilyInstance)
            {
                var point = (element.Location as LocationPoint)?.Point;
                if (point != null)
                {
                    return point;
                }
            }

            return null;
        }
        /// <summary>
        /// Compares the distances from the picked point to connectors 0 and 1. The comparison is
        /// strict, so a tie returns connector 1. For example, distances of 3 and 5 return connector
        /// 0.
        /// </summary>
        private Connector GetNearestConnector(Element element, XYZ globalPoint)
        {
            if (element == null)
            {
                return null;
            }
            if (globalPoint == null)
            {
                return null;
            }

            if (element is CableTray tray)
            {
                Connector connector1 = tray.ConnectorManager.Lookup(0);
                Connector connector2 = tray.ConnectorManager.Lookup(1);

                var dis1 = connector1.Origin.DistanceTo(globalPoint);
                var dis2 = connector2.Origin.DistanceTo(globalPoint);

                if (dis1 < dis2)
                {
                    return connector1;
                }

                return connector2;
            }
            else if (element is Conduit conduit)
            {
                Connector connector1 = conduit.ConnectorManager.Lookup(0);
                Connector connector2 = conduit.ConnectorManager.Lookup(1);

                var dis1 = connector1.Origin.DistanceTo(globalPoint);
                var dis2 = connector2.Origin.DistanceTo(globalPoint);

                if (dis1 < dis2)
                {
                    return connector1;
                }

                return connector2;
            }

            return null;
        }
        /// <summary>
        /// Accepts cable tray and conduit fittings by category and cable trays and conduits by
        /// class; AllowReference returns false for every reference.
        /// </summary>
        private class SelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                // Elements without a category get 0, which matches neither fitting category, so
                // only the class checks can still accept them.
                long categoryId = element.Category?.Id.Value ?? 0;

                // Check if the element is a cable tray fitting
                if (categoryId == (long)BuiltInCategory.OST_CableTrayFitting)
                {
                    return true;
                }

                // Check if the element is a conduit fitting
                if (categoryId == (long)BuiltInCategory.OST_ConduitFitting)
                {
                    return true;
                }

                // Check if the element is a CableTray
                if (element is CableTray)
                {
                    return true;
                }

                // Check if the element is a Conduit
                if (element is Conduit)
                {
                    return true;
                }
                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
