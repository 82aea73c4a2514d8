/*
 * Collects the cable tray and conduit network from the model into static in-memory lists:
 * cableways, nodes, location codes, segregation codes and cableway types. GetOrCreateNode makes
 * one node for each tray or conduit end and reuses any node at the same point, so touching
 * segments share a node. ConnectCablewayNodes then makes one node for a fitting and re-points the
 * cableways that end at the fitting's connectors to it, dropping their old end nodes. This works
 * only on cableways already in the list, so cableways need to be created first.
 * CreateEquipmentNodes adds one node per equipment connector. The getters expose the lists, and
 * ClearAllLists resets them between runs.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZalneRia.CablemanagerIntegration
{
    internal class Cablemanager
    {
        internal static string FileName { get; set; } = null;
        /// <summary>
        /// These lists are static, so they last for the whole Revit session and are shared by every
        /// caller. Only ClearAllLists empties them.
        /// </summary>
        private static readonly List<Cableway> s_cableways = [];
        private static readonly List<Node> s_nodes = [];
        private static readonly List<string> s_locationCodes = [];
        private static readonly List<SegregationCode> s_segregationCodes = [];
        private static readonly List<CablewayType> s_cablewayTypes = [];

        internal static void CreateCableway(Element element)
        {
            s_cableways.Add(new Cableway(element));
        }

        /// <summary>
        /// Without this call, a later run would find and reuse nodes and types left from an earlier
        /// one through the Exists lookups. FileName is not reset here.
        /// </summary>
        internal static void ClearAllLists()
        {
            s_cableways.Clear();
            s_nodes.Clear();
            s_locationCodes.Clear();
            s_segregationCodes.Clear();
            s_cablewayTypes.Clear();
        }

        internal static void ConnectCablewayNodes(FamilyInstance fitting)
        {
            var mepModel = fitting.MEPModel;
            if (mepModel != null)
            {
                var connectorSet = mepModel.ConnectorManager.Connectors;
                var origo = fitting.GetTransform().Origin;
                // id, which may be replaced by a connected fitting's id below, is used only in the
                // node description.
                var id = fitting.Id;

                // Is fitting TRANSITION?
                if (FittingIsTransition(fitting))
                {
                    // Is transition connected to another fitting - use that origo & connectors
                    if (TransitionIsConnectedToFitting(connectorSet, out FamilyInstance connectedFitting))
                    {
                        origo = connectedFitting.GetTransform().Origin;
                        id = connectedFitting.Id;
                    }
                    else
                    {
                        // Not connected to a fitting - use the average of the connector origins
                        XYZ originSum = new();
                        int connectorCount = 0;
                        foreach (Connector connector in connectorSet)
                        {
                            originSum += connector.Origin;
                            connectorCount++;
                        }
                        // Example: connectors at (0,0,0) and (2,0,0) give the node point (1,0,0).
                        origo = originSum / connectorCount;
                    }
                }

                // Node
                if (!NodeExists(origo, out Node node))
                {
                    string description = $"Cable Tray Fitting - {id}";
                    string locationCode = fitting.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsValueString()?.ToUpper() ?? "";

                    if (!s_locationCodes.Contains(locationCode))
                    {
                        s_locationCodes.Add(locationCode);
                    }

                    // Create node id using location code and the node id of the fitting from Revit - align with naming of cableways
                    var nodeNo = fitting.Id.Value;
                    string nodeId;
                    if (CablemanagerSettings.UseBuildingInNaming)
                    {
                        string building = GetBuildingParameterValue(fitting);
                        nodeId = $"{building}_{locationCode}_{nodeNo}";
                    }
                    else
                    {
                        nodeId = $"{locationCode}_{nodeNo}";
                    }

                    node = new(origo, nodeId, description, locationCode);
                    s_nodes.Add(node);
                }

                // A connector on the fitting's own node point is passed over: the cableways there
                // already share that node, and removing it would drop it from the list.
                foreach (Connector connector in connectorSet)
                {
                    // Any other node at a connector's position belongs to an adjoining cableway
                    // end. Every cableway ending there is moved onto the fitting's node, so the
                    // fitting's node joins the cableways.
                    if (NodeExists(connector.Origin, out Node endNode) && endNode != node)
                    {
                        foreach (var cableway in s_cableways)
                        {
                            // The branches are else-if, so a cableway whose both ends sit at this
                            // point has only its FromNode moved.
                            if (cableway.FromNode.Point.IsAlmostEqualTo(endNode.Point))
                            {
                                // This removes the old end node from the list. If another cableway
                                // shared that node, the remove has already happened, and
                                // List.Remove then just returns false.
                                s_nodes.Remove(cableway.FromNode);
                                cableway.FromNode = node;
                            }
                            else if (cableway.ToNode.Point.IsAlmostEqualTo(endNode.Point))
                            {
                                s_nodes.Remove(cableway.ToNode);
                                cableway.ToNode = node;
                            }
                        }
                    }
                }
            }
        }

        private static bool FittingIsTransition(FamilyInstance fitting)
        {
            var family = fitting.Symbol.Family;

            if (family != null)
            {
                // A family with no part-type parameter gives -1, so it is not treated as a
                // transition.
                int partType = family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE)?.AsInteger() ?? -1;
                if (partType == 39 || partType == 47) // CableTrayTransition (39) or ConduitTransitions (47)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool TransitionIsConnectedToFitting(ConnectorSet connectors, out FamilyInstance connectedFitting)
        {
            // Returns the first FamilyInstance found among the elements attached to any connector.
            // Trays and conduits are not FamilyInstances, so they never match.
            foreach (Connector connector in connectors)
            {
                var connectorSet = connector.AllRefs;
                if (!connectorSet.IsEmpty)
                {
                    foreach (Connector refConnector in connectorSet)
                    {
                        if (refConnector.Owner is FamilyInstance fitting)
                        {
                            connectedFitting = fitting;
                            return true;
                        }
                    }
                }
            }
            connectedFitting = null;
            return false;
        }

        /// <summary>
        /// Adds one node per connector with no NodeExists check, so an equipment node can share its
        /// point with a cableway node and still be a separate node.
        /// </summary>
        internal static void CreateEquipmentNodes(FamilyInstance familyInstance)
        {
            var mepModel = familyInstance.MEPModel;
            if (mepModel != null)
            {
                var connectorManager = mepModel.ConnectorManager;
                if (connectorManager != null)
                {
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        // Each connector is wrapped on its own, so an exception skips only that
                        // connector's node and the loop goes on.
                        try
                        {
                            XYZ point = connector.Origin;
                            var name = familyInstance.Name;

                            // Special handling for OST_ElectricalCircuit
                            if (familyInstance.Category.Id.Value == (int)BuiltInCategory.OST_ElectricalCircuit)
                            {
                                var systemClassification = familyInstance.get_Parameter(BuiltInParameter.RBS_ELEC_SYSTEM_CLASSIFICATION_PARAM)?.AsValueString() ?? "";
                                if (!string.IsNullOrEmpty(systemClassification))
                                {
                                    name = systemClassification;
                                }
                            }

                            var id = familyInstance.Id.Value;
                            var description = $"{name} - {id}";

                            string locationCode = familyInstance.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsValueString()?.ToUpper() ?? "";

                            // In case of OST_ElectricalCircuit get Description as location code
                            if (string.IsNullOrEmpty(locationCode))
                            {
                                locationCode = familyInstance.get_Parameter(BuiltInParameter.RBS_WIRE_NUMBER)?.AsValueString()?.ToUpper() ?? "";
                            }

                            if (!s_locationCodes.Contains(locationCode))
                            {
                                s_locationCodes.Add(locationCode);
                            }

                            string nodeId;
                            if (CablemanagerSettings.UseBuildingInNaming)
                            {
                                string building = GetBuildingParameterValue(familyInstance);
                                nodeId = $"{building}_{locationCode}_{id}-{connector.Id}";
                            }
                            else
                            {
                                // Example: code "A1", id 555 and connector 3 give "A1_555-3". The
                                // connector id keeps the nodes of one element apart.
                                nodeId = $"{locationCode}_{id}-{connector.Id}";
                            }

                            Node node = new(point, nodeId, description, locationCode);
                            s_nodes.Add(node);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Index selects the connector, 0 for one end and 1 for the other. Returns null for an
        /// element that is neither a cable tray nor a conduit, or for an index with no connector.
        /// </summary>
        internal static Node GetOrCreateNode(Element element, int index) // Used for cable trays and conduits
        {
            ConnectorManager connectorManager = null;

            // Try to cast the input element to CableTray
            if (element is CableTray cableTray)
            {
                connectorManager = cableTray.ConnectorManager;
            }
            // Try to cast the input element to Conduit
            else if (element is Conduit conduit)
            {
                connectorManager = conduit.ConnectorManager;
            }

            // Connectors 0 and 1 are the two ends, as TagNodes takes them.
            if (connectorManager != null)
            {
                // Lookup returns null when there is no connector with this index, and the method
                // then returns null.
                var connector = connectorManager.Lookup(index);
                if (connector != null)
                {
                    // Point
                    var coords = connector.Origin;

                    // Does node exist in list
                    if (NodeExists(coords, out Node node))
                    {
                        return node;
                    }

                    // Description
                    string description = $"Cableway - {element.Id}";

                    // System Family Name
                    var locationCode = element.get_Parameter(BuiltInParameter.RBS_SYSTEM_ABBREVIATION_PARAM)?.AsValueString()?.ToUpper() ?? "";
                    if (!s_locationCodes.Contains(locationCode))
                    {
                        s_locationCodes.Add(locationCode);
                    }

                    // Create node id using location code and the element id
                    var elementId = element.Id.Value;
                    string nodeId;
                    if (CablemanagerSettings.UseBuildingInNaming)
                    {
                        string building = GetBuildingParameterValue(element);
                        nodeId = $"{building}_{locationCode}_{elementId}-{index}";
                    }
                    else
                    {
                        // Example: abbreviation "PWR", element 12345, index 0 give "PWR_12345-0".
                        nodeId = $"{locationCode}_{elementId}-{index}";
                    }
                    node = new Node(coords, nodeId, description, locationCode);
                    s_nodes.Add(node);
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Codes are matched by exact, case-sensitive text, so each distinct string gets one shared
        /// SegregationCode.
        /// </summary>
        internal static SegregationCode GetOrCreateSegregationCode(string code)
        {
            if (SegregationCodeExists(code, out SegregationCode segregationCode))
            {
                return segregationCode;
            }
            segregationCode = new(code, "", 1);
            s_segregationCodes.Add(segregationCode);
            return segregationCode;
        }

        /// <summary>
        /// Types are keyed by name alone: elements with the same catalog text and sizes share one
        /// CablewayType. Elements that are neither trays nor conduits all fall into one "UNKNOWN"
        /// type with zero sizes.
        /// </summary>
        internal static CablewayType GetOrCreateCablewayType(Element element)
        {
            string catalog = element.get_Parameter(BuiltInParameter.STR_CATALOG_PART_DESCRIPTION_DETAILED)?.AsValueString()?.ToUpper() ?? "";

            string name = "UNKNOWN";
            string type = "UNKNOWN";
            double width = 0;
            double height = 0;
            double diameter = 0;

            // Type for CableTrays
            if (element is CableTray cableTray)
            {
                type = "Width/Height";
                width = CablemanagerUtils.ConvertValueToMM(cableTray.Width);
                height = CablemanagerUtils.ConvertValueToMM(cableTray.Height);
                // Example: catalog "CT-A" with width 300 and height 60 after conversion gives
                // "CT-A_300x60". A conduit of diameter 20 gives "CT-A_20".
                name = $"{catalog}_{width}x{height}";
            }

            // Type for conduits
            else if (element is Conduit conduit)
            {
                type = "Diameter";
                diameter = CablemanagerUtils.ConvertValueToMM(conduit.Diameter);
                name = $"{catalog}_{diameter}";
            }

            // Get or create
            if (CablewayTypeExists(name, out CablewayType cablewayType))
            {
                return cablewayType;
            }

            cablewayType = new(name, type, width, height, diameter, 1, 1);
            s_cablewayTypes.Add(cablewayType);
            return cablewayType;
        }

        /// <summary>
        /// The getters return the live static lists. A caller must not enumerate one while
        /// ConnectCablewayNodes or a create method changes it, because List enumeration then
        /// throws.
        /// </summary>
        internal static IEnumerable<Cableway> GetCableways()
        {
            return s_cableways;
        }

        internal static IEnumerable<CablewayType> GetCablewayTypes()
        {
            return s_cablewayTypes;
        }

        internal static IEnumerable<string> GetLocationCodes()
        {
            return s_locationCodes;
        }

        internal static IEnumerable<Node> GetNodes()
        {
            return s_nodes;
        }

        internal static IEnumerable<SegregationCode> GetSegregationCodes()
        {
            return s_segregationCodes;
        }

        internal static int GetNodeCount()
        {
            return s_nodes.Count;
        }

        internal static int GetSegregationCodeCount()
        {
            return s_segregationCodes.Count;
        }

        internal static int GetLocationCodeCount()
        {
            return s_locationCodes.Count;
        }

        internal static int GetCablewayCount()
        {
            return s_cableways.Count;
        }

        internal static int GetCablewayTypeCount()
        {
            return s_cablewayTypes.Count;
        }

        /// <summary>
        /// The Building shared parameter is looked up by GUID. "?" stands in when the element lacks
        /// the parameter or it has no string value.
        /// </summary>
        private static string GetBuildingParameterValue(Element element)
        {
            // Get the Building parameter value
            return  element.get_Parameter(CablemanagerParameters.GetGuid(CablemanagerParameter.Building))?.AsString()?.ToUpper() ?? "?";
        }

        /// <summary>
        /// A linear scan that returns the first node within the default tolerance of
        /// IsAlmostEqualTo, so every lookup costs time in proportion to the node count.
        /// </summary>
        private static bool NodeExists(XYZ point, out Node foundNode)
        {
            foreach (var node in s_nodes)
            {
                if (node.Point.IsAlmostEqualTo(point))
                {
                    foundNode = node;
                    return true;
                }
            }
            foundNode = null;
            return false;
        }

        private static bool SegregationCodeExists(string name, out SegregationCode foundSegregationCode)
        {
            foreach (var segregationCode in s_segregationCodes)
            {
                if (segregationCode.Name == name)
                {
                    foundSegregationCode = segregationCode;
                    return true;
                }
            }
            foundSegregationCode = null;
            return false;
        }

        /// <summary>
        /// Names are compared exactly, matching how GetOrCreateCablewayType builds them.
        /// </summary>
        private static bool CablewayTypeExists(string name, out CablewayType foundCablewayType)
        {
            foreach (var cablewayType in s_cablewayTypes)
            {
                if (cablewayType.Name == name)
                {
                    foundCablewayType = cablewayType;
                    return true;
                }
            }
            foundCablewayType = null;
            return false;
        }
    }
}
