/*
 * Collects the Rebar, RebarInSystem and FabricSheet instances hosted by one element, records their
 * ids as text on the host through RebarStorage, and builds a grouping tree of the plain Rebar ids.
 * The constructor does the collection, so doc and the id fields are ready before GetAllRebars is
 * called. GetAllRebars groups bars first by type and shape, then splits each group by parameters
 * "a", "b" and "c" in turn through GroupByParameter. It adds a RebarNode for each group at each
 * stage. The nodes go into a RebarTree, which is kept in treerebar, and that tree's GetParts_
 * result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

using Autodesk.Revit.DB;
using System.Text;
using System.Windows.Forms;
using Point = Autodesk.Revit.DB.Point;
using Autodesk.Revit.DB.Structure;
using Group = Autodesk.Revit.DB.Group;
using System.Windows.Media.TextFormatting;

namespace SOLMEREN
{
    class RebarSOLMEREN
    {
        /// <summary>
        /// A named bundle of ids: name grows with each split, and count is fixed at construction
        /// from the grouping's size.
        /// </summary>
        public class CollectGroupName
        {
            public string key { get; set; }
            public string name;
            public int count { get; }
            public IGrouping<string, ElementId> listGroup;

            public CollectGroupName(string name, IGrouping<string, ElementId> listGroup)
            {
                this.key = key;
                this.name = name;
                this.listGroup = listGroup;
                this.count = listGroup.Count();
            }
        }
        public RebarTree treerebar { get; set; }
        /// <summary>
        /// The three lists joined with Union, so an id appearing in more than one list is kept
        /// once.
        /// </summary>
        public IEnumerable<ElementId> allRebars;
        public IEnumerable<ElementId> fabricSheet;
        /// <summary>
        /// These are deferred LINQ queries over ids already collected, so each enumeration re-runs
        /// the host check against doc.
        /// </summary>
        public IEnumerable<ElementId> rebar;
        public IEnumerable<ElementId> rebarInSystem;
        public ElementId hostElement;
        public Document doc;
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// The order of these names sets the nesting order of the splits, and their count sets how
        /// many stages GetAllRebars runs.
        /// </summary>
        private string[] parameterName = new[] { "a", "b", "c" };

        public RebarSOLMEREN(Element hostElement)
        {
            this.hostElement = hostElement.Id;
            SaveListRebarsToStorage(hostElement);
        }

        public void SaveListRebarsToStorage(Element hostElement)
        {
            doc = hostElement.Document;
            StringBuilder sb = new StringBuilder();
            RebarStorage rebarStorage = new RebarStorage();

            ElementClassFilter classFilter_rebar = new ElementClassFilter(typeof(Rebar));
            ElementClassFilter classFilter_rebarInSystem = new ElementClassFilter(typeof(RebarInSystem));
            ElementClassFilter classFilter_fabricSheet = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector elementCollector_rebar = new FilteredElementCollector(doc);
            FilteredElementCollector elementCollector_fabricSheet = new FilteredElementCollector(doc);
            FilteredElementCollector elementCollector_rebarInSystem = new FilteredElementCollector(doc);

            IEnumerable<ElementId> rebar = elementCollector_rebar
                    .WherePasses(classFilter_rebar).WhereElementIsNotElementType().ToElementIds()
                    .Where(elId => doc.GetElement(elId) as Rebar != null && (doc.GetElement(elId) as Rebar).GetHostId() == hostElement.Id);
            foreach (var id in rebar)
            {
                // Each id is preceded by a newline, so ids 101 and 102 are stored as "\n101\n102",
                // with a leading newline.
                sb.Append("\n");
                sb.Append(id);
            }

            IEnumerable<ElementId> rebarInSystem = elementCollector_rebarInSystem
                .WherePasses(classFilter_rebarInSystem).WhereElementIsNotElementType().ToElementIds()
                .Where(elId => doc.GetElement(elId) as RebarInSystem != null && (doc.GetElement(elId) as RebarInSystem).GetHostId() == hostElement.Id);
            foreach (var id in rebarInSystem)
            {
                sb.Append("\n");
                sb.Append(id);
            }

            IEnumerable<ElementId> fabricSheet = elementCollector_fabricSheet
                .WherePasses(classFilter_fabricSheet).WhereElementIsNotElementType().ToElementIds()
                .Where(elId => doc.GetElement(elId) as FabricSheet != null && (doc.GetElement(elId) as FabricSheet).HostId == hostElement.Id);
            foreach (var id in fabricSheet)
            {
                sb.Append("\n");
                sb.Append(id);
            }

            // StoreRebars starts and commits its own Transaction on the host's document and
            // returns false instead of throwing on failure.
            rebarStorage.StoreRebars(hostElement, sb.ToString());
            this.rebar = rebar;
            this.fabricSheet = fabricSheet;
            this.rebarInSystem = rebarInSystem;

            this.allRebars = rebar.Union(fabricSheet).Union(rebarInSystem);
        }

        public Parts_[] GetAllRebars(Element hostElement)
        {
            int count = parameterName.Count();
            // The key joins the type id text and the shape id text, so only bars sharing both type
            // and shape end up together; it casts every id to Rebar.
            IEnumerable<CollectGroupName> groupRebarByType = rebar.GroupBy(elId =>
            doc.GetElement(elId).GetTypeId().ToString() + (doc.GetElement(elId) as Rebar).GetShapeId().ToString())
                .Select(g => new CollectGroupName(g.Key, g));


            List<RebarNode> rebarNodes = new List<RebarNode>();
            // **************  форм. слой первых групп ********************************
            for (int n = 0; n < groupRebarByType.Count(); n++)
            {
                var typeGroup = groupRebarByType.ElementAt(n);
                // Each type-shape group gets a top node with an empty parent name, 0, and its
                // size.
                RebarNode rebarNode = new RebarNode(typeGroup.name, string.Empty, 0, typeGroup.listGroup.Count());
                rebarNode.listId = typeGroup.listGroup.ToList();
                rebarNodes.Add(rebarNode);
                // *****************cписки последующих групп*************************************

                List<CollectGroupName> collectGroupNames;
                List<CollectGroupName> collectFirstGroupNames = new List<CollectGroupName>();  // собирает первые группы

                // This first split by parameter "a" feeds stage j = 1.
                List<CollectGroupName> collectGroupNamesfirst = GroupByParameter(typeGroup, 0).ToList();  // разбивает группу(тип-форма) по первому правилу и определяет группы премой

                // With three parameter names, j takes the values 1 and 2; on each stage every
                // current group is split by parameterName[j].
                for (int j = 1; j < count; j++)    // идет по правилу сортировки
                {
                    foreach (var collectName in collectGroupNamesfirst.ToArray())
                    {
                        try
                        {
                            if (j == 1)
                            {
                                // Only on the first stage are the "a" groups themselves added,
                                // with the type-shape group's name as parent and 1.
                                RebarNode rebarNode1 = new RebarNode(collectName.name, typeGroup.name, 1, collectName.count);
                                rebarNode1.listId = collectName.listGroup.ToList();
                                rebarNodes.Add(rebarNode1);
                            }


                            collectGroupNames = GroupByParameter(collectName, j).ToList();
                            collectFirstGroupNames.AddRange(collectGroupNames);
                            foreach (var cName in collectGroupNames)
                            {
                                // Subgroups are added with the name of the group they were split
                                // from and the stage number j.
                                RebarNode rebarNode1 = new RebarNode(cName.name, collectName.name, j, cName.count);
                                rebarNode1.listId = cName.listGroup.ToList();
                                rebarNodes.Add(rebarNode1);
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in one group is shown in a message box, and the loop goes
                            // on with the next group.
                            MessageBox.Show(e.Message, "SOLMEREN");
                        }
                    }
                    // The subgroups from this stage replace the current list, so the next stage
                    // splits them further.
                    collectGroupNamesfirst.Clear();
                    collectGroupNamesfirst.AddRange(collectFirstGroupNames);
                    collectFirstGroupNames.Clear();
                }
            }
            treerebar = new RebarTree(rebarNodes, doc);
            return treerebar.GetParts_();
        }

        public IEnumerable<CollectGroupName> GroupByParameter(CollectGroupName list, int i)
        {
            // Ids are grouped by the value Class1.GetValueParameterForCompare gives for the named
            // parameter, and each subgroup is named parent name, a dash, then that value, such as
            // "X-1500".
            return list.listGroup.GroupBy(elId =>
            Class1.GetValueParameterForCompare(doc.GetElement(elId), parameterName[i])
               ).Select(g => new CollectGroupName(list.name + "-" + g.Key, g));
        }
    }
}
