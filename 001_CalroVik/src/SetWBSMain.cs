/*
 * Lets a Revit user pick one element and ensures the shared text parameter named kSharedParams is
 * bound to that element's category. It then asks WBSConnector.SOLMERENForm for a code string,
 * stores that raw string in a data storage, and writes a formatted copy built by
 * GetStringForSetElement into a GUID-identified parameter. The usual path is SelectElement, then
 * InsertPropertyWBS to build a definition and binding, then InsertParametrWBSTransaction or
 * InsertParametrWBSforTrans to register them, then GetWBSStringForInsert, then setWBSTransaction.
 * Methods whose names end in "WithoutTrans…" or "forTrans" need the caller to have a transaction
 * open. Rebar methods split the raw string on "#arm_<id>#" markers and copy each piece to every
 * rebar in a group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json;


namespace SOLMEREN
{
	class SetWBSMain
	{
		/// <summary>
		/// Group name inside SharedParams.txt; together with kSharedParams it locates the
		/// definition in the file, while kSharedParams alone is matched by name against the
		/// document's existing bindings.
		/// </summary>
		private const string kSharedParamsGroupSOLMEREN = "SOLMEREN_Parameters";
		private const string kSharedParams = "Код вида работ";
		/// <summary>
		/// Returns the single selected element. With nothing selected, or with several selected, it
		/// prompts for a pick. It returns null when the user cancels, because PickObject signals
		/// cancelling with OperationCanceledException.
		/// </summary>
		public Element SelectElement(UIApplication uiApp)
		{
			try
			{
				var doc = uiApp.ActiveUIDocument.Document;
				var uiDoc = uiApp.ActiveUIDocument;
				var selRef = uiApp.ActiveUIDocument.Selection.GetElementIds();

				if (selRef.Count == 0)
				{
					Reference elRef = uiDoc.Selection.PickObject( Autodesk.Revit.UI.Selection.ObjectType.Element, "Выберите элемент.");
					selRef.Add(doc.GetElement(elRef).Id);
				}
				
				else if (selRef.Count > 1)
				{
					// Several elements selected: the user is warned and must pick exactly one
					// instead.
					MessageBox.Show("Необходимо выбрать один элемент", "SOLMEREN");
					Reference elRef = uiDoc.Selection.PickObject( Autodesk.Revit.UI.Selection.ObjectType.Element, "Выберите элемент.");
					// Clearing first makes selRef.First() at the return yield the newly picked
					// element rather than one of the earlier selection.
					selRef.Clear();
					selRef.Add(doc.GetElement(elRef).Id);
				}

				return doc.GetElement(selRef.First());
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				return null;
			}
		}

		/// <summary>
		/// Builds, but does not insert, the shared parameter definition and an instance binding
		/// covering the element's category. The caller passes both to InsertParametrWBSTransaction
		/// or InsertParametrWBSforTrans. Every failure path returns null with a null binding:
		/// missing file, unknown category or any exception.
		/// </summary>
		public Definition InsertPropertyWBS(Element elemPick, ExternalCommandData cData, out InstanceBinding binding)
		{
			var uiApp = cData.Application;
			var uiDoc = uiApp.ActiveUIDocument;
			var app = uiApp.Application;
			var doc = uiDoc.Document;

			// Substring(6) drops the six-character URI scheme prefix that GetDirectoryName leaves
			// in front of the CodeBase path, and backslashes become forward slashes before
			// SharedParams.txt is appended next to the add-in assembly.
			string pathToSharedParamFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6).Replace("\\", "/")+ "/" + "SharedParams.txt";
			if (!File.Exists(pathToSharedParamFile))
			{
				TaskDialog.Show("SOLMEREN", "Не найден файл 'SharedParams.txt");
				binding = null;
				return null;
			}
			DefinitionBindingMap dbm = doc.ParameterBindings;
			DefinitionBindingMapIterator it = dbm.ForwardIterator();
			ElementBinding eb = null;
			// Starts empty so that a first-time binding covers only the picked element's category.
			CategorySet catSet = uiApp.Application.Create.NewCategorySet();

			it.Reset();

			// When the parameter is already bound, catSet is replaced by that binding's
			// categories. Adding the new category to them keeps every earlier category in the
			// rebuilt binding. If several keys match, the last one wins.
			while (it.MoveNext())
			{
				Definition definition = it.Key;
				eb = it.Current as ElementBinding;
				if (definition.Name.Equals(kSharedParams)) catSet = eb.Categories;
			}

			// Points the application at the add-in's file before OpenSharedParameterFile reads it;
			// this changes the session-wide shared parameter file setting.
			doc.Application.SharedParametersFilename = pathToSharedParamFile;
			
			Definition definition_SOLMEREN = doc.Application.OpenSharedParameterFile().Groups.get_Item(kSharedParamsGroupSOLMEREN)
				.Definitions.get_Item(kSharedParams);

			try
			{
				Category c = null;
				try
				{
					// Model groups keep the element's own Category object; every other category is
					// resolved through the document's category list by its built-in id.
					if(GetBuiltInCategory(elemPick.Category) == BuiltInCategory.OST_IOSModelGroups)
					{
						c = elemPick.Category;
					}
					else
					{
						var bic = GetBuiltInCategory(elemPick.Category);

						// This specific built-in category value is looked up as OST_Walls instead.
						if (bic == (BuiltInCategory)(-2003500))
						{
							bic = BuiltInCategory.OST_Walls;
						}

						c = uiApp.ActiveUIDocument.Document.Settings.Categories.get_Item(bic);
					}
				}
				catch (Exception ex)
				{
					if (c != null)
					{
						MessageBox.Show("Невозможно назначить код вида работ категории " + c, "SOLMEREN");
					}
					else
					{
						MessageBox.Show("Невозможно назначить код вида работ категории элемента " + elemPick.Id, "SOLMEREN");
					}

					binding = null;
					return null;
				}
				// get_Item can yield no category, for example when GetBuiltInCategory returned
				// INVALID; the method then stops here rather than binding a null category.
				if (c == null)
				{
					MessageBox.Show("Невозможно назначить код вида работ категории элемента " + elemPick.Id, "SOLMEREN");
					binding = null;
					return null;
				}
				
				// Inserting a category already present in the set leaves the set unchanged, so
				// re-running for the same category is harmless.
				catSet.Insert(c);
				binding = app.Create.NewInstanceBinding(catSet);

				return definition_SOLMEREN;
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				binding = null;
				return null;
			}
			catch(Exception ex)
			{
				binding = null;
				return null;
			}
		}

		/// <summary>
		/// Returns the display string for the parameter and, through valStorage, the raw string
		/// from the form. It takes one of three branches: compound types with more than one layer,
		/// Stairs, or all other elements. A return of "-1" tells setWBSTransaction to skip the
		/// parameter write. That happens when the form returns -1 in the multilayer or general
		/// branch, or when the category disallows bound parameters. Null means there was no data or
		/// an exception occurred; that includes ExceptionSOLMEREN from a malformed form string.
		/// </summary>
		public string GetWBSStringForInsert(Element elemPick, ExternalCommandData cData, out string valStorage)
		{
			try
			{
				var doc = elemPick.Document;

				string defaultVal = string.Empty;
				// Current parameter text, used as the fallback result. A missing parameter or a
				// null AsString both become an empty string.
				Parameter isExist = Class1.GetParameterCost(elemPick);
				if (isExist != null)
				{
					defaultVal = isExist.AsString();
				}
				if (String.IsNullOrEmpty(defaultVal))
				{
					defaultVal = string.Empty;
				}
				
				IList<CompoundStructureLayer> CSSL;
				// CSSL is filled even when Multy is false, for example for a single-layer wall; it
				// is only passed on in the multilayer branch.
				bool Multy = IsMultiLayers(doc, elemPick, out CSSL);
				
				string retString = string.Empty;
				valStorage = string.Empty;

				if (Multy == true)
				{
					Json jjson = new Json();
					string data = jjson.GetJsonMulty(elemPick, CSSL, cData, false, Class1.GetStringParameterWBS(elemPick));

					if (!string.IsNullOrEmpty(data))
					{
						// Only this branch trims the JSON before passing it to the form.
						int formRez = WBSConnector.SOLMERENForm(doc, data.Trim(), out retString);

						// Cancel or failure in the form: "-1" is returned and valStorage stays
						// empty.
						if (formRez == -1)
						{
							return "-1";
						}
						valStorage = retString;
						if (elemPick.Category.AllowsBoundParameters == true)
						{
							retString = GetStringForSetElement(valStorage);
						}
						else
						{
							retString = "-1";
						}
					}
					else
					{
						// No JSON could be built: the current parameter text is returned unchanged
						// and valStorage stays empty.
						return defaultVal;
					}
				}
				else if (elemPick.GetType() == typeof(Autodesk.Revit.DB.Architecture.Stairs))
				{
					Json jjson = new Json();
					// Type match is exact, so only elements whose runtime type is Stairs reach
					// this branch.
					string data = jjson.GetJsonStairs(elemPick, cData, Class1.GetStringParameterWBS(elemPick));

					if (!string.IsNullOrEmpty(data))
					{
						int formRez = WBSConnector.SOLMERENForm(doc, data, out retString);
						// For stairs a -1 from the form keeps both the stored raw string and the
						// current display text, instead of returning "-1".
						if (formRez == -1)
						{
							valStorage = Class1.GetStringParameterWBS(elemPick);
							retString = defaultVal;
						}
						else
						{
							valStorage = retString;
							retString = GetStringForSetElement(valStorage);
						}
					}
					else
					{
						valStorage = null;

						return null;
					}
				}
				else if (Multy == false)
				{
					// The collector's "-1" result ends the call with null before any JSON is
					// built.
					string otherStrings = Class1.CollectParametersForSOLMEREN(cData, elemPick, false, string.Empty, Class1.Action.set);
					
					if (otherStrings == "-1")
					{
						return null;
					}
					Json jjson = new Json();
					Dictionary<string, string> valuesDictionary = Class1.GetDictionaryParameters(otherStrings);
					string data = jjson.GetJson(elemPick, valuesDictionary, false, Class1.GetStringParameterWBS(elemPick));

					if (!string.IsNullOrEmpty(data))
					{
						int formRez = WBSConnector.SOLMERENForm(doc, data, out retString);
						// Here valStorage holds the form output even when "-1" is returned just
						// below.
						valStorage = retString;
						if (formRez == -1)
						{
							return "-1";
						}
						if (elemPick.Category.AllowsBoundParameters == true)
						{
							retString = GetStringForSetElement(valStorage);
						}
						else
						{
							retString = "-1";
						}
					}
					else
					{
						valStorage = null;

						return null;
					}
				}
				return retString;
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				valStorage = null;
				return null;
			}
			catch (ExceptionSOLMEREN)
			{
				valStorage = null;
				return null;
			}
			catch (Exception ex)
			{
				valStorage = null;
				return null;
			}
		}

		/// <summary>
		/// Opens its own transaction. Insert fails when the definition is already bound; ReInsert
		/// then replaces the existing binding with the merged category set from InsertPropertyWBS.
		/// If both fail, Error is returned without committing, and disposing the started
		/// transaction rolls it back.
		/// </summary>
		public TransactionStatus InsertParametrWBSTransaction(Definition def, InstanceBinding binding, Document doc)
		{
			using (Transaction T = new Transaction(doc, "Установление кода вида работ"))
			{
				BindingMap bm = doc.ParameterBindings;

				try
				{
					T.Start();

					if (bm.Insert(def, binding))
					{
						return T.Commit();
					}
					else if (bm.ReInsert(def, binding))
					{
						return T.Commit();
					}
					else
					{
						return TransactionStatus.Error;
					}
				}
				catch (Exception ex)
				{
					return TransactionStatus.Error;
				}
			}
		}

		/// <summary>
		/// Same Insert-then-ReInsert logic, for callers that already hold an open transaction; any
		/// exception yields false.
		/// </summary>
		public bool InsertParametrWBSforTrans(Definition def, InstanceBinding binding, Document doc)
		{
			BindingMap bm = doc.ParameterBindings;

			try
			{
				if (bm.Insert(def, binding))
				{
					return true;
				}
				else if (bm.ReInsert(def, binding))
				{
					return true;
				}
				else
				{
					return false;
				}

			}
			catch (Exception ex)
			{
				return false;
			}
		}



		/// <summary>
		/// Writes raw and display strings in one transaction. It first finds the bound definition
		/// by name. For an element in a group (GroupId not -1) it lets the parameter vary between
		/// groups. For an ungrouped element it turns that flag off if it was on. That change runs
		/// in a sub-transaction only when the flag disagrees. The raw string always goes to data
		/// storage; the parameter is set only when val is not "-1". Any exception, including a null
		/// parameter, returns Error.
		/// </summary>
		public TransactionStatus setWBSTransaction(Element elemPick, string val, string valStorage)
		{
			try
			{
				var doc = elemPick.Document;
				WBSForDataStorage forStorage = new WBSForDataStorage();
				BindingMap bm = doc.ParameterBindings;
				Definition def = null;

				DefinitionBindingMapIterator de = bm.ForwardIterator();
				de.Reset();
				while (de.MoveNext())
				{
					var definition = de.Key;
					if (definition.Name.Equals(kSharedParams))
					{
						def = definition;
					}
				}
					

				using (Transaction T = new Transaction(doc, "Установка значения АВС"))
				{
					T.Start();
					
								var intDef = (def as InternalDefinition);
								// Example: a grouped element whose parameter has
								// VariesAcrossGroups false gets true; an ungrouped element whose
								// parameter has it true gets false; matching cases skip the
								// sub-transaction.
								if (intDef != null && ((elemPick.GroupId.IntegerValue != -1 && intDef.VariesAcrossGroups == false) ||
									(elemPick.GroupId.IntegerValue == -1 && intDef.VariesAcrossGroups == true)))
								{
									var subtran = new SubTransaction(doc);
									subtran.Start();
									if (intDef != null)
									{
										if (elemPick.GroupId.IntegerValue != -1)
										{
											intDef.SetAllowVaryBetweenGroups(doc, true);
										}
										else
										{
											intDef.SetAllowVaryBetweenGroups(doc, false);
										}
									}
									subtran.Commit();
								}

								// The parameter is fetched by GUID, not by the kSharedParams name
								// used for the binding lookup above.
								Guid paramGuid = Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");

								forStorage.StoreWBS(elemPick, valStorage);

								if (val != "-1")
								{
									elemPick.get_Parameter(paramGuid).Set(val);
								}

								var failureHandling = T.GetFailureHandlingOptions();
								// If the commit ends in a rollback, the failure messages it
								// produced are cleared.
								T.SetFailureHandlingOptions(failureHandling.SetClearAfterRollback(true));
								
								 return T.Commit();
				}
			}
			catch (Exception ex)
			{
				return TransactionStatus.Error;
			}
		}

		/// <summary>
		/// Stores only the raw string in its own transaction. The returned status reflects
		/// StoreSOLMEREN's result, not the value returned by Commit.
		/// </summary>
		public TransactionStatus setSOLMERENOnlyDataStorage(Element elemPick, string valStorage)
		{
			try
			{
				var doc = elemPick.Document;

				Transaction T = new Transaction(doc, "Установка значения АВС");
				T.Start();
				SOLMERENForDataStorage forStorage = new SOLMERENForDataStorage();
				bool tmpVal = forStorage.StoreSOLMEREN(elemPick, valStorage);
				T.Commit();
				if (tmpVal == true)
				{
					return TransactionStatus.Committed;
				}

				return TransactionStatus.Error;
			}
			catch (Exception ex)
			{
				return TransactionStatus.Error;
			}
		}

		/// <summary>
		/// Raw string only, with no transaction; the caller must have one open for the storage
		/// write.
		/// </summary>
		public bool setWBSOnlyDataStorageWithoutTranz(Element elemPick, string valStorage)
		{
			try
			{
				WBSForDataStorage forStorage = new WBSForDataStorage();
				var isOk = forStorage.StoreWBS(elemPick, valStorage);

				if (isOk)
				{
					return true;
				}

				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Transaction-free counterpart of setWBSTransaction: the same group-variance adjustment,
		/// but without a sub-transaction. Here the parameter is set even when val is "-1". The
		/// method returns true only when both the storage write and the parameter Set succeed.
		/// </summary>
		public bool setWBSWithoutTransaction(Element elemPick, string val, string valStorage)
		{
			try
			{
				var doc = elemPick.Document;
				WBSForDataStorage forStorage = new WBSForDataStorage();
				BindingMap bm = doc.ParameterBindings;
				Definition def = null;
				DefinitionBindingMapIterator de = bm.ForwardIterator();
				de.Reset();
				while (de.MoveNext())
				{
					Definition definition = de.Key;
					if (definition.Name.Equals(kSharedParams))
					{
						def = definition;
					}
				}
					var intDef = (def as InternalDefinition);

					if (intDef != null && ((elemPick.GroupId.IntegerValue != -1 && intDef.VariesAcrossGroups == false) ||
						(elemPick.GroupId.IntegerValue == -1 && intDef.VariesAcrossGroups == true)))
					{
						if (intDef != null)
						{
							if (elemPick.GroupId.IntegerValue != -1)
							{
								intDef.SetAllowVaryBetweenGroups(doc, true);
							}
							else
							{
								intDef.SetAllowVaryBetweenGroups(doc, false);
							}
						}
					}

					Guid paramGuid = Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
				Parameter paramSet = elemPick.get_Parameter(paramGuid);

					var isStored = forStorage.StoreSOLMERENWithoutTrans(elemPick, valStorage);

					var isSet =  paramSet.Set(val);

					return isStored&& isSet;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Builds stacked-wall JSON and shows the form. If the form returns -1, it keeps the
		/// element's current parameter string. It then writes only to data storage, in its own
		/// transaction. The result is true only when that commit reached Committed; empty JSON or
		/// an exception before commit leaves rez Uninitialized, so the method returns false.
		/// </summary>
		public static bool WBSWallStacked(ExternalCommandData cData, Element elem)
		{
			var setWBS = new SetSOLMERENMain();
			string value = string.Empty;
			string val = string.Empty;
			TransactionStatus rez = TransactionStatus.Uninitialized;
			Json jjson = new Json();
			string data = jjson.GetJsonStackedWall(elem, cData, Class1.GetStringParameterWBS(elem));

			if (!String.IsNullOrEmpty(data))
			{

				try
				{
					int formRez = WBSConnector.SOLMERENForm(elem.Document, data, out value);

					if (formRez == -1)
					{
						val = Class1.GetStringParameterWBS(elem);
					}
					else
					{
						val = value;

					}

					WBSForDataStorage forStorage = new WBSForDataStorage();

					using (Transaction TS = new Transaction(elem.Document, "Установление значения АВС"))
					{
						TS.Start();
						forStorage.StoreWBS(elem, val);
						rez = TS.Commit();

					}
				}
				catch (Exception ex)
				{
					return rez == TransactionStatus.Committed;
				}
			}
			else
			{
				val = null;
				return rez == TransactionStatus.Committed;
			}

			return rez == TransactionStatus.Committed;
		}

		/// <summary>
		/// Reports whether the element's type has a compound structure with more than one layer,
		/// and returns the layers through CSSL. Only five categories qualify; within them, the
		/// runtime type must match a branch exactly. A missing type or compound structure raises
		/// NullReferenceException, which yields false. Example: a three-layer wall returns true
		/// with three layers; a one-layer floor returns false but CSSL still holds that layer.
		/// </summary>
		public static bool IsMultiLayers(Document doc, Element elem, out IList<CompoundStructureLayer> CSSL)
		{
			CSSL = new List<CompoundStructureLayer>();
			if (GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Floors
				&&
				GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Walls
				&&
				GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Roofs
				&&
				GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_Ceilings
				&&
				GetBuiltInCategory(elem.Category) != BuiltInCategory.OST_StructuralFoundation)
			{
				return false;
			}

			Type floorType1 = typeof(Autodesk.Revit.DB.Floor);
			Type wallType1 = typeof(Autodesk.Revit.DB.Wall);
			Type FaceWallType = typeof(Autodesk.Revit.DB.FaceWall);
			Type footPrintRoof = typeof(Autodesk.Revit.DB.FootPrintRoof);
			Type roofBase = typeof(Autodesk.Revit.DB.RoofBase);
			bool isMulti = false;

			if (elem.GetType() == floorType1)
			{
				try
				{
					var elemType = (elem as Autodesk.Revit.DB.Floor).FloorType;
					CSSL = elemType.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}

			else if (elem.GetType() == typeof(Autodesk.Revit.DB.WallFoundation))
			{
				try
				{
					var typeId = elem.GetTypeId();
					var elemType = doc.GetElement(typeId) as ElementType;
					var elemTpe2 = elemType as HostObjAttributes;
					CSSL = elemTpe2.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}
			else if (elem.GetType() == typeof(Autodesk.Revit.DB.Ceiling))
			{
				try
				{
					var typeId = elem.GetTypeId();
					var elemType = doc.GetElement(typeId) as ElementType;
					var elemTpe2 = elemType as HostObjAttributes;
					CSSL = elemTpe2.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}
			else if (elem.GetType() == typeof(Autodesk.Revit.DB.ExtrusionRoof))
			{
				try
				{
					var typeId = elem.GetTypeId();
					var elemType = doc.GetElement(typeId) as ElementType;
					var elemTpe2 = elemType as HostObjAttributes;
					CSSL = elemTpe2.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}

			else if (elem.GetType() == wallType1)
			{
				var elemType = (elem as Autodesk.Revit.DB.Wall).WallType;
				try
				{
					CSSL = elemType.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}
			else if (elem.GetType() == FaceWallType)
			{
				var typeId = (elem as Autodesk.Revit.DB.FaceWall).GetTypeId();
				var elemType = doc.GetElement(typeId) as Autodesk.Revit.DB.WallType;
				try
				{
					CSSL = elemType.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}
			else if (elem.GetType() == footPrintRoof || elem.GetType() == roofBase)
			{
				try
				{
					var elemType = (elem as Autodesk.Revit.DB.RoofBase).RoofType;
					CSSL = elemType.GetCompoundStructure().GetLayers();
				}
				catch (NullReferenceException)
				{
					return false;
				}
			}

			// Types that match no branch leave CSSL as the empty list, so they fall through to
			// false.
			if (CSSL.Count > 1)
			{
				isMulti = true;
			}

			return isMulti;
		}
		/// <summary>
		/// Same five-category check as the start of IsMultiLayers, without looking at layers, so it
		/// can be true for single-layer types.
		/// </summary>
		public static bool MayBeMulty(Element elem)
		{
			var bic = GetBuiltInCategory(elem.Category);
			if (bic == BuiltInCategory.OST_Walls ||
				bic == BuiltInCategory.OST_Floors ||
				 bic == BuiltInCategory.OST_StructuralFoundation ||
				bic == BuiltInCategory.OST_Roofs ||
				bic == BuiltInCategory.OST_Ceilings)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Exact runtime type match against AssemblyInstance; derived types would not count.
		/// </summary>
		public static bool IsAssembly(Document doc, Element elem)
		{
			bool isAssembly = false;
			Type typeAssembly = typeof(Autodesk.Revit.DB.AssemblyInstance);
			if (elem.GetType() == typeAssembly)
			{
				isAssembly = true;
				return isAssembly;
			}
			return isAssembly;
		}

		/// <summary>
		/// Maps a category to its enum value when the id is a defined BuiltInCategory member.
		/// Otherwise it returns INVALID, and it also returns INVALID when category is null, because
		/// the resulting exception is caught.
		/// </summary>
		public static BuiltInCategory GetBuiltInCategory(Category category)
		{
			try
			{
				if (Enum.IsDefined(typeof(BuiltInCategory), category.Id.IntegerValue))
				{
					return (BuiltInCategory)category.Id.IntegerValue;
				}

				return BuiltInCategory.INVALID;
			}
			catch (Exception ex)
			{
				return BuiltInCategory.INVALID;
			}
		}					   

		/// <summary>
		/// Lazily yields every binding whose definition name matches, in iterator order; nothing
		/// runs until the result is enumerated.
		/// </summary>
		public IEnumerable<Definition> GetDefinitionsByName(BindingMap bindingMap, string name)
		{
			var iterator = bindingMap.ForwardIterator();
			while (iterator.MoveNext())
			{
				var definition = iterator.Key;
				if (definition.Name.Equals(name)) yield return definition;
			}
		}

		/// <summary>
		/// Parses the form's '?'-separated records into lines of display text, each prefixed with
		/// "\n"; empty input gives an empty string, and data must not be null. The value lies
		/// between the first and last '*', and the layer between the first and last '#'. Example:
		/// "X*abc*#12#" gives "\nCлой 12= abc". A record with no '#' gets layer "000000", which is
		/// longer than 3 characters, so only "\n" plus the value is appended. A layer longer than 3
		/// characters containing '!' gives "Краска=" plus the value.
		/// </summary>
		public static string GetStringForSetElement(string data)//Преобразует строку полученную из АВС в строку для сохрнения SOLMEREN 
		{
			string retString = string.Empty;
			string[] forSetElement = data.Split('?');
			string val = string.Empty;

			foreach (var txtForSetElement in forSetElement)
			{
				if (!String.IsNullOrEmpty(txtForSetElement) && !String.IsNullOrWhiteSpace(txtForSetElement))
				{
					// A record is rejected only when it has no '#' and ends in neither '@' nor
					// '*'.
					if (!txtForSetElement.Contains('#') && txtForSetElement.Last() != '@' && txtForSetElement.Last() != '*')
					{
						throw new ExceptionSOLMEREN("Строка для назначения свойста АВС имеет неверный формат: не указан Id элемента или отсутствует символ @");
					}
					int comment = txtForSetElement.IndexOf("Таблица");
					int val1 = txtForSetElement.IndexOf('*');
					int val2 = txtForSetElement.LastIndexOf('*');
					int lay1 = txtForSetElement.IndexOf('#');
					int lay2 = txtForSetElement.LastIndexOf('#');

					// Any record mentioning "обоснование", in any letter case, is formatted by
					// ABCKBConnector instead of the rules below.
					if (txtForSetElement.ToLower().Contains("обоснование"))
					{
						val = ABCKBConnector.GetMaterialTextPosition(txtForSetElement);
					}
					else if ((txtForSetElement.First() == 'С' || txtForSetElement.First() == 'C'))
					{
						if (val1 != -1 && val2 != -1 && val1 != val2)
						{
							val = txtForSetElement.Substring(val1 + 1, val2 - val1 - 1);
						}
						else if (val1 != -1)
						{
							val = txtForSetElement.Substring(val1 + 1);
							int pr = val.IndexOf('#');
							if (pr != -1)
							{
								val = val.Substring(0, pr);
							}
						}
						else
						{
							throw new ExceptionSOLMEREN("Строка для назначения свойста АВС имеет неверный формат");
						}
					}
					else if (comment != -1)//Получение кратких обозначений таблицы
					{
						// Takes text from the word "Таблица" up to, but not including, the last
						// '*'.
						val = txtForSetElement.Substring(comment, val2 - comment);
					}

					else if (val1 != -1 && val2 != -1 && val1 != val2)
					{

						val = txtForSetElement.Substring(val1 + 1, val2 - val1 - 1);
					}
					else
					{
						throw new ExceptionSOLMEREN("Строка для назначения свойства АВС имеет неверный формат");
					}
					var lay = string.Empty;
					// Exactly one '#' is treated as malformed, while zero '#' signs fall back to
					// the default layer.
					if (lay1 != -1 && lay2 != -1 && lay1 != lay2)
					{
						lay = txtForSetElement.Substring(lay1 + 1, lay2 - lay1 - 1);
					}
					else if (lay1 == -1 && lay2 == -1)
					{
						lay = "000000";
					}
					else
					{
						throw new ExceptionSOLMEREN("Строка для назначения свойста АВС имеет неверный формат");
					}
					if (lay.Count() <= 3)
					{
						retString += "\n" + "Cлой " + lay + "= " + val;
					}
					else if (lay.Contains('!'))
					{
						retString += "\n" + "Краска=" + val;
					}
					else
					{
						retString += "\n" + val;
					}




				}
			}

			return retString;
		}

		/// <summary>
		/// Removes every record containing "arm_" from data and groups those records by the rebar
		/// id read between "arm_" and the record's last '#'. Example: "?a*1*?b*2*#arm_55#" returns
		/// "?a*1*" and maps id 55 to "?b*2*#arm_55#". Each removed record is expected to follow a
		/// '?' in data.
		/// </summary>
		public static string GetStringElementWithRebar(Element host, string data, out Dictionary<ElementId, string> dictRebarSOLMEREN)
		{
			string[] forSetElement = data.Split('?');

			var dictRebar = new Dictionary<ElementId, string>();

			foreach (var txtForSetElement in forSetElement)
			{
				if (!String.IsNullOrEmpty(txtForSetElement) && !String.IsNullOrWhiteSpace(txtForSetElement) && txtForSetElement.Contains("arm_"))
				{
					// IndexOf finds the first copy, so identical records are removed one per
					// iteration.
					int indexRebar = data.IndexOf("?" + txtForSetElement);
					data = data.Remove(indexRebar, txtForSetElement.Length + 1);
					int indexId = txtForSetElement.IndexOf("arm_");
					int indexEnd = txtForSetElement.LastIndexOf('#');
					ElementId idRebar = new ElementId(Convert.ToInt32(txtForSetElement.Substring(indexId + 4, indexEnd - indexId - 4)));

					// Records for the same id are concatenated, each keeping its leading '?', so
					// GetStringForSetElement can later parse them as separate records.
					if (dictRebar.ContainsKey(idRebar))
					{
						string val = String.Empty;
						dictRebar.TryGetValue(idRebar, out val);
						dictRebar.Remove(idRebar);
						dictRebar.Add(idRebar, val + "?" + txtForSetElement);
					}
					else
					{
						dictRebar.Add(idRebar, "?" + txtForSetElement);
					}
				}
			}
			dictRebarSOLMEREN = dictRebar;
			return data;
		}

		/// <summary>
		/// Applies each per-id string inside one transaction. Fabric reinforcement gets its string
		/// directly. For other rebar, the list from Class1.GetRebarListTypeShapeElementHost gets
		/// copies with the marker rewritten. Example: for key 55 and listed ids 56 and 57,
		/// "#arm_55#" becomes "#arm_56#" and "#arm_57#" in the respective copies. The method
		/// returns true only on a Committed result; any exception returns false.
		/// </summary>
		public static bool SetSOLMERENRebarINElement(ExternalCommandData cData, Dictionary<ElementId, string> dict, ElementId hostId)
		{
			try
			{
				var doc = cData.Application.ActiveUIDocument.Document;
				Transaction T = new Transaction(doc, "Установить значение всем арматурам");

				T.Start();
				foreach (var pair in dict)
				{
					var elem1 = doc.GetElement(pair.Key);
					if (SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(pair.Key).Category) == BuiltInCategory.OST_FabricReinforcement)
					{
						SetParamRabar(cData, doc.GetElement(pair.Key), pair.Value);
					}
					else
					{
						List<ElementId> listId = Class1.GetRebarListTypeShapeElementHost(elem1);

						if (listId != null)
						{
							string oldReb = "#arm_" + pair.Key.ToString() + "#";

							foreach (var e in listId)
							{
								var rebarElem = doc.GetElement(e);
								string actRebar = "#arm_" + e.ToString() + "#";
								string newReb = pair.Value.Replace(oldReb, actRebar);
								SetParamRabar(cData, rebarElem, newReb);
							}
						}
					}
				}
				var rez = T.Commit();
				if (rez == TransactionStatus.Committed)
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
		}
		/// <summary>
		/// Instance variant for grouped rebar, run in one transaction. Fabric sheets and rebar
		/// groups missing from dict are cleared to empty strings. For a group whose firstId is in
		/// dict, the parameter is bound on the representative element if needed, group variance is
		/// adjusted, and every member receives the representative's string with its own id in the
		/// marker. dict may be null only when listRebar is null.
		/// </summary>
		public bool SetSOLMERENRebarINElement(ExternalCommandData cData, Dictionary<ElementId, string> dict, List<GroupRebar> listRebar, List<ElementId> fabricSheets)
		{
			try
			{
				var doc = cData.Application.ActiveUIDocument.Document;

				Transaction T = new Transaction(doc, "Установить значение всем арматурам");

				T.Start();
				if(fabricSheets != null)
				{
					foreach (var id in fabricSheets)
					{
						var elem = doc.GetElement(id);
						if (dict == null || !dict.ContainsKey(id))
						{
							SetParamRabar(cData, elem, string.Empty);
						}
						else
						{
							string val = string.Empty;
							dict.TryGetValue(id, out val );
							SetParamRabar(cData, elem, val);
						}
					}
				}
				
				if (listRebar != null)
				{
					foreach (var group in listRebar)
					{
						var repId = group.firstId;
						// A group keyed by an id absent from dict has every member cleared, then
						// the loop moves to the next group.
						if (!dict.ContainsKey(repId))
						{
							foreach (var rId in group.listId)
							{
								var rElem = doc.GetElement(rId);
								SetParamRabar(cData, rElem, string.Empty);
							}
							continue;
						}
						foreach (var pair in dict)
						{
							string searchStr = ("#arm_" + pair.Key + "#");
							var repElem = doc.GetElement(repId);
							var parAr = repElem.get_Parameter(Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc"));
							if (repId == pair.Key)
							{
								var rebarVal = pair.Value;
								var defaultVal = string.Empty;
								var val = string.Empty;
								string valStorage1 = string.Empty;
								if (parAr != null)
								{
									defaultVal = parAr.AsString();
								}
								if (String.IsNullOrEmpty(defaultVal))
								{
									defaultVal = string.Empty;
								}
								valStorage1 = rebarVal;
								// A null raw string keeps the representative's current parameter
								// text as storage and writes an empty display value; an empty
								// string clears both.
								if (valStorage1 == null)
								{
									valStorage1 = defaultVal;
								}
								else if (valStorage1 == String.Empty)
								{
									val = String.Empty;
								}
								else
								{
									val = GetStringForSetElement(valStorage1);
								}

								// The definition is looked up before the binding may be added
								// below, so intDef reflects the bindings that existed at this
								// point.
								BindingMap dbm = doc.ParameterBindings;
								Definition def = null;
								DefinitionBindingMapIterator it = dbm.ForwardIterator();
								it.Reset();
								while (it.MoveNext())
								{
									Definition definition = it.Key;
									if (definition.Name.Equals(kSharedParams))
									{
										def = definition;
									}
								}
								var intDef = (def as InternalDefinition);
								InstanceBinding instanceBinding = new InstanceBinding();
								if (!Class1.HasParameter(repElem))
								{
									Definition definition_SOLMEREN = InsertPropertyWBS(repElem, cData, out instanceBinding);
									if (definition_SOLMEREN != null)
									{
										if (!InsertParametrWBSforTrans(definition_SOLMEREN, instanceBinding, repElem.Document))
										{
											MessageBox.Show("Свойсто АВС не может быть назначено категории " + repElem.Category.Name, "SOLMEREN");
										}
									}

								}

								if (intDef != null && ((repElem.GroupId.IntegerValue != -1 && intDef.VariesAcrossGroups == false) ||
									(repElem.GroupId.IntegerValue == -1 && intDef.VariesAcrossGroups == true)))
								{
									if (intDef != null)
									{
										if (repElem.GroupId.IntegerValue != -1)
										{
											intDef.SetAllowVaryBetweenGroups(doc, true);
										}
										else
										{
											intDef.SetAllowVaryBetweenGroups(doc, false);
										}
									}
								}
								foreach (var idRebar in group.listId)
								{
									var elem1 = doc.GetElement(idRebar);
									string actRebar = "#arm_" + idRebar.ToString() + "#";
									// Each member gets a copy in which the representative's
									// "#arm_<id>#" marker is replaced by its own, so the stored
									// text names that member.
									string newReb = valStorage1.Replace(searchStr, actRebar);
									SetParamRabar(cData, elem1, val, newReb, intDef);
								}
							}
						}
					}
				}
				var rez = T.Commit();

				if (rez == TransactionStatus.Committed)
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Same flow as the static SetSOLMERENRebarINElement, without the host id argument.
		/// </summary>
		public static bool SetSOLMERENRebarINElementNew(ExternalCommandData cData, Dictionary<ElementId, string> dict)
		{
			try
			{
				var doc = cData.Application.ActiveUIDocument.Document;
				Transaction T = new Transaction(doc, "Установить значение всем арматурам");
				T.Start();
				foreach (var pair in dict)
				{
					var elem1 = doc.GetElement(pair.Key);
					if (SetSOLMERENMain.GetBuiltInCategory(doc.GetElement(pair.Key).Category) == BuiltInCategory.OST_FabricReinforcement)
					{
						SetParamRabar(cData, elem1, pair.Value);
					}
					else
					{
						List<ElementId> listId = Class1.GetRebarListTypeShapeElementHost(elem1);

						if (listId != null)
						{
							string oldReb = "#arm_" + pair.Key.ToString() + "#";

							foreach (var e in listId)
							{
								var rebarElem = doc.GetElement(e);
								string actRebar = "#arm_" + e.ToString() + "#";
								string newReb = pair.Value.Replace(oldReb, actRebar);
								SetParamRabar(cData, rebarElem, newReb);
							}
						}
					}
				}

				var rez = T.Commit();
				if (rez == TransactionStatus.Committed)
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		public delegate void ForStructure(List<ElementId> list, string valueSOLMEREN);

		/// <summary>
		/// Raised with a one-element id list and the display value whenever
		/// NavigatorForm.formCreate is true; subscribers receive each rebar as it is set.
		/// </summary>
		public static event ForStructure SetToStructure;

		/// <summary>
		/// Sets one rebar's raw and display values inside the caller's transaction. If
		/// Class1.HasParameter reports the parameter is missing, it first binds the parameter to
		/// the element's category. A null value keeps the current parameter text as the raw string
		/// with an empty display value. An empty value clears both. Anything else is parsed by
		/// GetStringForSetElement.
		/// </summary>
		private static void SetParamRabar(ExternalCommandData cData, Element elemPick, string value)
		{
			Guid paramGuid = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");



			var instanceBinding = new InstanceBinding();

			SetSOLMERENMain setSOLMEREN = new SetSOLMERENMain();

			var isExist = Class1.HasParameter(elemPick);

			string defaultVal = string.Empty;
			string val = string.Empty;
			string valStorage = string.Empty;
			var isExist1 = elemPick.get_Parameter(paramGuid);

			if (isExist1 != null)
			{
				defaultVal = isExist1.AsString();
			}

			if (!isExist)
			{
				var definition_SOLMEREN = setSOLMEREN.InsertPropertySOLMEREN(elemPick, cData, out instanceBinding);
				
				if (definition_SOLMEREN != null)
				{
					if (!setSOLMEREN.InsertParametrABCforTrans(definition_SOLMEREN, instanceBinding, elemPick.Document))
					{
						MessageBox.Show("Свойсто АВС не может быть назначено категории " + elemPick.Category.Name, "SOLMEREN");
					}
				}
			}

			if (String.IsNullOrEmpty(defaultVal))
			{
				defaultVal = string.Empty;
			}

			valStorage = value;
			if (valStorage == null)
			{
				valStorage = defaultVal;
			}
			else if (valStorage == String.Empty)
			{
				val = String.Empty;
			}
			else
			{
				val = GetStringForSetElement(valStorage);
			}
			setSOLMEREN.setSOLMERENWithoutTransaction(elemPick, val, valStorage);
			if (NavigatorForm.formCreate)
			{
				SetToStructure(new List<ElementId>() {elemPick.Id}, val);
			}
		}
		private List<string> LayersName = new List<string>();

		/// <summary>
		/// Collects the ids of rebar that the instance SetParamRabar set successfully; it grows
		/// across calls and is not cleared in this class.
		/// </summary>
		List<ElementId> listSettedSOLMEREN = new List<ElementId>();

		/// <summary>
		/// Delegates to setSOLMERENRebarWithoutTransaction with the definition already found by the
		/// caller, so it must run inside the caller's open transaction.
		/// </summary>
		private void SetParamRabar(ExternalCommandData cData, Element elemPick, string val, string valStorage, InternalDefinition internalDef)
		{
			SetSOLMERENMain setSOLMEREN = new SetSOLMERENMain();

			if (setSOLMEREN.setSOLMERENRebarWithoutTransaction(elemPick, val, valStorage, internalDef))
			{
				listSettedSOLMEREN.Add(elemPick.Id);
			}
			if (NavigatorForm.formCreate)
			{
				SetToStructure(new List<ElementId>() { elemPick.Id }, val);
			}
		}

		/// <summary>
		/// Clears raw and display values for every rebar id that RebarStorage lists for the
		/// element, one id per line. It does nothing when the list is empty. Blank lines, such as
		/// one after a trailing newline, are skipped.
		/// </summary>
		private static void SetEmptyForRebars(Element elemPick)
		{
			var doc = elemPick.Document;
			RebarStorage storRebar = new RebarStorage();
			string retStr = storRebar.GetlistRebars(elemPick);
			if (String.IsNullOrEmpty(retStr))
			{
				return;
			}
			Transaction T = new Transaction(doc, "Установить значение АВС");
			T.Start();
			SetSOLMERENMain setSOLMEREN = new SetSOLMERENMain();
			string[] allRebarId = retStr.Split('\n');

			foreach (var rebarId in allRebarId)
			{
				try
				{
					if (String.IsNullOrEmpty(rebarId))
					{
						continue;
					}
					ElementId elemIdFABC = new ElementId(Convert.ToInt32(rebarId));
					setSOLMEREN.setSOLMERENWithoutTransaction(doc.GetElement(elemIdFABC), string.Empty, string.Empty);
					if (NavigatorForm.formCreate)
					{
						SetToStructure(new List<ElementId>() {elemIdFABC}, string.Empty);
					}
				}
				catch (Exception ex)
				{
					// Any failure, such as a line that is not an integer, rolls back every change
					// made so far and stops, so either all listed rebars are cleared or none are.
					T.RollBack();
					return;
				}
			}

			T.Commit();
		}

	}

}
