/*
 * Carries requests from the UI into Revit's external-event mechanism, and in ExternalEventMy
 * writes the SOLMEREN value onto a list of elements. The three ElementExternalEvent classes each
 * bundle a handler, its ExternalEvent, and the ids, element or command data it acts on.
 * ExternalMakeRequest copies one such bundle onto the ExternalEventMy handler and raises the
 * event. Revit then calls Execute, which runs setSOLMEREN over the stored ids. The handler's
 * fields must be set before Raise, and navigatorForm must be assigned because setSOLMEREN uses it.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
/// <summary>
/// Bundle for ExternalEventMy; the shorter constructors leave cD null and forAdd false.
/// </summary>
public class ElementExternalEvent
	{
		public ExternalEventMy m_Handler;
		public Autodesk.Revit.UI.ExternalEvent m_ExEvent;
		public	List<ElementId>	listId;
		public ExternalCommandData cD;
		public bool forAdd;

		public ElementExternalEvent(List<ElementId> listId, ExternalEventMy m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent)
		{
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.listId = listId;

		}
		public ElementExternalEvent(List<ElementId> listId, ExternalEventMy m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent,ExternalCommandData cD)
		{
			this.cD = cD;
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.listId = listId;
		}

		public ElementExternalEvent(List<ElementId> listId, ExternalEventMy m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent, ExternalCommandData cD,bool forAdd)
		{
			this.cD = cD;
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.listId = listId;
			this.forAdd = forAdd;
		}

	}

	/// <summary>
	/// Bundle for ExternalEventCollect holding either a single element or a list of ids, depending
	/// on the constructor; the other one stays null.
	/// </summary>
	public class ElementExternalEventCollect
	{
		public ExternalEventCollect m_Handler;
		public Autodesk.Revit.UI.ExternalEvent m_ExEvent;
		public Element elem;
		public ExternalCommandData cD;
		public List<ElementId> listId;

		public ElementExternalEventCollect(Element elem, ExternalEventCollect m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent, ExternalCommandData cD)
		{
			this.cD = cD;
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.elem = elem;

		}
		public ElementExternalEventCollect(List<ElementId> listId, ExternalEventCollect m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent, ExternalCommandData cD)
		{
			this.cD = cD;
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.listId = listId;

		}


	}

	/// <summary>
	/// Same shape as the collect bundle, plus an int code kept for EventSOLMEREN.
	/// </summary>
	public class ElementExternalEventSOLMEREN
	{
		public EventSOLMEREN m_Handler;
		public Autodesk.Revit.UI.ExternalEvent m_ExEvent;
		public Element elem;
		public ExternalCommandData cD;
		public List<ElementId> listId;
		public int code;

		public ElementExternalEventSOLMEREN(Element elem, EventSOLMEREN m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent, ExternalCommandData cD, int code)
		{
			this.code = code;
			this.cD = cD;
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.elem = elem;
		}
		public ElementExternalEventSOLMEREN(List<ElementId> listId, EventSOLMEREN m_Handler, Autodesk.Revit.UI.ExternalEvent m_ExEvent, ExternalCommandData cD, int code)
		{
			this.code = code;
			this.cD = cD;
			this.m_Handler = m_Handler;
			this.m_ExEvent = m_ExEvent;
			this.listId = listId;
		}
	}


	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	class ExternalMakeRequest
	{
		public ExternalEventMy m_Handler { get; set; }
		public Autodesk.Revit.UI.ExternalEvent m_ExEvent { get; set; }

		/// <summary>
		/// Copies ids, forAdd and command data onto the shared handler, so a later request
		/// overwrites what an earlier one set if that event has not run yet.
		/// </summary>
		public ExternalMakeRequest(ElementExternalEvent obj)
		{
			m_Handler = obj.m_Handler;
			m_ExEvent = obj.m_ExEvent;
			m_Handler.listId = obj.listId;
			m_Handler.forAdd = obj.forAdd;
			m_Handler.cD = obj.cD;
		}

		/// <summary>
		/// Request.Make runs before Raise; Raise only queues the handler, and Revit calls Execute
		/// later, when it can accept API calls.
		/// </summary>
		public void MakeRequest()
		{
			m_Handler.Request.Make();
			m_ExEvent.Raise();
		}

	}
	[Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class ExternalEventMy : IExternalEventHandler
	{
		private Request m_request = new Request();

		public double wallAreaGross = 0;
		public int countOpening = 0;

		private UIApplication uiapp;
		private Document doc;
		private UIDocument uidoc;

		public bool forAdd { get; set; }
		public ExternalCommandData cD { get; set; }

		public List<ElementId> listId { get; set; }
		public int indexBranchTree { get; set; }

		public NavigatorForm navigatorForm { get; set; }

		public Request Request
		{
			get { return m_request; }
		}

		private Autodesk.Revit.DB.Definition def;
		private Autodesk.Revit.DB.InstanceBinding binding;

		/// <summary>
		/// setSOLMEREN reads the doc and uidoc fields set here; with no active UI document nothing
		/// is done.
		/// </summary>
		public void Execute(UIApplication uiapp)
		{
			this.uiapp = uiapp;
			uidoc = this.uiapp.ActiveUIDocument;
			if (uidoc == null)
			{
				return;
			}
			doc = uidoc.Document;
			setSOLMEREN(listId, cD);

		}

		/// <summary>
		/// Name Revit uses to identify this external event handler.
		/// </summary>
		public string GetName()
		{
			return "Внешнее событие";
		}

		public void setSOLMEREN(List<ElementId> listId, ExternalCommandData c)
		{
			var sMain = new SetSOLMERENMain();
			List<ElementId> listIdRes = new List<ElementId>();
			string stringRows;
			Element elem;
			BuiltInCategory builtInCategory;

			// Ids are processed in order; an early return leaves the later ids untouched and,
			// except in the "-1" case, leaves the selection unchanged.
			foreach (ElementId item in listId)
			{
				elem = doc.GetElement(item);

				builtInCategory = SetSOLMERENMain.GetBuiltInCategory(elem.Category);
				// Rebar, fabric sheets and rebar in system are replaced by their host element when
				// one is found, so the value is written to the host.
				if (builtInCategory == BuiltInCategory.OST_FabricReinforcement || builtInCategory == BuiltInCategory.OST_Rebar)
				{
					if (elem.GetType() == typeof(Rebar))
					{
						var host = doc.GetElement(((Rebar)elem).GetHostId());
						if (host != null)
						{
							elem = host;
						}
					}
					else if (elem.GetType() == typeof(FabricSheet))
					{
						var host = doc.GetElement(((FabricSheet)elem).HostId);
						if (host != null)
						{
							elem = host;
						}
					}
					else if (elem.GetType() == typeof(RebarInSystem))
					{
						var host = doc.GetElement(((RebarInSystem)elem).GetHostId());
						if (host != null)
						{
							elem = host;
						}
					}
				}

				// If the element lacks the SOLMEREN parameter, it is created and bound first; a
				// null definition stops the whole run.
				if (!Class1.HasParameter(elem))
				{
					def = sMain.InsertPropertySOLMEREN(elem, c, out binding);
					if (def == null)
					{ 
						return;
					}
					sMain.InsertParametrSOLMERENTransaction(def, binding, elem.Document);

				}
				string title = string.Empty;
				// title is filled by this call and passed to the transaction below; the bool out
				// value is not read.
				stringRows = sMain.GetSOLMERENStringForInsert(elem, c, out title, out bool b);

				if (stringRows == null)
				{
					MessageBox.Show("Значение АВС не установлено", "SOLMEREN");
					return;
				}
				// A "-1" result selects the ids collected so far plus this one, then stops
				// processing.
				if (stringRows.Equals("-1"))
				{
					listIdRes.Add(item);
					uidoc.Selection.SetElementIds(listIdRes);
					return;
				}


				

				var elemDoc = elem.Document;
				// After the value is written, the navigator form receives the same string and a
				// cost refresh, both for the element's own document.
				sMain.setSOLMERENTransaction(elem, stringRows, title);
				var l = new List<ElementId> { elem.Id };
				navigatorForm.InsertFromCopy(l, stringRows, elemDoc);
				navigatorForm.InsertCost(l, elemDoc);
				// For categories that hold fabric, the element's rebars and the element itself are
				// added to the selection too.
				if (CategoriesSOLMEREN.IsCategoryContainFabric(elem.Category))
				{
					listIdRes.AddRange(Class1.GetRebarList(elem));
					listIdRes.Add(elem.Id);
				}

				// The original id is added even when elem was swapped for its host.
				listIdRes.Add(item);
			}
			// Reached only when every id was processed; selects everything collected.
			uidoc.Selection.SetElementIds(listIdRes);
		}

	}




}
