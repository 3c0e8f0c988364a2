/*
 * Runs a Revit command that lets the user pick an element and attaches SOLMEREN data to it through
 * the SetSOLMERENMain helpers. It first redirects certain elements to the one that should carry
 * the data: rebar goes to its host, and multistory stairs go to their standard stairs. It then
 * ensures the shared parameter is bound, obtains the input and output strings, and writes them in
 * a transaction. The data storage is written only if that transaction commits. The selection is
 * then set to the element plus any related rebar, and the static events notify an open navigator
 * form. The class also declares native connector imports, a status-bar helper and two wall-opening
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PropSOLMEREN : IExternalCommand
    {
        public static bool is21;

        /// <summary>
        /// Entry points of the native connector library; each returns a bool and hands back a
        /// pointer to its output through the out parameter.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool DELETE_ITEM_FROM_ES_BY_ID(
            [MarshalAs(UnmanagedType.LPWStr)] string InputIDs,
            [MarshalAs(UnmanagedType.LPWStr)] string xml,
            [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputXML, bool a);

        [DllImport("solmeren_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool SET_LINK_BY_PARENT_ID(
            [MarshalAs(UnmanagedType.LPWStr)] string InputIDs,
            [MarshalAs(UnmanagedType.LPWStr)] string ID,
            [MarshalAs(UnmanagedType.LPWStr)] string xml,
            [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputXM);


        /// <summary>
        /// Win32 imports used only by SetStatusText to locate a child window and change its text.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(
            IntPtr hwndParent,
            IntPtr hwndChildAfter,
            string lpszClass,
            string lpszWindow);

        /// <summary>
        /// Finds the first child of the given window whose class is the common-control status bar
        /// and whose title is empty, and sets its text; if none is found, nothing happens.
        /// </summary>
        public static void SetStatusText(IntPtr mainWindow, string text)
        {
            var windowEx = FindWindowEx(mainWindow, IntPtr.Zero, "msctls_statusbar32", "");
            if (windowEx != IntPtr.Zero) SetWindowText(windowEx, text);
        }

        public delegate void
            ForStructure(List<ElementId> list, string valueSOLMEREN, Document doc);

        /// <summary>
        /// Raised at the end of Execute together with onCount, with the element id, the input
        /// string and the document, when the navigator form exists.
        /// </summary>
        public static event ForStructure SetToStructure;

        public delegate void MethodContainer(List<ElementId> list, Document doc);

        public static event MethodContainer onCount;

        public bool versionIs21 { get; set; }

        public Result Execute(
            ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var setSOLMERENMain = new SetSOLMERENMain();
            var uiApplication = commandData.Application;
            var uiDocument = uiApplication.ActiveUIDocument;
            var document = uiDocument.Document;
            var element = setSOLMERENMain.SelectElement(uiApplication);
            try
            {
                Definition definition = null;
                InstanceBinding newBinding = null;
                var input = string.Empty;
                var output = string.Empty;
                // A null selection ends the command as Cancelled before anything is changed.
                if (element == null)
                    return Result.Cancelled;

                var builtInCategory = SetSOLMERENMain.GetBuiltInCategory(element.Category);

                // Categories not accepted by CategoriesSOLMEREN are refused with a message, and
                // the model is left untouched.
                if (!CategoriesSOLMEREN.IsCategorySOLMEREN(builtInCategory))
                {
                    MessageBox.Show("Свойсто АВС не может быть назначено категории " +
                        element.Category.Name, "SOLMEREN");
                    return Result.Cancelled;
                }

                // Stacked walls are handled by their own routine; only when it reports success
                // does the command select the wall and stop, otherwise it continues along the
                // general path.
                if (element.Category.Name == "Составные стены")
                    if (SetSOLMERENMain.SOLMERENWallStacked(commandData, element))
                    {
                        uiDocument.Selection.SetElementIds(new List<ElementId>
                        {
                            element.Id
                        });
                        return Result.Succeeded;
                    }

                // Rebar and fabric reinforcement are replaced by their host element when one is
                // found, so the data lands on the host.
                if (builtInCategory == BuiltInCategory.OST_FabricReinforcement || builtInCategory == BuiltInCategory.OST_Rebar)
                {
                    var hostRebar = SOLMEREN.Class1.GetHostRebar(element);
                    if (hostRebar != null)
                        element = hostRebar;
                }

                // Elements of this category are cast to MultistoryStairs and replaced by their
                // standard stairs element, which then receives the data.
                if ((long)builtInCategory == -2000980L)
                {
                    var id = (element as MultistoryStairs).StandardStairsId;
                    element = document.GetElement(id);
                }

                // The parameter is created and bound only when the element lacks it and its
                // category accepts bound parameters; a null definition or an uncommitted binding
                // transaction cancels the command.
                if (!Class1.HasParameter(element) && element.Category.AllowsBoundParameters)
                {
                    definition = setSOLMERENMain.InsertPropertySOLMEREN(element, commandData, out newBinding);
                    if (definition == null)
                        return Result.Cancelled;
                    var transactionStatus = setSOLMERENMain
                        .InsertParametrSOLMERENTransaction(definition, newBinding, document);
                    if (TransactionStatus.Committed != transactionStatus)
                    {
                        MessageBox.Show("Свойсто АВС не может быть назначено категории " +
                            element.Category.Name, "SOLMEREN");
                        return Result.Cancelled;
                    }
                }

                input = setSOLMERENMain.GetSOLMERENStringForInsert(element, commandData, out output,
                    out var cost_edit);
                // Either string being null (for example, a dismissed dialog) cancels before any
                // write.
                if (input == null || output == null)
                    return Result.Cancelled;

                var idList = new List<ElementId>();
                idList.Add(element.Id);
                // For categories that contain fabric, and for reinforcement itself, the associated
                // rebar ids are added so the final selection covers them too.
                if (CategoriesSOLMEREN.IsCategoryContainFabric(builtInCategory) ||
                    builtInCategory == BuiltInCategory.OST_FabricReinforcement || builtInCategory == BuiltInCategory.OST_Rebar)
                {
                    var list = Class1.GetRebarList(element).ToList();
                    idList.AddRange(list);
                }

                // An input of "-1" only updates the selection and writes nothing.
                if (input == "-1")
                {
                    uiDocument.Selection.SetElementIds(idList);
                    return Result.Succeeded;
                }

                // Data storage is updated only after the main write commits, so the two never
                // diverge on a failed transaction.
                if (setSOLMERENMain.setSOLMERENTransaction(element, input, output) ==
                    TransactionStatus.Committed)
                    setSOLMERENMain.setSOLMERENOnlyDataStorageForCategory(element, output);

                uiDocument.Selection.SetElementIds(idList);

                // If the element carries the parameter with this fixed GUID, it is reset to 0 in
                // its own transaction before the navigator events are raised.
                var guid = new Guid("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
                var parameter = element.get_Parameter(guid);
                if (parameter != null)
                {
                    using (var transaction = new Transaction(document, "Удаление стоимости"))
                    {
                        transaction.Start();
                        parameter.Set(0);
                        transaction.Commit();
                    }

                    if (NavigatorForm.formCreate)
                    {
                        var elementIdList = new List<ElementId> {element.Id};
                        SetToStructure(elementIdList, input, document);
                        onCount(elementIdList, document);
                    }
                }

                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                MessageBox.Show("Свойсто АВС не может быть назначено категории " + element
                    .Category.Name, "SOLMEREN");
                return Result.Cancelled;
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }
        }

        /// <summary>
        /// Counts family instances whose host id equals the wall's id by scanning every
        /// FamilyInstance in the document. When there are any, it deletes them, regenerates and
        /// reads the wall's computed area and volume before and after, all inside a transaction
        /// that is then rolled back so the model stays unchanged.
        /// </summary>
        public static int CalWallOpenings(Element wall)
        {
            var document = wall.Document;
            var collector = new global::Autodesk.Revit.DB.FilteredElementCollector(document)
                .OfClass(typeof(FamilyInstance));
            var idList = new List<ElementId>();
            foreach (FamilyInstance familyInstance in collector)
                if (familyInstance.get_Parameter(BuiltInParameter.HOST_ID_PARAM).AsElementId().IntegerValue
                    .Equals(wall.Id.IntegerValue)) idList.Add(familyInstance.Id);

            if (0 < idList.Count)
            {
                var transaction = new Transaction(document);
                var areaBefore = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                var volumeBefore = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
                transaction.Start("Временное удаление");
                document.Delete(idList);
                document.Regenerate();
                var areaAfter = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                var volumeAfter = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();
                var failureHandlingOptions = transaction.GetFailureHandlingOptions();
                // Clearing failures after rollback keeps warnings raised by the temporary deletion
                // from reaching the user.
                transaction.SetFailureHandlingOptions(failureHandlingOptions.SetClearAfterRollback(true));
                transaction.RollBack();
            }

            return idList.Count;
        }

        /// <summary>
        /// Counts inserts through FindInserts, including rectangular openings, shadows, embedded
        /// walls and shared embedded inserts; the element must be a FaceWall or a Wall.
        /// </summary>
        public static int CountOpenings(Element wall)
        {
            if (wall is FaceWall faceWall)
                return faceWall.FindInserts(true, true, true, true).Count();
            return (wall as global::Autodesk.Revit.DB.Wall).FindInserts(true, true, true, true)
                .Count();
        }
    }
}
