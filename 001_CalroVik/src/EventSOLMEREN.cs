using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
	/// <summary>
	/// Внешнее событие окна навигатора (ElementExternalEventSOLMEREN): по коду
	/// 0 - назначение АВС элементам (ExternalEventMy), иначе - сбор параметров элемента в список окна (ExternalEventCollect)
	/// </summary>
	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class EventSOLMEREN : IExternalEventHandler
	{
		public Element elem { get; set; }
		public List<ElementId> listId { get; set; }
		public ExternalCommandData cD { get; set; }
		public int code { get; set; }
		public NavigatorForm navigatorForm { get; set; }

		/// <summary>
		/// Code 0 assigns values and any other code collects parameters.
		/// </summary>
		public void Execute(UIApplication uiapp)
		{
			if (code == 0)
			{
				// When listId is null, elem must be set.
				new ExternalEventMy { listId = listId ?? new List<ElementId> { elem.Id }, cD = cD, navigatorForm = navigatorForm }.Execute(uiapp);
			}
			else
			{
				// When elem is null, listId must hold at least one Id.
				new ExternalEventCollect { elem = elem ?? uiapp.ActiveUIDocument.Document.GetElement(listId[0]), cD = cD, navigatorForm = navigatorForm }.Execute(uiapp);
			}
		}

		public string GetName()
		{
			return "Внешнее событие";
		}
	}
}
