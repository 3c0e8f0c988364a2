/*
 * Builds a category, family, type and element tree of the elements in the active view, then
 * exports it as an XML file of items with their collected parameter strings. CreateXML first calls
 * InitializeDataCategories, which fills the shared data list. It then writes an empty root element
 * to the target path and reloads that file into an XmlDocument. Finally it appends one nested
 * element per tree node and saves over the same path.
 */
using System.Xml;
using System.Text;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
	class ELOD
	{
		/// <summary>
		/// Filled by InitializeDataCategories and read by CreateXML; each call replaces the list,
		/// so only the last document's tree is kept.
		/// </summary>
		public	List<Node> data; 
		public ElementId elementId { get; set; }
		public void InitializeDataCategories(Document doc)
		{
			data = new List<Node>();

			var categories = Class1.GetAllCategorySOLMERENFromDocument(doc);

			// Sorting by name makes both the tree and the exported XML list categories
			// alphabetically.
			categories.Sort((v1, v2) => v1.Name.CompareTo(v2.Name));
			var catItems = new StringBuilder();
			var catNull = new StringBuilder();

			// Materialized once into a list that every category below filters.
			var allElements = Class1.GetAllElementsActiveView(doc).ToList();

			foreach (Category cat in categories)
			{

				catItems.Append(System.Environment.NewLine);
				catItems.Append(cat.Name);
				
				
				// Elements without a category match no category, so they never appear in the tree.
				var CatElements = allElements.Where(e => e.Category != null && e.Category.Id.Equals(cat.Id)
				);
				// A category with no elements in the active view gets no node and is only noted in
				// catNull.
				if (CatElements.Count() == 0)
				{
					catNull.Append(System.Environment.NewLine);
					catNull.Append(cat.Name);
				}
				else
				{
					int familyCount = 0;
					// Groups the category's elements by the full family-and-type string from
					// Show_Name_Family_Full; each group becomes one family node.
					var familyTypeCategoryGroups =
						from wt in CatElements
						let familyAndTypeName = Class1.Show_Name_Family_Full(wt)
						group wt by familyAndTypeName into g
						select new { familyName = g.Key, types = g.ToList() };
					Node NodeCategory = new Node(cat.Name);
					foreach (var typeGroup in familyTypeCategoryGroups)
					{
						Node NodeFamily = new Node(typeGroup.familyName);
						NodeCategory.Children.Add(NodeFamily);
						// familyCount sums elements, not families: for family groups of 3 and 4
						// elements, the category's Column1 ends up 7.
						familyCount += typeGroup.types.Count();
						NodeCategory.ChildrenLevel = 3;
						// Inside a family group, elements are split again by element Name, and
						// each name becomes a type node.
						var names =
							from wt in typeGroup.types
							group wt by wt.Name into g
							select new { typeName = g.Key, types = g.ToList() };

						int count;
						count = 0;


						foreach (var tn in names)
						{
							{
								Node NodeType = new Node(tn.typeName);
								NodeFamily.Children.Add(NodeType);
								count = count + tn.types.Count();
								NodeFamily.ChildrenLevel = 2;
								var elementCount = 0;
								foreach (var element in tn.types)
								{
									elementCount++;
									// Leaf nodes hold the element id as text; CreateXML parses it
									// back with Convert.ToInt32 to fetch the element.
									Node NodeElement = new Node(element.Id.ToString());
									NodeType.Children.Add(NodeElement);
									// ChildrenLevel marks depth: 3 for category, 2 for family, 1
									// for type, 0 for element.
									NodeType.ChildrenLevel = 1;
									NodeElement.ChildrenLevel = 0;
								}
								// Type and family nodes store in Column1 the number of elements
								// beneath them.
								NodeType.Column1 = elementCount;
							}
						}
						NodeFamily.Column1 = count;
					}

					NodeCategory.Column1 = familyCount;
					data.Add(NodeCategory);
				}
			}
		}
		/// <summary>
		/// Returns the count of items that reached the end of the inner block; items dropped by a
		/// "-1" result or by an exception are not counted.
		/// </summary>
		public int CreateXML(ExternalCommandData commandData, string pathXml, bool isAll)
		{
			UIDocument uidoc = commandData.Application.ActiveUIDocument;
			Document doc = uidoc.Document;

			InitializeDataCategories(doc);


			// A null encoding makes XmlTextWriter write UTF-8; the file holds only the root
			// element and is closed before XmlDocument.Load reads it back.
			XmlTextWriter w = new XmlTextWriter(pathXml, null);
			w.WriteStartDocument();
			w.WriteStartElement("AllElementsWithParameters");
			w.WriteEndElement();
			w.Close();
			w.Dispose();

			XmlDocument doc1 = new XmlDocument();
			doc1.Load(pathXml);


			int countItems = 0;
			foreach (Node cat in data)
			{
				XmlAttribute nameAttr = doc1.CreateAttribute("Name");
				XmlAttribute CountAttr = doc1.CreateAttribute("Count");

				XmlNode category = doc1.CreateElement("Category");
				nameAttr.Value = cat.Name;
				// Count starts as the number of categories; the family loop overwrites it with
				// this category's family count, so any category with families ends up with that
				// number.
				CountAttr.Value = data.Count.ToString();
				category.Attributes.Append(nameAttr);
				category.Attributes.Append(CountAttr);
				doc1.DocumentElement.AppendChild(category);

				foreach (Node family in cat.Children)
				{
					XmlAttribute familyNameAttr = doc1.CreateAttribute("Name");

					XmlNode Family = doc1.CreateElement("Family");
					category.AppendChild(Family);
					familyNameAttr.Value = family.Name;
					Family.Attributes.Append(familyNameAttr);
					CountAttr.Value = cat.Children.Count.ToString();

					foreach (Node type in family.Children)
					{
						// An exception while building a type or an item skips only that type or
						// item, and the export continues with the next one.
						try
						{
							XmlAttribute typeNameAttr = doc1.CreateAttribute("Name");

							XmlNode xmlType = doc1.CreateElement("Type");
							typeNameAttr.Value = type.Name;
							xmlType.Attributes.Append(typeNameAttr);

							Family.AppendChild(xmlType);


							foreach (Node item in type.Children)
							{
								try
								{
									var paramElement = string.Empty;
									XmlAttribute ParamAttr = doc1.CreateAttribute("Parameters");
									XmlAttribute idAttr = doc1.CreateAttribute("Id");
									XmlAttribute BIM_ID = doc1.CreateAttribute("BIM_UID");
									var myId = new ElementId(System.Convert.ToInt32(item.Name));
									Element element = doc.GetElement(myId);
									XmlNode nodeItem = doc1.CreateElement("Item");
									idAttr.Value = item.Name;
									BIM_ID.Value = element.VersionGuid.ToString();

									if (element != null)
									{
										var pp = new CollectorParameters();



										// When isAll is false, the CollectorParameters instance is
										// used and its CollectedParameters text is stored; when
										// isAll is true, Class1's export collection is used and a
										// SOLMEREN= line with the element's SOLMEREN parameter
										// string is appended.
										if (!isAll)
										{
											paramElement = pp.CollectParametersForSOLMEREN(commandData, element, false, "d", true);
											ParamAttr.Value = pp.CollectedParameters.ToString();

										}
										else
										{
											paramElement = Class1.CollectParametersForSOLMEREN(commandData, element, false, "1", Class1.Action.export);
											paramElement = paramElement + "\nSOLMEREN=" + Class1.GetStringParameterSOLMEREN(element);
											ParamAttr.Value = paramElement;
										}

										// A "-1" result drops the element: its Item node is not
										// appended and countItems is not incremented.
										if (paramElement == "-1")
										{
											continue;
										}
										nodeItem.Attributes.Append(idAttr);
										nodeItem.Attributes.Append(BIM_ID);
										nodeItem.Attributes.Append(ParamAttr);
										xmlType.AppendChild(nodeItem);
									}
									countItems++;
								}
								catch (System.Exception)
								{

								}
							}
						}
						catch (System.Exception)
						{

						}
					}
				}
			}
   
			// Overwrites the file written at the start with the full tree.
			doc1.Save(pathXml);
  
			return countItems;  
		}

		/// <summary>
		/// Tree node shared by the category, family, type and element levels; Children holds the
		/// next level down.
		/// </summary>
		public class Node
		{
			public int Index { get; set; }
			public int IndexSOLMEREN { get; set; }
			public string Name { get; private set; }
			public int Column1 { get; set; }

			public int ChildrenLevel { get; set; }

			public string SOLMEREN { get; set; }

			public List<Node> Children { get; private set; }

			public Node(string name, int col1)
			{
				Name = name;
				Column1 = col1;
				Children = new List<Node>();
			}
			public Node(string name, int col1, int index)
			{
				Index = index;
				Name = name;
				Column1 = col1;
				Children = new List<Node>();
			}

			/// <summary>
			/// Column1 defaults to 1 here; InitializeDataCategories overwrites it with element
			/// counts on non-leaf nodes.
			/// </summary>
			public Node(string name)
			{
				Name = name;
				Column1 = 1;
				Children = new List<Node>();
			}
		}
    




	}
}
