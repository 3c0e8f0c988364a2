/*
 * Collects the reinforcement hosted by one Revit element and converts it into Parts_ records with
 * attributes. The reinforcement covered is Rebar, RebarInSystem and FabricSheet instances. The
 * constructor does all the work: it groups hosted bars by type and shape (sheets by type only),
 * sorts the groups by name, and builds one Parts_ per group through the GetJsonRebar overloads.
 * Each group's attributes come from a newline-separated "name=value" text that
 * GetParametersRebarGroup assembles from element parameters, converted from Revit's internal feet.
 * When a split parameter name is configured, each group is further divided by that parameter's
 * value into child parts, and those subgroups accumulate in listRebar. The remaining public
 * methods are lookups that return hosted reinforcement ids or elements for other callers.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media.Media3D;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Runtime.Remoting.Contexts;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using static SOLMEREN.Class1;
using System.Globalization;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Security.Policy;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using System.Security.Cryptography;

namespace SOLMEREN
{
    /// <summary>
    /// Holds the host, its document, the built Parts_ array and state gathered while building it:
    /// listRebar, valSOLMERENString and countRebar.
    /// </summary>
    public class RebarParts
    {
       /// <summary>
       /// Builds JsonRebars immediately, so the host must already belong to a document whose
       /// reinforcement can be read. Failures inside GetListRebarWithSheets yield no groups rather
       /// than an exception.
       /// </summary>
       public RebarParts(Element hostElement)
        {
            // Uses hostElement.Document directly because the doc field is only assigned on the
            // next lines.
            parameterName = GetParameterForSplitFromFile(hostElement.Document);
            List<ElementId> fabricSheetIds = new List<ElementId>();
            // doc and hostElement must be set before GetListRebarWithSheets runs, since every
            // collector and host comparison in it reads these fields.
            doc = hostElement.Document;
            this.hostElement = hostElement;
            List<GroupRebar> ListGroup = GetListRebarWithSheets();
            if (ListGroup != null)
            {
                countRebar = ListGroup.Count;
            }
            // fabricSheetIds is the empty list created above, so listRebarArea ends up as an empty
            // list here.
            if(fabricSheetIds != null)
            {
                listRebarArea = fabricSheetIds;
            }

            // With no sheet ids added, the array size and countRebar both equal the number of
            // groups; for example, 5 groups give an array of 5.
            int countList = countRebar + fabricSheetIds.Count();
            countRebar = countList;
            // Slots are filled in order using count. Groups skipped by the split check below leave
            // trailing entries null, so consumers of JsonRebars should expect nulls at the end.
            var listRebarJson = new Parts_[countList];
            int count = 0;
            // Sorting by the group name fixes the order of the parts in JsonRebars.
            ListGroup?.Sort((GroupRebar a, GroupRebar b) => a.name.CompareTo(b.name));
            // A null group list (the lookup failed) is replaced by an empty one, so the loop
            // simply does nothing.
            foreach (GroupRebar rebarGroup in ListGroup ?? new List<GroupRebar>())
            {
                Element elem1 = doc.GetElement(rebarGroup.firstId);
                // With a split parameter configured, only groups whose first element has a
                // non-empty value for it are emitted, and they are emitted as parents with
                // per-value children. Without one, every group becomes a single flat part.
                if (!string.IsNullOrEmpty(parameterName))
                {
                    if (!string.IsNullOrEmpty(GetValueParameterForCompare(elem1, parameterName)))
                    {
                        listRebarJson[count] = GetJsonRebar(rebarGroup,parameterName);
                        count++;
                    }
                }
                else
                {
                    listRebarJson[count] = GetJsonRebar(rebarGroup);
                    count++;
                }
            }
            // Keeps the sorted groups so callers can match them to the parts.
            listRebarTypeShape = ListGroup;
            JsonRebars = listRebarJson;
        }     
        /// <summary>
        /// The element whose reinforcement this instance describes; every host filter compares
        /// against its Id.
        /// </summary>
        public Element hostElement;
        /// <summary>
        /// Result of the constructor, ordered by group name; may contain null entries as described
        /// above.
        /// </summary>
        public Parts_[] JsonRebars;
        /// <summary>
        /// Document all collectors and GetElement lookups run against.
        /// </summary>
        public Document doc;

        /// <summary>
        /// Формирует список rebar для хоста
        /// </summary>
        /// <param name="fabricSheetIds">Список сеток FabricSheet</param>
        public List<RebarJSON> GetListRebar(out List<ElementId> fabricSheetIds)
        {
            // Assigned before the try so the out parameter holds an empty list even when the
            // method returns null on failure.
            fabricSheetIds = new List<ElementId>();
            try
            {
                List<RebarJSON> retVal = new List<RebarJSON>();
                IEnumerable<GroupRebar> ListGroup = null;
                ElementClassFilter family = new ElementClassFilter(typeof(Rebar));
                ElementClassFilter family2 = new ElementClassFilter(typeof(RebarInSystem));

                ElementClassFilter family3 = new ElementClassFilter(typeof(FabricSheet));
                FilteredElementCollector filterRebar = new FilteredElementCollector(doc);
                FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                ICollection<ElementId> st = filterRebar.WherePasses(family).WhereElementIsNotElementType().ToElementIds();
                ICollection<ElementId> st2 = collector.WherePasses(family2).WhereElementIsNotElementType().ToElementIds();
                ICollection<ElementId> st3 = filterFabricScheet.WherePasses(family3).WhereElementIsNotElementType().ToElementIds();
                // Keeps only Rebar hosted by this element and groups it by the type id text
                // followed by the shape id text. For example, type 301 and shape 77 give the key
                // "30177".
                IEnumerable<GroupRebar> ListGroup3 = st
                   .Where(elId => doc.GetElement(elId) as Rebar != null && ((Rebar)doc.GetElement(elId)).GetHostId() == hostElement.Id)
                   .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString() + ((Rebar)doc.GetElement(elId)).GetShapeId().ToString()).Select(g => new GroupRebar(doc, g.Key, g));
                // Same grouping for RebarInSystem, which exposes its shape through RebarShapeId
                // rather than GetShapeId.
                IEnumerable<GroupRebar> ListGroup4 = st2
                   .Where(elId => doc.GetElement(elId) as RebarInSystem != null && ((RebarInSystem)doc.GetElement(elId)).GetHostId() == hostElement.Id)
                   .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString() + ((RebarInSystem)doc.GetElement(elId)).RebarShapeId.ToString()).Select(g => new GroupRebar(doc, g.Key, g));

                // Sheet ids are only returned through the out parameter; they are not turned into
                // RebarJSON items.
                fabricSheetIds= st3
                   .Where(elId => ((FabricSheet)doc.GetElement(elId)).HostId == hostElement.Id).ToList();
                // Rebar groups come first in the result, followed by the RebarInSystem groups.
                ListGroup = ListGroup3.Union(ListGroup4);
                if (ListGroup != null)
                {
                    foreach (GroupRebar g in ListGroup)
                    {
                        // One RebarJSON per group, built from that group's element ids.
                        retVal.Add(new RebarJSON(doc, g.listId.ToList()));
                    }
                }               
                return retVal;
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// Формирует список GroupRebar для хоста
        /// </summary>
        /// <param name="fabricSheetIds">Список сеток FabricSheet</param>
        public List<GroupRebar> GetListRebarElement(out List<ElementId> fabricSheetIds)
        {
            // Assigned before the try so callers get an empty list, not an unassigned value, when
            // null is returned.
            fabricSheetIds = new List<ElementId>();
            try
            {
                ElementClassFilter family = new ElementClassFilter(typeof(Rebar));
                ElementClassFilter family2 = new ElementClassFilter(typeof(RebarInSystem));
                
                ElementClassFilter family3 = new ElementClassFilter(typeof(FabricSheet));

                FilteredElementCollector filterRebar = new FilteredElementCollector(doc);
                FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // Host filtering is deferred and runs when the groups are materialised by ToList
                // at the end.
                IEnumerable<ElementId> filRebar = filterRebar.WherePasses(family).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as Rebar != null && ((Rebar)doc.GetElement(elId)).GetHostId() == hostElement.Id);
                
                IEnumerable<ElementId> filRebarSystem = collector.WherePasses(family2).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as RebarInSystem != null && ((RebarInSystem)doc.GetElement(elId)).GetHostId() == hostElement.Id);

                IEnumerable<ElementId>filFabricScheet = filterFabricScheet.WherePasses(family3).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as FabricSheet != null && ((FabricSheet)doc.GetElement(elId)).HostId == hostElement.Id);
                
                // Grouping key is the type id text followed by the shape id text, as in
                // GetListRebar.
                IEnumerable<GroupRebar> rebarGroup = filRebar
                    .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString() + ((Rebar)doc.GetElement(elId)).GetShapeId().ToString())
                    .Select(g => new GroupRebar(doc, g.Key, g));

                IEnumerable<GroupRebar> rebarGroupSystem = filRebarSystem
                  .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString() + ((RebarInSystem)doc.GetElement(elId)).RebarShapeId.ToString())
                  .Select(g => new GroupRebar(doc, g.Key, g));

                // The host condition is applied a second time over ids already filtered by host,
                // so the result is the same set.
                fabricSheetIds = filFabricScheet
                    .Where(elId => ((FabricSheet)doc.GetElement(elId)).HostId == hostElement.Id).ToList();
                
                // ToList forces all deferred queries here, inside the try, so lookup exceptions
                // become a null result.
                return rebarGroup.Union(rebarGroupSystem).ToList();
            }
            catch (Exception) 
            { return null; }
        }
        /// <summary>
        /// Sorted group list saved by the constructor.
        /// </summary>
        public List<GroupRebar> listRebarTypeShape;
        /// <summary>
        /// формирует список GroupRebar вместе с арматурными сетками
        /// </summary>
        public List<GroupRebar> GetListRebarWithSheets()
        {
            // Any exception during collection or grouping returns null, which the constructor
            // treats as no groups.
            try
            {
                ElementClassFilter family = new ElementClassFilter(typeof(Rebar));
                ElementClassFilter family2 = new ElementClassFilter(typeof(RebarInSystem));
                ElementClassFilter family3 = new ElementClassFilter(typeof(FabricSheet));

                FilteredElementCollector filterRebar = new FilteredElementCollector(doc);
                FilteredElementCollector filterRebarSystem = new FilteredElementCollector(doc);
                FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);
                IEnumerable<ElementId> filRebar = filterRebar.WherePasses(family).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as Rebar != null && ((Rebar)doc.GetElement(elId)).GetHostId() == hostElement.Id);

                IEnumerable<ElementId> filRebarSystem = filterRebarSystem.WherePasses(family2).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as RebarInSystem != null && ((RebarInSystem)doc.GetElement(elId)).GetHostId() == hostElement.Id);

                IEnumerable<ElementId> filFabricScheet = filterFabricScheet.WherePasses(family3).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as FabricSheet != null && ((FabricSheet)doc.GetElement(elId)).HostId == hostElement.Id);


                IEnumerable<GroupRebar> rebarGroup = filRebar
                    .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString() + ((Rebar)doc.GetElement(elId)).GetShapeId().ToString())
                    .Select(g => new GroupRebar(doc, g.Key, g));                

                IEnumerable<GroupRebar> rebarGroupSystem = filRebarSystem
                  .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString() + ((RebarInSystem)doc.GetElement(elId)).RebarShapeId.ToString())
                  .Select(g => new GroupRebar(doc, g.Key, g));

                // Fabric sheets have no shape, so they are grouped by type id alone; two sheets of
                // one type form one group.
                IEnumerable<GroupRebar> rebarGroupSheetFabSystem = filFabricScheet
                    .GroupBy(elId => doc.GetElement(elId).GetTypeId().ToString())
                    .Select(g => new GroupRebar(doc, g.Key, g));
 

                // The result order is Rebar groups, then RebarInSystem groups, then sheet groups,
                // before the constructor re-sorts them by name.
                return rebarGroup.Union(rebarGroupSystem).Union(rebarGroupSheetFabSystem).ToList();
            }
            catch (Exception) { return null; }
        }


        /// <summary>
        /// Возвращает все арматурные стрежени
        /// </summary>
        /// <returns>Список elementId IdRebar</returns>
        public List<ElementId> GetAllRebar()
        {
            // Returns ids of hosted Rebar and RebarInSystem only; the bool overload below adds
            // fabric sheets.
            ElementClassFilter family = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter family2 = new ElementClassFilter(typeof(RebarInSystem));
            FilteredElementCollector filterRebar = new FilteredElementCollector(doc);
            FilteredElementCollector filterRebarSystem = new FilteredElementCollector(doc);
            ICollection<ElementId> st = filterRebar.WherePasses(family).WhereElementIsNotElementType().ToElementIds();
            ICollection<ElementId> st2 = filterRebarSystem.WherePasses(family2).WhereElementIsNotElementType().ToElementIds();

            // The as-cast guard skips ids whose element is not of the expected class before the
            // host id is compared.
            IEnumerable<ElementId> hostSt = st.Where(elId => doc.GetElement(elId) as Rebar != null &&( (Rebar)doc.GetElement(elId)).GetHostId() == hostElement.Id);
            IEnumerable<ElementId> hostSt2 = st2.Where(elId => doc.GetElement(elId) as RebarInSystem !=null && ((RebarInSystem)doc.GetElement(elId)).GetHostId() == hostElement.Id);

            // Union on ElementId drops duplicate ids and keeps Rebar ids ahead of RebarInSystem
            // ids.
            return hostSt.Union(hostSt2).ToList();
        }
        /// <summary>
        /// Возвращает элементы арматуры хоста для копирования
        /// </summary>
        public List<Element> GetAllRebarAndRebarSystemForCopy(FilteredElementCollector filterRebar, FilteredElementCollector filterRebarSystem, FilteredElementCollector filterFabricScheet)
        {
            // The three collectors are supplied by the caller, so their own filters decide the
            // candidates; this method only checks the class and the host.
            IEnumerable<Element> hostSt=null;
            IEnumerable<Element> hostSt2 = null;
            IEnumerable<Element> hostFabricScheet = null;
            List<Element> elemsForCopy = new List<Element>();
            // An empty collector leaves its sequence null, and the null checks below then skip
            // adding it.
            if (filterRebar.Count() != 0)
            {
                hostSt = filterRebar.ToList().Where(el => el as Rebar != null && ((Rebar)el).GetHostId() == hostElement.Id);
            }
            if (filterRebarSystem.Count() != 0)
            {
                hostSt2 = filterRebarSystem.ToList().Where(el => el as RebarInSystem != null && ((RebarInSystem)el).GetHostId() == hostElement.Id);
            }
            if(filterFabricScheet.Count() != 0)
            {
                hostFabricScheet = filterFabricScheet.ToList().Where(el => el as FabricSheet != null && ((FabricSheet)el).HostId == hostElement.Id);
            }

            // Elements are appended in the order Rebar, RebarInSystem, FabricSheet, and the
            // deferred Where queries are evaluated by AddRange here.
            if(hostSt!=null)
            {
                elemsForCopy.AddRange(hostSt);
            }
            if (hostSt2 != null)
            {
                elemsForCopy.AddRange(hostSt2);
            }
            if (hostFabricScheet != null)
            {
                elemsForCopy.AddRange(hostFabricScheet);
            }
            return elemsForCopy;
        }
        
        /// <summary>
        /// Возвращает список элементов rebar, rebarSystem
        /// </summary>
        public IEnumerable<Element>GetAllListElementsRebar()
        {
            // Same selection as GetAllRebar(), but returning elements rather than ids.
            ElementClassFilter family = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter family2 = new ElementClassFilter(typeof(RebarInSystem));
            FilteredElementCollector filterRebar = new FilteredElementCollector(doc);
            FilteredElementCollector filterRebarSystem = new FilteredElementCollector(doc);
            FilteredElementCollector st = filterRebar.WherePasses(family).WhereElementIsNotElementType();
            FilteredElementCollector st2 = filterRebarSystem.WherePasses(family2).WhereElementIsNotElementType();

            // Filtering is deferred, so the collectors are read only when the returned sequence is
            // enumerated.
            IEnumerable<Element> hostSt = st.Where(x => x as Rebar != null && ((Rebar)x).GetHostId() == hostElement.Id);
            IEnumerable<Element> hostSt2 = st2.Where(x => x as RebarInSystem !=null && ((RebarInSystem)x).GetHostId() == hostElement.Id);
            // Result is lazy; each enumeration re-runs both host filters.
            return hostSt.Union(hostSt2);
        }
        /// <summary>
        /// Собирает все арматурные стержни rebar, rebarSystem, fabricScheet
        /// </summary>
        public List<ElementId> GetAllRebar(bool withFabricReinforcement)
        {
           // Adds hosted fabric sheet ids to the Rebar and RebarInSystem ids from GetAllRebar();
           // the bool argument is not read.
           ElementClassFilter family = new ElementClassFilter(typeof(FabricSheet));
            FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);
  
            IEnumerable<ElementId> hostFabricScheet = filterFabricScheet.WherePasses(family).WhereElementIsNotElementType().ToElementIds()
                .Where(elId =>((FabricSheet)doc.GetElement(elId)).HostId == hostElement.Id);
            List<ElementId> pairList = GetAllRebar();

            // Sheet ids come first, followed by bar ids not already present.
            return hostFabricScheet.Union(pairList).ToList();
        }
        /// <summary>
        /// Возвращает элементы rebar,rebarSystem, fabricScheet
        /// </summary>
        public IEnumerable<Element> GetAllRebarListElement(bool withFabricReinforcement)
        {
            ElementClassFilter family = new ElementClassFilter(typeof(FabricSheet));
            FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);

            // Element version of the sheet lookup; the direct cast relies on the class filter
            // having kept only FabricSheet instances.
            IEnumerable<Element> hostFabricScheet = filterFabricScheet.WherePasses(family).WhereElementIsNotElementType().Where(x =>((FabricSheet)x).HostId == hostElement.Id);
            IEnumerable<Element> pairList = GetAllListElementsRebar();

            return hostFabricScheet.Union(pairList);
        }
        /// <summary>
        /// Accumulates marker text from every GetJsonRebar(Element, ...) call that produces a part,
        /// in the order parts are built.
        /// </summary>
        public string valSOLMERENString { get; set; }

        /// <summary>
        /// Метод получения всех арматурных стержней
        /// </summary>
        public IEnumerable<ElementId> GetAllRebarListElementId()
        {

            ElementClassFilter family = new ElementClassFilter(typeof(FabricSheet));
            FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);

            // Same ids as GetAllRebar(true), but the result is a deferred sequence rather than a
            // list.
            IEnumerable<ElementId> hostFabricScheet = filterFabricScheet.WherePasses(family).WhereElementIsNotElementType().ToElementIds().Where(x => ((FabricSheet)doc.GetElement(x)).HostId == hostElement.Id);
            List<ElementId> pairList = GetAllRebar();

            return hostFabricScheet.Union(pairList);
        }
        /// <summary>
        /// Метод получения всех сеток
        /// </summary>
        public List<ElementId> GetAllFabricScheet()
        {
            ElementClassFilter family = new ElementClassFilter(typeof(FabricSheet));
            FilteredElementCollector filterFabricScheet = new FilteredElementCollector(doc);

            // Hosted fabric sheet ids only, without any bars.
            return filterFabricScheet.WherePasses(family).WhereElementIsNotElementType().ToElementIds()
                .Where(elId => ((FabricSheet)doc.GetElement(elId)).HostId == hostElement.Id).ToList();
        }
        /// <summary>
        /// Массив арматурных стержней
        /// </summary>
        public List<GroupRebar> listRebar { get; set; }
        /// <summary>
        /// Массив фабричной арматуры
        /// </summary>
        public List<ElementId> listRebarArea { get; set; }
        /// <summary>
        /// Количество арматурных стержней
        /// </summary>
        public int countRebar
        {
            // Set once by the constructor to the number of groups plus the number of sheet ids.
            get; 
        }
        public string[] valSOLMEREN
        {
            get; 
        }

        /// <summary>
        /// Split parameter read from file by the constructor; empty or null disables per-value
        /// splitting.
        /// </summary>
        public string parameterName {  get; set; }
        /// <summary>
        /// Парсинг объектов Json для каждой группы арматурных стержней которая имеет один тип
        /// </summary>
        private Parts_ GetJsonRebar(GroupRebar rebarGroup)
        {
            // The group's first element supplies the name, category and marker text of the part.
            Element elem=doc.GetElement(rebarGroup.firstId);
            // A null parameter text means building it failed, and the whole group then yields no
            // part.
            string s = GetParametersRebarGroup(doc, rebarGroup, rebarGroup.totalLenth, rebarGroup.totalmass, rebarGroup.totarea,rebarGroup.count);
            if (s != null)
            {               
                return GetJsonRebar(elem, s);
            }
            return null;            
        }
        private Parts_ GetJsonRebar(GroupRebar rebarGroup,string parameterName)
        {
            // Starts from the subgroups already gathered by earlier calls, so listRebar grows
            // across all groups handled by the constructor.
            List<GroupRebar> groupRebarsLocal = new List<GroupRebar>();
            if (listRebar!=null&&listRebar.Count!=0)
            {
                groupRebarsLocal.AddRange(listRebar);
            }
            // The parent part describes the whole group through its first element; children are
            // built per split value below.
            IGrouping<string, ElementId> listGroupEl = rebarGroup.listId;
            Element elem = doc.GetElement(listGroupEl.First());
            Parts_ retVal = new Parts_();
            // The parent carries a single empty attribute; the measured values live on the
            // children.
            retVal.Attributes = new Attribut[] 
            {
                    new Attribut()
                    {
                        Name = string.Empty,
                        Unit = "", 
                        Value = string.Empty
                    }
            };
            string idMaterial = string.Empty;
            // Prefers the first material id assigned to the element; otherwise it falls back to
            // the element's "материал" parameter.
            if (elem.GetMaterialIds(false).Count > 0)
            {
                idMaterial = doc.GetElement(elem.GetMaterialIds(false).First()).Id.ToString();
                retVal.Material = new MaterialEl()
                {
                    Name = doc.GetElement(elem.GetMaterialIds(false).First()).Name,
                    ID = idMaterial
                };
            }
            else
            {
                // A missing parameter marks the material id as "-1". When the parameter exists,
                // idMaterial stays empty.
                Parameter p = Class1.Select_Parameter(elem, "материал");
                if (p == null)
                {
                    idMaterial = "-1";
                }
                if (Class1.uslovie(p))
                {
                    // An element id of -1 means the parameter points at no material, so the name
                    // is left empty.
                    if(p.AsElementId().IntegerValue==-1)
                    {
                        retVal.Material = new MaterialEl()
                        {
                            Name = string.Empty,
                            ID = idMaterial
                        };
                    }
                    else
                    {
                        retVal.Material = new MaterialEl()
                        {
                            Name = p.AsValueString() ?? p.AsString(),
                            ID = idMaterial
                        };
                    }
                   
                }
                else
                {
                    retVal.Material = new MaterialEl()
                    {
                        Name = string.Empty,
                        ID = idMaterial
                    }; ;
                }
            }
            // The parent name is the full family name from Class1.Show_Name_Family_Full plus the
            // element name.
            retVal.Name = Class1.Show_Name_Family_Full(elem) + " " + elem.Name;
            // The parent ID is "1" followed by the element id; for example, id 4521 gives "14521".
            retVal.ID = "1" + elem.Id.ToString();
            retVal.Type = "Арматура";
            retVal.NoEstimate = true;

            // Divides the group's ids by their value of the split parameter. For example, ids
            // whose values are "A", "A" and "B" give two subgroups of two and one.
            IEnumerable<GroupRebar> groupRebarbySplit = listGroupEl.GroupBy(elId => Class1.GetValueParameterForCompare(doc.GetElement(elId), parameterName))
                    .Select(g => new GroupRebar(doc, g.Key, g));
            // Every subgroup is recorded in listRebar, including ones that fail to produce a part
            // below.
            groupRebarsLocal.AddRange(groupRebarbySplit);
            listRebar=groupRebarsLocal ;          
            List<Parts_> listParts = new List<Parts_>();
            // Each subgroup gets its own parameter text and child part, named after its split
            // value.
            foreach (GroupRebar rebar in groupRebarbySplit)
            {
                // A subgroup that throws is skipped, so Parts may hold fewer children than there
                // are subgroups.
                try
                {
                    Element elem2 = doc.GetElement(rebar.listId.First());
                    string s2 = GetParametersRebarGroup(doc, rebar, rebar.totalLenth, rebar.totalmass, rebar.totarea, rebar.count);
                    if (s2 != null)
                    {
                        Parts_ parts = GetJsonRebar(elem2, s2, rebar.name);
                        listParts.Add(parts);
                    }
                }
                catch (Exception)
                {

                }
            }
            retVal.Parts = listParts.ToArray();
            return retVal;
        }

        private Parts_ GetJsonRebar(Element elem, string p, params string[] parameteNameSplit)
        {
            Parts_ retVal = new Parts_();
            // Fabric sheets are always named by family and type. Bars get "parameterName = value"
            // when exactly one split value is passed, and the family-and-type name otherwise.
            if(SetSOLMERENMain.GetBuiltInCategory(elem.Category)== BuiltInCategory.OST_FabricReinforcement)
            {
                retVal.Name = Class1.Show_Name_Family_Full(elem) + " " + elem.Name;
            }
            else
            {
                string name = Class1.Show_Name_Family_Full(elem) + " " + elem.Name;
                if (parameteNameSplit.Count() == 1)
                {
                    retVal.Name = parameterName + " = " + parameteNameSplit[0];
                }
                else
                {
                    retVal.Name = name;
                }
            }
            retVal.Material = new MaterialEl()
            {
                Name = " ",
                ID = " "
            };
            
            // Reads the element's SOLMEREN string through Class1; null is treated as empty.
            string thisValSOLMEREN = Class1.GetStringParameterSOLMEREN(elem);
            string valSolmerenTemp = string.Empty;
            if (string.IsNullOrEmpty(thisValSOLMEREN))
            {
                thisValSOLMEREN = string.Empty;
            }
            // Text that already contains '#' is used as is; otherwise each piece is tagged with
            // this element's id.
            if (!thisValSOLMEREN.Contains('#'))
            {
                foreach (string s in thisValSOLMEREN.Split('?'))
                {
                    if (s != null && s != string.Empty)
                    {
                        // Each non-empty piece between '?' separators is wrapped. For example,
                        // "A?B" on element 501 becomes "?A*#arm_501#@?B*#arm_501#@".
                        valSolmerenTemp = valSolmerenTemp + "?" + s + "*#arm_" + elem.Id + "#@";
                    }
                }
                thisValSOLMEREN = valSolmerenTemp;
            }
            // Child and flat parts use "arm_" plus the element id, unlike the "1"-prefixed parent
            // ID.
            retVal.ID = "arm_" + elem.Id;
            retVal.Type = elem.Category.Name;
            // Null parameter text returns no part, but only after name, material, ID and type have
            // been filled.
            if (p == null)
            {
                return null;
            }
            // The parameter text is turned into name/value pairs by
            // Class1.GetDictionaryParameters, and each pair becomes one attribute.
            Dictionary<string, string> dictparam = Class1.GetDictionaryParameters(p);
            string key = dictparam.First().Key;
            int countAttr = dictparam.Count();
            if (countAttr != 0)
            {
                // Attributes keep the dictionary's order, and each gets its unit from
                // Class1.GetUnit by attribute name.
                retVal.Attributes = new Attribut[countAttr];
                for (int i = 0; i < countAttr; i++)
                {
                    string value2 = dictparam.ElementAt(i).Value;
                    string key2 = dictparam.ElementAt(i).Key;
                    retVal.Attributes[i] = new Attribut()
                    {
                        Name = key2,
                        Value = value2,
                        Unit = Class1.GetUnit(key2),
                    };
                }
            }            
            // The marker text is appended only when a part is returned.
            valSOLMERENString = valSOLMERENString + thisValSOLMEREN;
            return retVal;
        }

        /// <summary>
        /// Builds the newline-separated "name=value" text for a group from its first element plus
        /// the totals passed in, then appends user parameters read from file.
        /// </summary>
        private string GetParametersRebarGroup(Document doc, GroupRebar groupRebar, double totalLength, double totalmass, double totarea,int count)
        {
            try
            {
                Element el = doc.GetElement(groupRebar.listId.First());
                StringBuilder stringBuilder = new StringBuilder();
                // Only the Rebar and FabricReinforcement categories add values. Other categories
                // still receive the user parameters.
                BuiltInCategory builtInCategory = SetSOLMERENMain.GetBuiltInCategory(el.Category);
                if (builtInCategory == BuiltInCategory.OST_Rebar)
                {
                    Rebar rebar = null;
                    RebarInSystem rebarInSystem=null;
                        
                    // Exact type checks decide which of the two bar classes supplies bend data for
                    // the diameter fallback.
                    if (el.GetType() == typeof(RebarInSystem))
                    {
                        rebarInSystem = (RebarInSystem)el;
                    }
                    if (el.GetType() == typeof(Rebar))
                    {
                        rebar = (Rebar)el;
                    }
                    
                    // Surface area is converted from square feet to square metres and rounded to
                    // six places; for example, 1 ft² gives 0.092903.
                    Parameter p = Class1.Select_Parameter(el, "площадь поверхности");
                    stringBuilder.Append("\nПлощадь поверхности=");
                    if (Class1.uslovie(p))
                    {
                        // 0.3048 × 0.3048 converts internal square feet to square metres.
                        stringBuilder.Append(Math.Round(p.AsDouble() * 0.3048 * 0.3048, 6));
                    }
                    stringBuilder.Append("\nВысота конструкции=");
                    Parameter p2 = Class1.Select_Parameter(el, "высота конструкции");
                    if (Class1.uslovie(p2))
                    {
                        // 304.8 converts internal feet to millimetres; for example, 0.04 ft gives
                        // 12.192.
                        stringBuilder.Append(p2.AsDouble() * 304.8);
                    }
                    Parameter p3 = Class1.Select_Parameter(el, "диаметр");
                    Parameter p4 = Class1.Select_Parameter(el, "масса 1 м");
                    stringBuilder.Append("\nМасса 1 м=");
                    if (Class1.uslovie(p4))
                    {
                        string value = string.Empty;
                        p4.AsDouble();
                        // When Class1.FootToMetresMM returns -1, the value falls back to the
                        // digits of the parameter's display string.
                        double v2 = Class1.FootToMetresMM(p4, true);
                        value = v2.ToString();
                        if (v2 == -1)
                        {
                            value = p4.AsValueString();
                            value = Only_Digital(value);
                        }
                        if (!string.IsNullOrEmpty(value))
                        {
                            stringBuilder.Append(value);
                        }
                    }
                    // Total mass and length lines are written only when nonzero, so a zero total
                    // leaves that line out.
                    if (totalmass != 0)
                    {
                        stringBuilder.Append("\nМасса арматуры=" + totalmass.ToString());
                    }
                    if (totalLength != 0)
                    {
                        stringBuilder.Append("\nДлина=" + totalLength.ToString());
                    }
                    // The diameter comes from the "диаметр" parameter if available, otherwise from
                    // the bar's nominal bend diameter, converted from feet to millimetres.
                    stringBuilder.Append("\nДиаметр=");
                    if (Class1.uslovie(p3))
                    {
                        stringBuilder.Append(Math.Round(p3.AsDouble() * 304.8, 6));
                    }
                    else
                    {
                        if (rebar != null)
                        {
                            stringBuilder.Append(Math.Round(rebar.GetBendData().BarNominalDiameter * 304.8, 6).ToString());
                        }
                        else
                        {
                           if(rebarInSystem!=null)
                            {
                                stringBuilder.Append(Math.Round(rebarInSystem.GetBendData().BarNominalDiameter * 304.8, 6).ToString());
                            }
                        }
                    }
                    // Count is the number of elements passed in by the caller, not re-counted
                    // here.
                    stringBuilder.Append("\nКоличество=" + count.ToString());
                }
                else if (builtInCategory == BuiltInCategory.OST_FabricReinforcement)
                {
                    // The sheet diameter is tried from the named parameter, then the built-in wire
                    // diameter, then the major-direction wire type.
                    Parameter p8 = Class1.Select_Parameter(el, "диаметр");
                    stringBuilder.Append("\nДиаметр=");
                    if (Class1.uslovie(p8))
                    {
                        stringBuilder.Append(p8.AsDouble() * 304.8);
                    }
                    else
                    {
                        if (el.get_Parameter(BuiltInParameter.REBAR_SHEET_WIRE_DIAMETER) != null)
                        {
                            stringBuilder.Append((el.get_Parameter(BuiltInParameter.REBAR_SHEET_WIRE_DIAMETER).AsDouble() * 304.8).ToString());
                        }
                        else
                        {
                            // The final fallback reads the wire type through the sheet type's
                            // MajorDirectionWireType.
                            FabricSheet fabricSheet = el as FabricSheet;
                            if (fabricSheet != null)
                            {
                                ElementId typeId = fabricSheet.GetTypeId();
                                FabricSheetType fabricSheetType = doc.GetElement(typeId) as FabricSheetType;
                                FabricWireType fabricWireType = doc.GetElement(fabricSheetType.MajorDirectionWireType) as FabricWireType;
                                stringBuilder.Append(fabricWireType.WireDiameter * 304.8);
                            }
                        }
                    }
                    // For sheets, mass and area are always written, even when zero; the area value
                    // is followed by "*".
                    stringBuilder.Append("\nМасса арматуры=");                    
                    stringBuilder.Append(totalmass.ToString());
                    stringBuilder.Append("\nПлощадь=" + totarea.ToString() + "*");
                    stringBuilder.Append("\nКоличество=" + count.ToString());
                }
                // User parameters from file are computed from the text built so far and appended
                // after it.
                StringBuilder paramsCombine = GetUserParameterRebarsFromFile(doc, groupRebar, stringBuilder.ToString(), Class1.Action.arm);
                stringBuilder.Append(paramsCombine);

                return stringBuilder.ToString();
            }
            catch (NullReferenceException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds "name=value" text for a single fabric sheet from its own parameters, defaulting
        /// the count to 1.
        /// </summary>
        private string GetParameterFabricReinforcement(Element elem)
        {
            StringBuilder stringBuilder = new StringBuilder();
            try
            {
                // The quantity uses the parameter's display string when there is one, otherwise
                // its raw string.
                Parameter p = Class1.Select_Parameter(elem, "количество");
                stringBuilder.Append("\nКоличество=");
                if (Class1.uslovie(p))
                {
                    stringBuilder.Append(p.AsValueString() ?? p.AsString());
                }
                else
                {
                    stringBuilder.Append("1");
                }
                Parameter p2 = Class1.Select_Parameter(elem, "диаметр");
                stringBuilder.Append("\nДиаметр=");
                if (Class1.uslovie(p2))
                {
                    stringBuilder.Append(p2.AsDouble() * 304.8);
                }
                else
                {
                    // If neither the named nor the built-in diameter exists, the wire type of the
                    // major direction is used, and each lookup is null-checked.
                    if (elem.get_Parameter(BuiltInParameter.REBAR_SHEET_WIRE_DIAMETER) != null)
                    {
                        stringBuilder.Append((elem.get_Parameter(BuiltInParameter.REBAR_SHEET_WIRE_DIAMETER).AsDouble() * 304.8).ToString());
                    }
                    else
                    {
                        double diameter = 0;
                        FabricSheet fabricSheet = elem as FabricSheet;
                        if (fabricSheet != null)
                        {
                            ElementId typeId = fabricSheet.GetTypeId();
                            FabricSheetType fabricSheetType = doc.GetElement(typeId) as FabricSheetType;
                            if (fabricSheetType != null)
                            {
                                FabricWireType fabricWireType = doc.GetElement(fabricSheetType.MajorDirectionWireType) as FabricWireType;
                                if (fabricWireType != null)
                                {
                                    diameter = fabricWireType.WireDiameter;
                                    stringBuilder.Append(diameter * 304.8);
                                }
                            }
                        }
                    }

                }
                // Mass comes from the "масса арматуры" parameter through Class1.GetValueMassa.
                // Otherwise the built-in total length is written without unit conversion, rounded
                // to six places.
                stringBuilder.Append("\nМасса арматуры=");
                Parameter p3 = Class1.Select_Parameter(elem, "масса арматуры");
                if (Class1.uslovie(p3))
                {
                    stringBuilder.Append(Class1.GetValueMassa(p3));
                }
                else if (elem.get_Parameter(BuiltInParameter.REBAR_ELEM_TOTAL_LENGTH) != null)
                {
                    stringBuilder.Append(Math.Round(elem.get_Parameter(BuiltInParameter.REBAR_ELEM_TOTAL_LENGTH).AsDouble(), 6));
                }
                stringBuilder.Append("\nПлощадь=");
                // Area is converted from square feet to square metres; a missing parameter leaves
                // the value empty.
                Parameter p4 = Class1.Select_Parameter(elem, "площадь");
                if (Class1.uslovie(p4))
                {
                    stringBuilder.Append(p4.AsDouble() * 0.3048 * 0.3048);
                }
            }
            catch (NullReferenceException)
            {
                // Null-reference and invalid-operation failures return an empty string; other
                // exceptions propagate to the caller.
                return string.Empty;
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads the "масса арматуры" parameter as a number, returning 0 when Class1.uslovie
        /// rejects it.
        /// </summary>
        private double GetMassa(ElementId elId)
        {
            Element elm = doc.GetElement(elId);
            double value = 0.0;
            Parameter p = Class1.Select_Parameter(elm, "масса арматуры");
            if (Class1.uslovie(p))
            {
                // Commas are replaced with the first character of the current culture's currency
                // decimal separator before parsing in that culture. For example, "7,85" in a
                // culture using '.' becomes 7.85.
                value = Convert.ToDouble(Class1.Only_Digital(Class1.GetValueMassa(p)).Replace(',', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]));
            }
            return value;
        }
        
    }
}
