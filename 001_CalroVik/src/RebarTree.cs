/*
 * Builds a nested Parts_ array from a flat list of rebar group nodes, linking each node to its
 * children by matching a child's parentName to the node's name. GetParts_ starts from the nodes
 * whose parentName is the empty string, and GetChildren recurses by name from there. The document
 * is read only to find the category of each node's first element.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Узел дерева групп арматуры: имя группы, имя родительской группы (пусто у корня), уровень, число стержней
    /// </summary>
    public class RebarNode
    {
        public string name;
        public string parentName;
        public int level;
        public int count;
        public List<ElementId> listId = new List<ElementId>();

        public RebarNode(string name, string parentName, int level, int count)
        {
            this.name = name;
            this.parentName = parentName;
            this.level = level;
            this.count = count;
        }
    }

    /// <summary>
    /// Дерево групп арматуры из плоского списка узлов, связанных по имени родителя
    /// </summary>
    public class RebarTree
    {
        private readonly List<RebarNode> nodes;
        private readonly Document doc;

        public RebarTree(List<RebarNode> nodes, Document doc)
        {
            this.nodes = nodes;
            this.doc = doc;
        }

        public Parts_[] GetParts_()
        {
            return GetChildren(string.Empty);
        }

        private Parts_[] GetChildren(string parentName)
        {
            // Every node needs at least one id in listId, because First throws on an empty list.
            // Nodes that share a name each get the same children, since children are found by name
            // alone.
            return nodes.Where(n => n.parentName == parentName).Select(n => new Parts_
            {
                Name = n.name,
                ID = "arm_" + n.listId.First(),
                Type = doc.GetElement(n.listId.First()).Category.Name,
                Attributes = new Attribut[] { new Attribut { Name = "Количество", Unit = "шт", Value = n.count.ToString() } },
                Parts = GetChildren(n.name)
            }).ToArray();
        }
    }
}
