/*
 * Converts an element's stored SOLMEREN keys into a new key format by passing collected element
 * data through the native SOLMEREN_TRANSLATE_PARAM function. Each entry point reads the keys (from
 * the element's SOLMEREN parameter or from the caller), splits them on '?', and checks with
 * IsMultiLayers whether the element is a multilayer construction. Multilayer keys carry a layer id
 * between '#' marks, and each such layer is collected on its own through CollectorParameter. The
 * GetNewValue*, GetNewValueForString* and GetNewValueForm* helpers build the request text as
 * "collected data\n?old key" and load the native library from the assembly's folder. They reshape
 * the reply and return null on any failure. Callers treat null as a failed knowledge-base query.
 * The three-argument SetSOLMERENNewFormat and GetStringNewFormat ask the user whether to continue;
 * a Yes answer returns null and a No answer returns "-1".
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static SOLMEREN.Class1;

namespace SOLMEREN
{
    /// <summary>
    /// All members are static and share no state apart from what the called helpers keep in the
    /// element.
    /// </summary>
    class ToNewFormat
    {
        /// <summary>
        /// The native call takes the library folder and the request text, and returns the
        /// translated text through an unmanaged pointer that is read with Marshal.PtrToStringAuto.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool SOLMEREN_TRANSLATE_PARAM([MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string InputParam, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP);
        /// <summary>
        /// Установить формат нового ключа
        /// </summary>
        /// <param name="cData">Приложение</param>
        /// <param name="elemPick">Выбранный элемент</param>
        /// <returns>Строка Замена старого ключа на новый формат</returns>
        public static string SetNewFormat(ExternalCommandData cData, Element elemPick)
        {
            // Builds a preview of the new keys from the element's stored SOLMEREN parameter with
            // the GetNewValueForm helpers. In the multilayer case it also empties the stored
            // SOLMEREN data before the keys are translated.
            Document doc = cData.Application.ActiveUIDocument.Document;
            IList<CompoundStructureLayer> listLayer;
            // listLayer is filled with the compound structure layers and is searched below to find
            // the width of each layer id.
            bool isMulty = SetSOLMERENMain.IsMultiLayers(doc, elemPick, out listLayer);
            string vall = string.Empty;
            string dataStorage = string.Empty;
            Parameter p = Class1.GetParameterSOLMEREN(elemPick);
            if (p != null && !string.IsNullOrEmpty(p.AsString()))
            {
                dataStorage = p.AsString();
            }

            if (isMulty)
            {
                SOLMERENForDataStorage solmerenForDataStorage = new SOLMERENForDataStorage();
                // The stored data is emptied in its own committed transaction before any layer is
                // translated, so helpers that append to the stored text start from nothing.
                using (Transaction t = new Transaction(doc, "Смена формата"))
                {
                    t.Start();
                    solmerenForDataStorage.StoreSOLMEREN(elemPick, string.Empty);
                    t.Commit();
                }

                // Keys are separated by '?', so "k1?k2" gives two keys; an empty parameter gives
                // one empty piece, which is skipped.
                string[] arr = dataStorage.Split('?');
                if (arr.Count() != 0)
                {
                    foreach (string val in arr)
                    {
                        string width = string.Empty;
                        if (!string.IsNullOrEmpty(val))
                        {
                            //ключ многослойная конструкция
                            if (val.IndexOf("*#") != -1)
                            {
                                // For a key such as "abc*#12#@", start points at "*#", newVal is
                                // "12#@" and strLayerId is "12".
                                int start = val.IndexOf("*#");
                                string newVal = val.Substring(start + 2);
                                string strLayerId = newVal.Substring(0, newVal.IndexOf("#"));
                                int layerId = (int)Convert.ToInt64(strLayerId);
                                ElementId layerID = new ElementId(layerId);
                                CompoundStructureLayer csLayer = null;
                                // If no layer matches, width stays empty and csLayer stays null,
                                // and both are still passed on to CollectorParameter.
                                foreach (CompoundStructureLayer cl in listLayer)
                                {
                                    if (cl.LayerId == layerId)
                                    {
                                        width = cl.Width.ToString();
                                        csLayer = cl;
                                    }
                                }

                                string inf = CollectorParameter(cData, elemPick, csLayer, layerID, width);
                                // The multilayer results are joined with "\n" and no leading
                                // newline.
                                if (string.IsNullOrEmpty(vall))
                                {
                                    vall += GetNewValueForm(cData, elemPick, val, inf, strLayerId);
                                }
                                else
                                {
                                    vall = vall + "\n" + GetNewValueForm(cData, elemPick, val, inf, strLayerId);
                                }
                            }
                            //ключ однослойная конструкция
                            else
                            {
                                string inf = CollectorParameter(cData, elemPick, true);
                                if (string.IsNullOrEmpty(vall))
                                {
                                    vall += GetNewValueForm(cData, elemPick, val, inf);
                                }
                                else
                                {
                                    vall = vall + "\n" + GetNewValueForm(cData, elemPick, val, inf);
                                }
                            }
                        }
                    }
                }
            }
            //Составная конструкция или ключ не многослойный
            else if (!isMulty)
            {
                // Without layers, each key is collected without layer data and the results are
                // joined with a leading "\n", even the first one.
                string[] arr = dataStorage.Split('?');
                int count = arr.Count();
                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!string.IsNullOrEmpty(arr[i]))
                        {
                            string inf = CollectorParameter(cData, elemPick, false);
                            string value = GetNewValueForm(cData, elemPick, arr[i], inf);
                            if (value != null)
                            {
                                vall = vall + "\n" + value;

                            }
                            else
                            {
                                // One failed translation abandons all keys and returns null.
                                return null;
                            }
                        }
                    }
                }
            }

            return vall;

        }

        public static string SetSOLMERENNewFormat(ExternalCommandData cData, Element elemPick)
        {
            InstanceBinding instBind = null;
            SetSOLMERENMain setSOLMEREN = new SetSOLMERENMain();

            // If the element lacks the shared parameter with this GUID, the parameter is created
            // and bound in its own transaction first.
            Guid id = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            if (elemPick.get_Parameter(id) == null)
            {
                //Insert new Parameter
                var definition = setSOLMEREN.InsertPropertySOLMEREN(elemPick, cData, out instBind);
                setSOLMEREN.InsertParametrSOLMERENTransaction(definition, instBind, elemPick.Document);
            }


            Document doc = cData.Application.ActiveUIDocument.Document;
            IList<CompoundStructureLayer> listLayer;
            bool isMulty = SetSOLMERENMain.IsMultiLayers(doc, elemPick, out listLayer);


            string vall = string.Empty;
            string dataStorage = string.Empty;
            string dataStorageNew = string.Empty;
            Parameter p = Class1.GetParameterSOLMEREN(elemPick);
            if (p != null && !string.IsNullOrEmpty(p.AsString()))
            {
                dataStorage = p.AsString();
            }

            if (isMulty)
            {
                SOLMERENForDataStorage solmerenForDataStorage = new SOLMERENForDataStorage();
                // If emptying the stored data throws, the method returns null before any key is
                // translated.
                try
                {
                    using (Transaction t = new Transaction(doc, "Смена формата"))
                    {
                        t.Start();
                        solmerenForDataStorage.StoreSOLMEREN(elemPick, string.Empty);
                        t.Commit();
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                string[] arr = dataStorage.Split('?');
                if (arr.Count() != 0)
                {
                    foreach (string val in arr)
                    {
                        string width = string.Empty;
                        if (!string.IsNullOrEmpty(val))
                        {
                            //ключ многослойная конструкция
                            if (val.IndexOf('#') != -1)
                            {
                                // Here a layer key is found by the first single '#': for
                                // "abc#12#@" strLayerId is "12".
                                int start = val.IndexOf('#');
                                string newVal = val.Substring(start + 1);
                                string strLayerId = newVal.Substring(0, newVal.IndexOf("#"));
                                int layerId = (int)Convert.ToInt64(strLayerId);
                                ElementId layerID = new ElementId(layerId);
                                CompoundStructureLayer csLayer = null;
                                foreach (CompoundStructureLayer cl in listLayer)
                                {
                                    if (cl.LayerId == layerId)
                                    {
                                        width = cl.Width.ToString();
                                        csLayer = cl;
                                    }
                                }

                                string inf = CollectorParameter(cData, elemPick, csLayer, layerID, width);
                                // Each layer adds a line of the form "\nCлой 12=<new key>". A null
                                // from GetNewValue adds nothing after the "=", and dataStorageNew
                                // holds only the last layer's storage text.
                                vall += "\nCлой " + strLayerId + "=" + GetNewValue(cData, elemPick, val, inf, strLayerId, out dataStorageNew);
                            }
                            //ключ однослойная конструкция
                            else
                            {
                                string inf = CollectorParameter(cData, elemPick, true);
                                // A single-layer key inside a multilayer element is collected with
                                // the multilayer flag set to true.
                                vall = vall + "\n" + GetNewValue(cData, elemPick, val, inf, out dataStorageNew);
                            }
                        }
                    }
                }
            }
            //Составная конструкция или ключ не многослойный
            else if (!isMulty)
            {
                // A null result abandons the whole conversion and returns null, as in
                // SetNewFormat.
                string[] arr = dataStorage.Split('?');
                int count = arr.Count();
                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!string.IsNullOrEmpty(arr[i]))
                        {
                            string inf = CollectorParameter(cData, elemPick, false);
                            string value = GetNewValue(cData, elemPick, arr[i], inf, out dataStorageNew);
                            if (value != null)
                            {
                                vall = vall + "\n" + value;

                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            // Nothing is written to the SOLMEREN parameter here. The result is the joined key
            // text, and it begins with "\n" when any key was added.
            return vall;

        }

        public static string SetSOLMERENNewFormat(ExternalCommandData cData, Element elemPick, string vall)
        {
            // Converts the keys passed in vall and writes the result and the storage text to the
            // element through setSOLMERENTransaction; unlike the other entry points it reads no
            // SOLMEREN parameter.
            Guid id = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            Document doc = cData.Application.ActiveUIDocument.Document;
            IList<CompoundStructureLayer> listLayer;
            bool isMulty = SetSOLMERENMain.IsMultiLayers(doc, elemPick, out listLayer);
            string newKeys = string.Empty;
            string dataStorageNew = string.Empty;
            InstanceBinding instBind = null;
            SetSOLMERENMain setSOLMEREN = new SetSOLMERENMain();
            if (elemPick.get_Parameter(id) == null)
            {
                //Insert new Parameter
                var definition = setSOLMEREN.InsertPropertySOLMEREN(elemPick, cData, out instBind);
                setSOLMEREN.InsertParametrSOLMERENTransaction(definition, instBind, elemPick.Document);
            }

            if (isMulty)
            {
                SOLMERENForDataStorage solmerenForDataStorage = new SOLMERENForDataStorage();

                // The stored data is emptied before the loop, so the storage text collected below
                // is the only stored text for this element.
                using (Transaction t = new Transaction(doc, "Cмена формата"))
                {
                    t.Start();
                    solmerenForDataStorage.StoreSOLMEREN(elemPick, string.Empty);
                    t.Commit();
                }

                string[] arr = vall.Split('?');
                if (arr.Count() != 0)
                {
                    foreach (string val in arr)
                    {
                        string width = string.Empty;
                        if (!string.IsNullOrEmpty(val))
                        {
                            //ключ многослойная конструкция
                            if (val.IndexOf("*#") != -1)
                            {
                                // Layer keys here must contain "*#"; for "x*#5#@" the layer id is
                                // "5".
                                int start = val.IndexOf("*#");
                                string newVal = val.Substring(start + 2);
                                string strLayerId = newVal.Substring(0, newVal.IndexOf('#'));
                                int layerId = (int)Convert.ToInt64(strLayerId);
                                ElementId layerID = new ElementId(layerId);
                                CompoundStructureLayer csLayer = null;
                                foreach (CompoundStructureLayer cl in listLayer)
                                {
                                    if (cl.LayerId == layerId)
                                    {
                                        width = cl.Width.ToString();
                                        csLayer = cl;
                                    }
                                }

                                string inf = CollectorParameter(cData, elemPick, csLayer, layerID, width);
                                // storageNew already ends with the layer suffix, and each layer's
                                // text is added on its own line to dataStorageNew.
                                string newKey = GetNewValue(cData, elemPick, val, inf, strLayerId, out string storageNew);
                                dataStorageNew += "\n" + storageNew;
                                if (newKey == null)
                                {
                                    // Yes returns null and No returns "-1". Any other result falls
                                    // through and adds a layer line with an empty key.
                                    DialogResult result1 = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "SOLMEREN", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (result1 == DialogResult.Yes)
                                    {
                                        return null;
                                    }
                                    else if (result1 == DialogResult.No)
                                    {
                                        return "-1";
                                    }
                                }

                                // The result text has one "Cлой <id>=<key>" line per layer.
                                newKeys += "\n" + "Cлой " + strLayerId + "=" + newKey;
                            }
                            //ключ однослойная конструкция
                            else
                            {
                                string inf = CollectorParameter(cData, elemPick, true);
                                string newKey = GetNewValue(cData, elemPick, val, inf, out string storageNew);
                                dataStorageNew += "\n" + storageNew;
                                if (newKey == null)
                                {
                                    DialogResult result1 = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "SOLMEREN", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (result1 == DialogResult.Yes)
                                    {
                                        return null;
                                    }
                                    else if (result1 == DialogResult.No)
                                    {
                                        return "-1";
                                    }
                                }

                                newKeys = newKeys + "\n" + newKey;
                            }
                        }
                    }
                    // The keys and storage text are written only when the split produced at least
                    // one piece, which string.Split always does.
                    setSOLMEREN.setSOLMERENTransaction(elemPick, newKeys.Trim(), dataStorageNew.Trim());
                }
            }
            //Составная конструкция или ключ не многослойный
            else if (!isMulty)
            {
                string[] arr = vall.Split('?');
                int count = arr.Count();
                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!string.IsNullOrEmpty(arr[i]))
                        {
                            string inf = CollectorParameter(cData, elemPick, false);
                            // Each call replaces dataStorageNew, so the storage text written below
                            // comes from the last key only.
                            string value = GetNewValue(cData, elemPick, arr[i], inf, out dataStorageNew);
                            if (value != null)
                            {
                                newKeys = newKeys + "\n" + value;

                            }
                            else
                            {
                                DialogResult result1 = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "SOLMEREN", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                if (result1 == DialogResult.Yes)
                                {
                                    return null;
                                }
                                else if (result1 == DialogResult.No)
                                {
                                    return "-1";
                                }
                                // This is reached only if the dialog returns neither Yes nor No.
                                return null;
                            }
                        }
                    }
                    // newKeys starts as an empty string and is never set to null, so the write
                    // always runs once the loop finishes.
                    if (newKeys != null)
                    {
                        setSOLMEREN.setSOLMERENTransaction(elemPick, newKeys.Trim(), dataStorageNew);
                    }
                }
            }
            // Returns the joined keys with their leading "\n". The text passed to
            // setSOLMERENTransaction was trimmed, but this return value is not.
            return newKeys;

        }

        /// <summary>
        /// Translates the keys in vall without changing the model and returns the raw translated
        /// keys run together with no separator.
        /// </summary>
        public static string GetStringNewFormat(ExternalCommandData cData, Element elemPick, string vall)
        {
            Document doc = cData.Application.ActiveUIDocument.Document;
            IList<CompoundStructureLayer> listLayer;
            bool isMulty = SetSOLMERENMain.IsMultiLayers(doc, elemPick, out listLayer);

            string newKeys = string.Empty;
            if (isMulty)
            {
                string[] arr = vall.Split('?');
                if (arr.Count() != 0)
                {
                    foreach (string val in arr)
                    {
                        string width = string.Empty;
                        if (!string.IsNullOrEmpty(val))
                        {
                            //ключ многослойная конструкция
                            if (val.IndexOf('#') != -1)
                            {
                                // The layer id is read between the first two '#' marks, as in the
                                // two-argument SetSOLMERENNewFormat.
                                int start = val.IndexOf('#');
                                string newVal = val.Substring(start + 1);
                                string strLayerId = newVal.Substring(0, newVal.IndexOf('#'));
                                int layerId = (int)Convert.ToInt64(strLayerId);
                                ElementId layerID = new ElementId(layerId);
                                CompoundStructureLayer csLayer = null;
                                foreach (CompoundStructureLayer cl in listLayer)
                                {
                                    if (cl.LayerId == layerId)
                                    {
                                        width = cl.Width.ToString();
                                        csLayer = cl;
                                    }
                                }

                                string inf = CollectorParameter(cData, elemPick, csLayer, layerID, width);
                                // The layer variant returns the translation with "#<id>#@"
                                // appended, so each layer's text ends in its own marker.
                                string newKey = GetNewValueForString(cData, elemPick, val, inf, strLayerId);
                                if (newKey == null)
                                {
                                    DialogResult result1 = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "SOLMEREN", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (result1 == DialogResult.Yes)
                                    {
                                        return null;
                                    }
                                    else if (result1 == DialogResult.No)
                                    {
                                        return "-1";
                                    }
                                }
                                // After a failed translation the dialog's Yes or No exits the
                                // method, so a null here is only appended when the dialog returns
                                // neither answer.
                                newKeys += newKey;
                            }
                            //ключ однослойная конструкция
                            else
                            {
                                string inf = CollectorParameter(cData, elemPick, true);
                                string newKey = GetNewValueForString(cData, elemPick, val, inf);
                                if (newKey == null)
                                {
                                    DialogResult result1 = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "SOLMEREN", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    if (result1 == DialogResult.Yes)
                                    {
                                        return null;
                                    }
                                    else if (result1 == DialogResult.No)
                                    {
                                        return "-1";
                                    }
                                }
                                newKeys += newKey;
                            }
                        }
                    }
                }
            }
            //Составная конструкция или ключ не многослойный
            else if (!isMulty)
            {
                string[] arr = vall.Split('?');
                int count = arr.Count();
                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!string.IsNullOrEmpty(arr[i]))
                        {
                            // With no layers, every key is collected with the same element-level
                            // data.
                            string inf = CollectorParameter(cData, elemPick, false);
                            string value = GetNewValueForString(cData, elemPick, arr[i], inf);
                            if (value != null)
                            {
                                newKeys += value;

                            }
                            else
                            {
                                DialogResult result1 = MessageBox.Show("При работе с моделью возникла ошибка запроса в Базу знаний.Продолжить?", "SOLMEREN", System.Windows.Forms.MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                if (result1 == DialogResult.Yes)
                                {
                                    return null;
                                }
                                else if (result1 == DialogResult.No)
                                {
                                    return "-1";
                                }
                                return null;
                            }
                        }
                    }
                }
            }
            return newKeys;
        }


        /// <summary>
        /// Collects the element-level parameter text with the "высота" argument and removes every
        /// '*' from it, so the collected data cannot contain the '*' marker that the translated
        /// replies use.
        /// </summary>
        public static string CollectorParameter(ExternalCommandData cData, Element elemPick, bool isMulty)
        {
            return Class1.CollectParametersForSOLMEREN(cData, elemPick, isMulty, "высота", Class1.Action.set).Replace("*", "");
        }

        /// <summary>
        /// СБОР ПАРАМЕТРОВ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick"></param>
        /// <param name="cLayer"></param>
        /// <param name="layerId"></param>
        /// <param name="layerWidth"></param>
        /// <returns></returns>
        public static string CollectorParameter(ExternalCommandData cData, Element elemPick, CompoundStructureLayer cLayer, ElementId layerId, string layerWidth)
        {
            // Finds the material of the layer with the given id. It stays at id -1 when no layer
            // matches.
            ElementId materialId = new ElementId(-1);
            int valIdLayer = layerId.IntegerValue;
            IList<CompoundStructureLayer> listLayer;
            Document doc = elemPick.Document;
            SetSOLMERENMain.IsMultiLayers(doc, elemPick, out listLayer);
            foreach (CompoundStructureLayer cl in listLayer)
            {
                if (cl.LayerId == valIdLayer)
                {
                    materialId = cl.MaterialId;
                    break;
                }
            }
            // Collects the layer's parameters from the given layer and width, with every '*'
            // removed.
            string inf = Class1.CollectParametersForSOLMEREN_multy(cData, elemPick, cLayer, layerWidth, "высота", Class1.Action.set).Replace("*", "");
            StorageCollectedParameter storageCollectedParameter = new StorageCollectedParameter();
            // The collected-parameter storage on the element is emptied after each collection; if
            // that fails the transaction is rolled back and the collected text is still returned.
            Transaction tr = new Transaction(doc, "Очистить область хранения параметров");
            tr.Start();
            try
            {
                storageCollectedParameter.Set(elemPick, string.Empty);
                tr.Commit();
            }
            catch (Exception)
            {
                tr.RollBack();
            }
            return inf;
        }

        /// <summary>
        /// Получить новый ключ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick">Выбранный элемент</param>
        /// <param name="vall">Строка со старым ключом</param>
        /// <param name="inf">Данные по которым формируется ключ</param>
        /// <param name="dataStorageNew">ueue параметр новый ключ</param>
        /// <returns>New Key</returns>
        public static string GetNewValue(ExternalCommandData cData, Element elemPick, string vall, string inf, out string dataStorageNew)
        {
            // Translates one element-level key and also returns, through dataStorageNew, the text
            // to keep in storage; every failure path returns null.
            dataStorageNew = string.Empty;
            try
            {
                string val = string.Empty;
                // CodeBase is a URI, so GetDirectoryName gives something like "file:\C:\dir".
                // Substring(6) cuts off "file:\" so the native library gets a plain folder path.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                path += @"\";
                // The request is the collected data, then a line starting with "?" holding the old
                // key; this overload sends it with an extra leading "\n".
                string info = (inf + "\n?" + vall).Trim();
                try
                {
                    if (!SOLMEREN_TRANSLATE_PARAM(path, "\n" + info, out IntPtr OutputP))
                    {
                        return null;
                    }
                    val = Marshal.PtrToStringAuto(OutputP);
                    if (val == null)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                SOLMERENForDataStorage solmerenForDataStorage = new SOLMERENForDataStorage();
                string fullKey = val;
                // The new reply is appended to the text already stored for the element; if that
                // text is empty, the reply alone is kept.
                string resultStoryKey = solmerenForDataStorage.GetTextSOLMEREN(elemPick);
                if (!string.IsNullOrEmpty(resultStoryKey))
                {
                    dataStorageNew = resultStoryKey + "\n" + fullKey;
                }
                else
                {
                    dataStorageNew = fullKey;
                }

                // Which part of the reply becomes the key depends on its content: a
                // case-insensitive "обоснование", then "?С", then the text after the last '*'.
                if (val.ToLower().Contains("обоснование"))
                {
                    val = ABCKBConnector.GetMaterialTextPosition(val);
                }
                else if (val.Contains("?С"))
                {
                    // Takes everything after the first '*'; if there is none, IndexOf gives -1 and
                    // the whole reply is kept.
                    val = val.Substring(val.IndexOf("*") + 1);
                }
                else
                {
                    int finalKey = val.LastIndexOf("*");
                    if (finalKey != -1)
                    {
                        string newLine = val.Substring(finalKey + 1);
                        if (newLine.Contains("Таблица"))
                        {
                            int index = newLine.IndexOf("=");
                            if (index != -1)
                            {
                                // For a reply "a*b*Таблица 1=X" the new key is the old key, a
                                // newline and "X". A "Таблица" line without "=" leaves val as the
                                // whole reply.
                                val = vall + '\n' + newLine.Substring(index + 1);
                            }
                        }
                        else
                        {
                            val = newLine;
                        }
                    }
                }

                // An empty result empties the element's stored SOLMEREN data before returning
                // null.
                if (string.IsNullOrEmpty(val))
                {
                    solmerenForDataStorage.StoreSOLMEREN(elemPick, string.Empty);
                    return null;
                }
                return val;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Получить новый ключ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick">Выбранный элемент</param>
        /// <param name="vall">Строка со старым ключом</param>
        /// <param name="inf">Данные по которым формируется ключ</param>
        /// <param name="valStorage">ueue параметр новый ключ</param>
        /// <returns>New Key</returns>
        public static string GetNewValue(ExternalCommandData cData, Element elemPick, string vall, string inf, string numberLayer, out string valStorage)
        {
            // Layer variant: the storage text gets the layer marker "#<id>#@", and in the
            // "Таблица" case it keeps only the value after "=", without the old key in front.
            valStorage = string.Empty;

            try
            {
                string val = string.Empty;
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                path += @"\";
                string info = (inf + "\n?" + vall).Trim();
                try
                {
                    // This overload sends info without the extra leading newline that the
                    // element-level overload adds.
                    if (!SOLMEREN_TRANSLATE_PARAM(path, info, out IntPtr OutputP))
                    {
                        return null;
                    }
                    if (val == null)
                    {
                        return null;
                    }
                    val = Marshal.PtrToStringAuto(OutputP);
                }
                catch (Exception)
                {
                    return null;
                }


                SOLMERENForDataStorage solmerenForDataStorage = new SOLMERENForDataStorage();
                string fullKey = val;
                string resultStoryKey = solmerenForDataStorage.GetTextSOLMEREN(elemPick) + "\n" + fullKey;
                // The marker is "*#<id>#@", or just "#<id>#@" when the text already ends in '*'.
                // For example, stored text "k*" and layer 3 give "k*#3#@".
                if (resultStoryKey.Last() != '*')
                {
                    valStorage = resultStoryKey.Trim() + "*#" + numberLayer + "#@";
                }
                else
                {
                    valStorage = resultStoryKey.Trim() + "#" + numberLayer + "#@";
                }

                if (val.ToLower().Contains("обоснование"))
                {
                    val = ABCKBConnector.GetMaterialTextPosition(val);
                }
                else if (val.Contains("?С"))
                {
                    val = val.Substring(val.IndexOf("*") + 1);
                }
                else
                {
                    int finalKey = val.LastIndexOf("*");
                    if (finalKey != -1)
                    {
                        string newLine = val.Substring(finalKey + 1);
                        if (newLine.Contains("Таблица"))
                        {
                            int index = newLine.IndexOf("=");
                            if (index != -1)
                            {
                                val = newLine.Substring(index + 1);
                            }
                        }
                        else
                        {
                            val = newLine;
                        }
                    }
                }

                // An empty key clears only the returned storage text; unlike the element-level
                // overload, nothing in the element is changed.
                if (string.IsNullOrEmpty(val))
                {
                    valStorage = string.Empty;
                    return null;
                }
                return val;
            }
            catch (Exception)
            {
                valStorage = string.Empty;
                return null;
            }
        }

        /// <summary>
        /// ПОЛУЧИТЬ НОВЫЙ КЛЮЧ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick"></param>
        /// <param name="vall"></param>
        /// <param name="inf"></param>
        /// <returns></returns>
        public static string GetNewValueForString(ExternalCommandData cData, Element elemPick, string vall, string inf)
        {
            // Returns the raw translated reply with none of the key extraction done in
            // GetNewValue.
            try
            {
                string val = string.Empty;
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                path += @"\";
                string info = (inf + "\n?" + vall).Trim();

                try
                {
                    if (!SOLMEREN_TRANSLATE_PARAM(path, "\n" + info, out IntPtr OutputP))
                    {
                        return null;
                    }
                    val = Marshal.PtrToStringAuto(OutputP);
                    if (val == null)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                return val;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// ПОЛУЧИТЬ НОВЫЙ КЛЮЧ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick"></param>
        /// <param name="vall"></param>
        /// <param name="inf"></param>
        /// <param name="numberLayer"></param>
        /// <returns></returns>
        public static string GetNewValueForString(ExternalCommandData cData, Element elemPick, string vall, string inf, string numberLayer)
        {
            try
            {
                string val = string.Empty;
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                path += @"\";
                string info = (inf + "\n?" + vall).Trim();
                try
                {
                    if (!SOLMEREN_TRANSLATE_PARAM(path, info, out IntPtr OutputP))
                    {
                        return null;
                    }
                    if (val == null)
                    {
                        return null;
                    }
                    val = Marshal.PtrToStringAuto(OutputP);
                }
                catch (Exception)
                {
                    return null;
                }

                // For reply "K " and layer "7" the result is "K#7#@".
                return val.Trim() + "#" + numberLayer + "#@";
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// ПОЛУЧИТЬ НОВЫЙ КЛЮЧ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick"></param>
        /// <param name="vall"></param>
        /// <param name="inf"></param>
        /// <param name="numberLayer"></param>
        /// <returns></returns>
        public static string GetNewValueForm(ExternalCommandData cData, Element elemPick, string vall, string inf, string numberLayer)
        {
            // Returns the translated reply marked with its layer, in the same shape that the
            // storage text of the layer variant of GetNewValue takes.
            try
            {
                string val = string.Empty;
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                path += @"\";
                string info = (inf + "\n?" + vall).Trim();
                try
                {
                    if (!SOLMEREN_TRANSLATE_PARAM(path, info, out IntPtr OutputP))
                    {
                        return null;
                    }
                    if (val == null)
                    {
                        return null;
                    }
                    val = Marshal.PtrToStringAuto(OutputP);
                }
                catch (Exception)
                {
                    return null;
                }
                // The '*' test looks at the reply before it is trimmed, so a reply ending in "* "
                // gets a second '*' in its marker.
                if (val.Last() != '*')
                {
                    val = val.Trim() + "*#" + numberLayer + "#@";
                }
                else
                {
                    val = val.Trim() + "#" + numberLayer + "#@";
                }
                return val;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// ПОЛУЧИТЬ НОВЫЙ КЛЮЧ
        /// </summary>
        /// <param name="cData"></param>
        /// <param name="elemPick"></param>
        /// <param name="vall"></param>
        /// <param name="inf"></param>
        /// <returns></returns>
        public static string GetNewValueForm(ExternalCommandData cData, Element elemPick, string vall, string inf)
        {
            // The element-level form variant, with no outer try: it returns null on a failed call
            // or an empty reply. Otherwise it returns the trimmed reply, ending in exactly one
            // added '*' unless the untrimmed reply already ended in '*'.
            string val = string.Empty;
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            path += @"\";
            string info = (inf + "\n?" + vall).Trim();
            try
            {
                if (!SOLMEREN_TRANSLATE_PARAM(path, "\n" + info, out IntPtr OutputP))
                {
                    return null;
                }
                val = Marshal.PtrToStringAuto(OutputP);
                if (string.IsNullOrEmpty(val))
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (val.Last() != '*')
            {
                // For reply "ABC" the result is "ABC*", which the layer parsing in SetNewFormat
                // can then tell apart from "*#" layer keys.
                val = val.Trim() + "*";
            }
            return val;
        }

    }
}
