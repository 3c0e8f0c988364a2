using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using VCRevitRibbonUtil;
using System.Security.Policy;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Schema = Autodesk.Revit.DB.ExtensibleStorage.Schema;
using System.Windows.Media.Animation;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Mechanical;
using SOLMEREN;
using System.Windows.Forms;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Properties = PropSOLMEREN.Properties;

namespace SOLMEREN
{
    /// <summary>
    /// Revit add-in entry point: OnStartup records the host version, builds the ribbon tab with its
    /// panels, pulldowns and command buttons, and hooks a one-shot Idling handler that captures the
    /// active document into a static field.
    /// </summary>
    public class Revit_SOLMEREN : IExternalApplication
    {
        /// <summary>
        /// Holds the host's VersionName, assigned in OnStartup. It is passed to
        /// VersionRevit.SetVersion and parsed for the is21 flag.
        /// </summary>
        public string version { get; set; }

        public SelectionChangedWatcher selectionChangedWatcher;
        /// <summary>
        /// Static copy of the controlled application, kept so that OnIdling can unsubscribe itself
        /// from Idling after its first call.
        /// </summary>
        public static UIControlledApplication _cachedUiCtrApp;
        /// <summary>
        /// Static handle to the active document. It is filled by OnIdling on the first idle tick
        /// only when a document is open then; nothing in this class updates it after that.
        /// </summary>
        public static Document doc;
        /// <summary>
        /// Set from the Idling sender; it is read only inside OnIdling.
        /// </summary>
        private UIApplication uiapp;

        public Result OnStartup(UIControlledApplication application)
        {
            bool isEstimateRibbon = false;
  
            isEstimateRibbon = true;

            string PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // VersionName is read before any ribbon work because both VersionRevit and the is21
            // flag below depend on it.
            version = application.ControlledApplication.VersionName;
            VersionRevit.SetVersion(version);

            _cachedUiCtrApp = application;

            // The digits from the version name are converted to an int and compared with 2020. For
            // example, a result of 2021 sets is21 to true, and 2020 or lower sets it to false.
            // This runs outside the try block, so a non-numeric result makes Convert.ToInt32 throw
            // out of OnStartup instead of returning Cancelled.
            if (Convert.ToInt32(Class1.Only_Digital(version)) > 2020) PropSOLMEREN.is21 = true;
            else PropSOLMEREN.is21 = false;


            try
            {
                // Subscribed before any ribbon calls, so the handler stays attached even if
                // building the ribbon throws and startup returns Cancelled. Revit raises Idling
                // when it has no other work, so the handler's first run comes after startup has
                // finished.
                _cachedUiCtrApp.Idling += OnIdling;
                // The ribbon helper wraps the controlled application. Tab, Panel and
                // CreatePullDownButton take the visible caption text plus a string id.
                var ribbon = VCRevitRibbonUtil.Ribbon.GetApplicationRibbon(application);
                var tab = ribbon.Tab("Сметная система АВС");



                if (isEstimateRibbon)
                {
                    // Each pulldown is configured inside its action callback. The callback sets
                    // the pulldown's own icons and then adds one button per external command type
                    // T through CreateButton<T>(id, caption, optional setup). Within this branch
                    // every id string is distinct, including the nested button ids.
                    var tech = tab.Panel("Технология");

                    // The first group covers assigning, duplicating, removing and marking the
                    // estimate property on elements.
                    tech.CreatePullDownButton(id: "1", text: "Сметное свойство",
                    action: (pdb) =>
                    {
                        pdb
                        .SetLargeImage(Properties.Resources.KB)
                        .SetSmallImage(Properties.Resources.KB);
                        pdb.CreateButton<PropSOLMEREN>("1100", "Назначить\nсметное свойство", b => b.SetLargeImage(Properties.Resources.Link1));
                        pdb.CreateButton<CopyProperty>("2100", "Дублировать сметное свойство", b => b.SetLargeImage(Properties.Resources.Fast_Clone));
                        pdb.CreateButton<CleaningProperty>("3100", "Удалить сметное свойство", b => b.SetLargeImage(Properties.Resources.Clean1));
                        pdb.CreateButton<LikeSetSOLMEREN>("4100", "Отметить как назначенные", b => b.SetLargeImage(Properties.Resources.Не_требует_осмечивания_32х321));
                    });

                    // The structure panel groups commands that write, read, clear and remove
                    // entries of the estimate structure.
                    var estimateStructure = tab.Panel("Структуризация");

                    estimateStructure.CreatePullDownButton(id: "2", text: "Сметная структура",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.Add_icon)
                            .SetSmallImage(Properties.Resources.Add_icon);
                            pdb.CreateButton<CommandWriteSettings>("20", "Назначить раздел", b => b.SetLargeImage(Properties.Resources.назначить_раздел));
                            pdb.CreateButton<CommandReadSettings>("21", "Показать структуру", b => b.SetLargeImage(Properties.Resources.Показать_структуру));
                            pdb.CreateButton<DeleteStructure>("22", "Очистить структуру ", b => b.SetLargeImage(Properties.Resources.Clean1));
                            pdb.CreateButton<RemoveElement>("23", "Удалить элемент ", b => b.SetLargeImage(Properties.Resources.Clean1));
                        });


                    var visual = tab.Panel("Визуализация");

                    visual.CreatePullDownButton(id: "3", text: "Скрыть готовые",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.invisible)
                            .SetSmallImage(Properties.Resources.invisible);
                            // These two buttons are added in one chained expression. The IsVisible
                            // = false assignment applies to the object returned by the last
                            // CreateButton call, not to each button on its own.
                            pdb.CreateButton<WithoutSOLMEREN>("30", "Со сметным свойством")
                                .CreateButton<HideSmetElements>("31", "Отнесенные к сметной структуре")
                                .IsVisible = false;
                        });

                    // Counterpart to the hide pulldown above: ViewElements and ViewAllElements
                    // restore visibility.
                    visual.CreatePullDownButton(id: "4", text: "Показать элементы",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.visible)
                            .SetSmallImage(Properties.Resources.visible);

                            pdb.CreateButton<ViewElements>("40", "Скрытые АВС");
                            pdb.CreateButton<ViewAllElements>("41", "Все элементы");
                        });


                    // The import/export panel holds three pulldowns: data export, exchange of
                    // properties and structure, and cost import/clearing.
                    var exchange = tab.Panel("Импорт/Экспорт");


                    // The caption contains an explicit "\n", so the button label is drawn on two
                    // lines. The same applies to other captions in this method that contain "\n".
                    exchange.CreatePullDownButton(id: "5", text: "Экспорт \nданных в Рекомпозитор",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.recomposer_new_32)
                            .SetSmallImage(Properties.Resources.recomposer_new_32);

                            // The two export commands split elements by whether or not they carry
                            // the estimate property.
                            pdb.CreateButton<ExportAlias>("50", "Со сметным свойством");
                            pdb.CreateButton<LoadAllElementsParametersXML_All>("51", "Без сметного свойства");
                        });

                    exchange.CreatePullDownButton(id: "6", text: "Обмен данными",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.обмен_данными)
                            .SetSmallImage(Properties.Resources.обмен_данными);

                            pdb.CreateButton<WriteTypesFile>("60", "Экспорт сметных свойств", b => b.SetLargeImage(Properties.Resources.if_BT_database_export_905551));
                            pdb.CreateButton<SetSOLMERENFromFile>("61", "Импорт сметных свойств", b => b.SetLargeImage(Properties.Resources.if_BT_database_import_905550));
                            pdb.CreateButton<ExportSmetStructure>("62", "Экспорт сметной структуры", b => b.SetLargeImage(Properties.Resources.if_BT_database_export_905551));
                            pdb.CreateButton<ImportSmetStructure>("63", "Импорт сметной структуры", b => b.SetLargeImage(Properties.Resources.if_BT_database_import_905550));
                        });
                    // Pulldown id "15" lives under the exchange panel, and its buttons use the ids
                    // "151" and "152".
                    exchange.CreatePullDownButton(id: "15", text: "Импорт стоимости",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.Prop)
                            .SetSmallImage(Properties.Resources.Prop);

                            pdb.CreateButton<CostExecute>("151", "Импорт сметной стоимости элементов", b => b.SetLargeImage(Properties.Resources.Add2));
                            pdb.CreateButton<CostClearExecute>("152", " Очистка сметной стоимости", b => b.SetLargeImage(Properties.Resources.Add_v2));
                        });
                    // The audit panel mixes plain buttons (ids "7", "8", "9") with the search
                    // pulldown below.
                    var audit = tab.Panel("Аудит");

                    audit.CreateButton<NavigatorElements>("7", "Cтруктура\nпроекта", b => b.SetLargeImage(Properties.Resources.grey_new_seo2_31_32));
                    audit.CreateButton<LoadAllElementsParametersXML>("8", "Экспортировать еLod", b => b.SetLargeImage(Properties.Resources.LOD_32));
                    audit.CreateButton<SeedataStorage>("9", "Посмотреть\nданные", b => b.SetLargeImage(Properties.Resources.seeData));

                    // Each search button is bound to its own command type, one for each kind of
                    // identifier: element, type, shape, host element and IFC GUID.
                    var code = audit.CreatePullDownButton(id: "10", text: "Поиск",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.Duplicate);

                            pdb.CreateButton<FindElementExecute>("100", "Код элемента", b => b.SetLargeImage(Properties.Resources.IDElem2));
                            pdb.CreateButton<FindTypeExecute>("101", "Код типа", b => b.SetLargeImage(Properties.Resources.ID_Type));
                            pdb.CreateButton<FindShapeExecute>("102", "Код формы", b => b.SetLargeImage(Properties.Resources.ID_Shape));
                            pdb.CreateButton<FindHostExecute>("103", "Код родительского элемента", b => b.SetLargeImage(Properties.Resources.ID_Host));
                            pdb.CreateButton<FindIFCGuidExecute>("104", "IFC GUID", b => b.SetLargeImage(Properties.Resources.ID_Element));

                        });



                    // The panel is named after the plugin assembly version taken from
                    // PluginVersion, not after a fixed caption.
                    var settings = tab.Panel(PluginVersion);

                    var settingsPulldown = settings.CreatePullDownButton(id: "11",
                        text: "Настройки",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.setting);

                            // These buttons launch Settings and UserParams, which change the
                            // stored paths to the estimate system and to the user parameters file.
                            pdb.CreateButton<Settings>("110", "Изменить путь к сметной системе АВС");
                            pdb.CreateButton<UserParams>("111", "Изменить путь к файлу с\nпользовательскими параметрами");

                        });

                    // The help panel holds three standalone buttons and no pulldowns.
                    var help = tab.Panel("Справка");

                    help.CreateButton<Help>("12", "Справка", b => b.SetLargeImage(Properties.Resources.HELP));

                    help.CreateButton<LinkSOLMEREN>("13", "Продукты АВС", b => b.SetLargeImage(Properties.Resources.LinkSOLMEREN));

                    help.CreateButton<ToYouTube>("14", "Канал АВС", b => b.SetLargeImage(Properties.Resources.YouTube));
                }
                else
                {
                    var visualSOLMEREN = tab.Panel("Визуализация");

                    visualSOLMEREN.CreatePullDownButton(id: "21", text: "Скрыть готовые",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.invisible)
                            .SetSmallImage(Properties.Resources.invisible);

                            pdb.CreateButton<WithoutSOLMEREN>("4", "Со сметным свойством");
                            pdb.CreateButton<HideSmetElements>("18", "Отнесенные к сметной структуре");
                            pdb.CreateButton<HideWBS>("61", "С кодом вида работ");
                        });

                    visualSOLMEREN.CreatePullDownButton(id: "20", text: "Показать элементы",
                    action: (pdb) =>
                    {
                        pdb
                        .SetLargeImage(Properties.Resources.visible)
                        .SetSmallImage(Properties.Resources.visible);

                        pdb.CreateButton<ViewElements>("36", "Скрытые АВС");
                        pdb.CreateButton<ViewAllElements>("37", "Все элементы");
                    });


                    var volumes = tab.Panel("Объемы");
                    volumes.CreatePullDownButton(id: "54", text: "Коды видов работ",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.test4)
                            .SetSmallImage(Properties.Resources.test4);

                            pdb.CreateButton<AddWBS>("55", "Назначить виды работ", b => b.SetLargeImage(Properties.Resources.Copy2));
                            pdb.CreateButton<DuplicateWB>("56", "Дублировать виды работ", b => b.SetLargeImage(Properties.Resources.Copy));

                            pdb.CreateButton<DeleteWBS>("57", "Удалить виды работ", b => b.SetLargeImage(Properties.Resources.IdElem));
                        });
                    volumes.CreatePullDownButton(id: "58", text: "Ведомость объемов",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.test2)
                            .SetSmallImage(Properties.Resources.test2);

                            pdb.CreateButton<Export>("59", "Экспорт во внешний файл");
                            pdb.CreateButton<ViewAllElements>("60", "Разместить на лист");
                        });

                    var audit = tab.Panel("Аудит");

                    audit.CreateButton<NavigatorElements>("17", "Cтруктура\nпроекта", b => b.SetLargeImage(Properties.Resources.grey_new_seo2_31_32));
                    audit.CreateButton<LoadAllElementsParametersXML>("24", "Расчёт LOD", b => b.SetLargeImage(Properties.Resources.LOD_32));
                    audit.CreateButton<SeedataStorage>("15", "Посмотреть\nданные", b => b.SetLargeImage(Properties.Resources.seeData));

                    var findSOLMEREN = audit.CreatePullDownButton(id: "30", text: "Поиск",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.Duplicate);

                            pdb.CreateButton<FindElementExecute>("49", "Код элемента", b => b.SetLargeImage(Properties.Resources.ID_Element));
                            pdb.CreateButton<FindTypeExecute>("50", "Код типа", b => b.SetLargeImage(Properties.Resources.ID_Type));
                            pdb.CreateButton<FindShapeExecute>("51", "Код формы", b => b.SetLargeImage(Properties.Resources.ID_Shape));
                            pdb.CreateButton<FindHostExecute>("52", "Код родительского элемента", b => b.SetLargeImage(Properties.Resources.ID_Host));

                        });



                    var settingsSOLMEREN = tab.Panel(PluginVersion);

                    var settingsPulldownSOLMEREN = settingsSOLMEREN.CreatePullDownButton(id: "27",
                        text: "Настройки",
                        action: (pdb) =>
                        {
                            pdb
                            .SetLargeImage(Properties.Resources.setting);

                            pdb.CreateButton<Settings>("28", "Изменить путь к сметной системе АВС");
                            pdb.CreateButton<UserParams>("53", "Изменить путь к файлу с\nпользовательскими параметрами");

                        });

                    var helpSOLMEREN = tab.Panel("Справка");

                    helpSOLMEREN.CreateButton<Help>("48", "Справка", b => b.SetLargeImage(Properties.Resources.HELP));

                    helpSOLMEREN.CreateButton<LinkSOLMEREN>("46", "Продукты АВС", b => b.SetLargeImage(Properties.Resources.LinkSOLMEREN));

                    helpSOLMEREN.CreateButton<ToYouTube>("47", "Канал АВС", b => b.SetLargeImage(Properties.Resources.YouTube));
                }
            }
            catch (Exception)
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// One-shot handler that captures the active document once Revit has become idle, which is
        /// after startup has finished.
        /// </summary>
        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // It unsubscribes first, so the body runs only once for the whole session, even when
            // the later checks find no document.
            _cachedUiCtrApp.Idling -= OnIdling;
            // Revit passes the UIApplication as the Idling sender. Using "as" gives null for any
            // other sender type instead of throwing.
            uiapp = sender as UIApplication;
            // Both checks are needed: when no project is open, ActiveUIDocument is null, and doc
            // keeps its previous value, which may still be null.
            if (uiapp != null && uiapp.ActiveUIDocument != null)
            {
                doc = uiapp.ActiveUIDocument.Document;
            }
        }

        /// <summary>
        /// Returns Succeeded after detaching AppDialogShowing from DialogBoxShowing.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            application.DialogBoxShowing -= AppDialogShowing;
            return Result.Succeeded;
        }

        /// <summary>
        /// Shows an OK/Cancel TaskDialog each time this handler runs.
        /// </summary>
        private void AppDialogShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs args)
        {
            string msg = "A revit dialogo will be opened.\n";
            msg += "if you dont want to open, please press cancel button";
            TaskDialog dlg = new TaskDialog("revit");
            dlg.MainContent = msg;
            TaskDialogCommonButtons buttons = TaskDialogCommonButtons.Cancel | TaskDialogCommonButtons.Ok;
            dlg.CommonButtons = buttons;
            TaskDialogResult result = dlg.Show();
            // When the user picks anything other than Cancel, OverrideResult(0) is called on the
            // event args. This gives Revit a result code so that it can dismiss the intercepted
            // dialog without showing it. When the user picks Cancel, nothing is overridden.
            if (TaskDialogResult.Cancel != result)
            {
                args.OverrideResult(0);
            };
        }

    }

    /// <summary>
    /// Data holder with public fields and no behavior. It pairs a Revit Parameter with a parameter
    /// group, given both as the BuiltInParameterGroup enum and as a string, plus an integer index.
    /// </summary>
    public class FullParameterElement
    {
        public Autodesk.Revit.DB.Parameter p;
        public BuiltInParameterGroup GroupParameter;
        public string GroupParameterS;
        /// <summary>
        /// Integer index stored alongside the parameter; it is not read or set anywhere in this
        /// class.
        /// </summary>
        public int IndexArray;
    };

    /// <summary>
    /// Data holder with public fields: an integer index, two doubles named begin and end, and a
    /// HasRange flag. No code here links the flag to the two bounds.
    /// </summary>
    public class IndexText
    {
        public int index;
        public double begin;
        public double end;
        public bool HasRange;
    }


}
