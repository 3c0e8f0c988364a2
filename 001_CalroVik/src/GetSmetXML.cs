/*
 * Edits an XML structure stored in a Revit document through AdnSettingsDataStorageHelper, linking
 * element ids to entries of that structure and unlinking them. Most methods read the stored XML
 * string and parse it. They walk root children, then their Item nodes, then each Item's Links
 * nodes, then the Items inside. They match each Value attribute against an id and add or remove
 * Items. The edited XML is written back inside a Revit transaction. ElementToSmetByLayer builds
 * link values from an element's parameter string and passes them to the string-list SetIdElement.
 * The two RemoveElement overloads that take an XmlDocument and ClearStructure work only in memory
 * and write nothing back.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SOLMEREN
{
    internal class GetSmetXML
    {
        /// <summary>
        /// For every link whose value starts with id followed by "+-1", appends one Items entry per
        /// group holding just the group's id, then stores the whole XML.
        /// </summary>
        public static bool SetIdElement(Document doc, string id, List<ElementGroup> elementGroups)
        {
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string xml = adnSettingsDataStorageHelper.Read();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            foreach (XmlNode item in xmlDocument.DocumentElement.SelectNodes("*"))
            {
                foreach (XmlNode item2 in item.SelectNodes("Item"))
                {
                    foreach (XmlNode item3 in item2.SelectNodes("Links"))
                    {
                        foreach (XmlNode item4 in item3.SelectNodes("Item"))
                        {
                            // Example: with id "456", a link "456+-1+?ab'" matches and
                            // "456+10+?ab'" does not. With groups 10 and 11, Items "10" and "11"
                            // are added to that Links node. The groups are added once for each
                            // matching link in the same Links.
                            if (item4.SelectSingleNode("@Value").Value.StartsWith(id + "+-1"))
                            {
                                foreach (ElementGroup item5 in elementGroups)
                                {
                                    string value = item5.id.ToString();
                                    XmlNode newChild = xmlDocument.CreateElement("Item");
                                    item3.AppendChild(newChild);
                                    XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("Value");
                                    xmlAttribute.Value = value;
                                    newChild.Attributes.Append(xmlAttribute);
                                }
                            }
                        }
                    }
                }
            }
            // Serializes the edited DOM back to a string so it can replace the stored XML.
            string text = string.Empty;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    xmlDocument.WriteTo(writer);
                    writer.Flush();
                    if (stringWriter.GetStringBuilder() != null)
                    {
                        // Revit only allows the document's stored data to change inside an open
                        // transaction, so Write is called between Start and Commit.
                        Transaction transaction = new Transaction(doc, "Изменение сметной структуры");
                        transaction.Start();
                        text = stringWriter.GetStringBuilder().ToString();
                        if (!string.IsNullOrEmpty(text))
                        {
                            // An empty serialization skips the write, but the transaction is still
                            // committed and the method can still return true.
                            adnSettingsDataStorageHelper.Write(text);
                        }
                        return transaction.Commit() == TransactionStatus.Committed;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces each link whose value equals id exactly with one new link per entry of
        /// linkValues, then stores the XML.
        /// </summary>
        public static bool SetIdElement(Document doc, string id, List<string> linkValues)
        {
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string xml = adnSettingsDataStorageHelper.Read();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            foreach (XmlNode item in xmlDocument.DocumentElement.SelectNodes("*"))
            {
                foreach (XmlNode item2 in item.SelectNodes("Item"))
                {
                    foreach (XmlNode item3 in item2.SelectNodes("Links"))
                    {
                        foreach (XmlNode item4 in item3.SelectNodes("Item"))
                        {
                            string value = item4.SelectSingleNode("@Value").Value;
                            foreach (string item5 in linkValues)
                            {
                                // Because value equals id here, value.Replace(id, item5) yields
                                // item5 itself. For example, id "456" and link values
                                // ["456+-1+?ab'", "456+123+?ab'"] turn the Item "456" into those
                                // two Items.
                                if (value == id)
                                {
                                    string value2 = value.Replace(id, item5);
                                    XmlNode newChild = xmlDocument.CreateElement("Item");
                                    item3.AppendChild(newChild);
                                    XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("Value");
                                    xmlAttribute.Value = value2;
                                    newChild.Attributes.Append(xmlAttribute);
                                }
                            }
                            // The original Item is removed only after all of its replacements have
                            // been appended to the same Links node.
                            if (value == id)
                            {
                                item3.RemoveChild(item4);
                            }
                        }
                    }
                }
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    xmlDocument.WriteTo(writer);
                    writer.Flush();
                    if (stringWriter.GetStringBuilder() != null)
                    {
                        Transaction transaction = new Transaction(doc, "Изменение сметной структуры");
                        transaction.Start();
                        string text = stringWriter.GetStringBuilder().ToString();
                        if (!string.IsNullOrEmpty(text))
                        {
                            adnSettingsDataStorageHelper.Write(text);
                        }
                        return transaction.Commit() == TransactionStatus.Committed;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives each element in elements the same links that id has. It first clears every
        /// element's existing links, then copies each link of id with the id swapped for the
        /// element's id. It returns false when there is no stored XML or when id has no links, and
        /// in both cases nothing is written.
        /// </summary>
        public static bool SetIdContains(Document doc, string id, List<Element> elements)
        {
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string xml = adnSettingsDataStorageHelper.Read();
            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("*");
            List<ElementId> list = new List<ElementId>();
            // RemoveElement hands back the same XmlDocument instance it was given, so after the
            // loop xmlDocument2 refers to xmlDocument. New Items created from it are appended into
            // the same tree.
            XmlDocument xmlDocument2 = new XmlDocument();
            foreach (Element item in elements)
            {
                // Only ids whose removal call returned true receive copies below. That call
                // returns true unless a RemoveChild throws.
                if (RemoveElement(xmlDocument, item.Id.ToString(), out xmlDocument2))
                {
                    list.Add(item.Id);
                }
            }
            bool flag = false;
            foreach (XmlNode item2 in xmlNodeList)
            {
                foreach (XmlNode item3 in item2.SelectNodes("Item"))
                {
                    foreach (XmlNode item4 in item3.SelectNodes("Links"))
                    {
                        foreach (XmlNode item5 in item4.SelectNodes("Item"))
                        {
                            string value = item5.SelectSingleNode("@Value").Value;
                            // The "+" separator keeps prefixes apart. With id "45", a value
                            // "456+1" does not match, but "45" and "45+1+?x" do.
                            if (value.StartsWith(id + "+") || value == id)
                            {
                                flag = true;
                                foreach (ElementId item6 in list)
                                {
                                    // Replace swaps every occurrence of id in the value. With id
                                    // "456" and element 700, "456+10+?ab'" becomes "700+10+?ab'".
                                    string value2 = value.Replace(id, item6.ToString());
                                    XmlNode newChild = xmlDocument2.CreateElement("Item");
                                    item4.AppendChild(newChild);
                                    XmlAttribute xmlAttribute = xmlDocument2.CreateAttribute("Value");
                                    xmlAttribute.Value = value2;
                                    newChild.Attributes.Append(xmlAttribute);
                                }
                            }
                        }
                    }
                }
            }
            // No link of id was found, so the stored XML is left unchanged.
            if (!flag)
            {
                return false;
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    xmlDocument2.WriteTo(writer);
                    writer.Flush();
                    string text = stringWriter.GetStringBuilder().ToString();
                    if (text != null)
                    {
                        Transaction transaction = new Transaction(doc, "Изменение сметной структуры");
                        transaction.Start();
                        if (!string.IsNullOrEmpty(text))
                        {
                            adnSettingsDataStorageHelper.Write(text);
                        }
                        TransactionStatus val = transaction.Commit();
                        xml = adnSettingsDataStorageHelper.Read();
                        return val == TransactionStatus.Committed;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Like SetIdContains, but also links reinforcement groups. Within each Links node it
        /// removes the old links of elements and groups, then adds element copies of id's links and
        /// the group ids. Progress is shown in the host window's status bar.
        /// </summary>
        public static bool SetIdContainsWithArm(Document doc, string id, List<Element> elements, List<ElementGroup> rebarGroups)
        {
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string xml = adnSettingsDataStorageHelper.Read();
            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes("*");
            // Main window handle of the running process; PropSOLMEREN.SetStatusText uses it to
            // show progress messages.
            IntPtr windowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            foreach (XmlNode item4 in xmlNodeList)
            {
                foreach (XmlNode item5 in item4.SelectNodes("Item"))
                {
                    foreach (XmlNode item6 in item5.SelectNodes("Links"))
                    {
                        XmlNodeList xmlNodeList2 = item6.SelectNodes("Item");
                        // Processes pending window messages so the UI can repaint and show the new
                        // status text during a long pass.
                        Application.DoEvents();
                        PropSOLMEREN.SetStatusText(windowHandle, "Удаление из сметной структуры прошлых отнесений основных элементов. ");
                        // Removes every existing link of each element in this Links node, whether
                        // it is the plain id or a compound value starting with id followed by "+".
                        foreach (Element item7 in elements)
                        {
                            string text = item7.Id.ToString();
                            foreach (XmlNode item8 in xmlNodeList2)
                            {
                                string value = item8.SelectSingleNode("@Value").Value;
                                if (value.StartsWith(text + "+") || value == text)
                                {
                                    item6.RemoveChild(item8);
                                }
                            }
                        }
                        Application.DoEvents();
                        PropSOLMEREN.SetStatusText(windowHandle, "Удаление из сметной структуры прошлых отнесений арматур. ");
                        // For each rebar group, only the first Item whose value equals the group
                        // id is removed, because of the break.
                        foreach (ElementGroup item9 in rebarGroups)
                        {
                            string text2 = item9.id.ToString();
                            foreach (XmlNode item10 in xmlNodeList2)
                            {
                                if (item10.SelectSingleNode("@Value").Value == text2)
                                {
                                    item6.RemoveChild(item10);
                                    break;
                                }
                            }
                        }
                        try
                        {
                            // Each link of id, plain or compound, is copied once per element, with
                            // id replaced by the element id, as in SetIdContains.
                            foreach (XmlNode item11 in xmlNodeList2)
                            {
                                string value2 = item11.SelectSingleNode("@Value").Value;
                                if (value2.StartsWith(id + "+") || value2 == id)
                                {
                                    Application.DoEvents();
                                    PropSOLMEREN.SetStatusText(windowHandle, "Отнесение к сметной структуре основных элементов.");
                                    foreach (Element item12 in elements)
                                    {
                                        XmlNode newChild = xmlDocument.CreateElement("Item");
                                        XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("Value");
                                        xmlAttribute.Value = value2.Replace(id, item12.Id.ToString());
                                        newChild.Attributes.Append(xmlAttribute);
                                        item6.AppendChild(newChild);
                                    }
                                }
                            }
                            Application.DoEvents();
                            PropSOLMEREN.SetStatusText(windowHandle, "Отнесение к сметной структуре арматур.");
                            foreach (XmlNode item13 in xmlNodeList2)
                            {
                                string value3 = item13.SelectSingleNode("@Value").Value;
                                // Group ids are attached only to links that equal id or start with
                                // id followed by "+-1". A link such as "456+10+?x" gets element
                                // copies in the loop above but no group ids.
                                if (!value3.StartsWith(id + "+-1") && value3 != id)
                                {
                                    continue;
                                }
                                foreach (ElementGroup item14 in rebarGroups)
                                {
                                    XmlNode newChild2 = xmlDocument.CreateElement("Item");
                                    XmlAttribute xmlAttribute2 = xmlDocument.CreateAttribute("Value");
                                    xmlAttribute2.Value = item14.id.ToString();
                                    newChild2.Attributes.Append(xmlAttribute2);
                                    item6.AppendChild(newChild2);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                }
            }
            string text3 = string.Empty;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    xmlDocument.WriteTo(writer);
                    writer.Flush();
                    if (stringWriter.GetStringBuilder() != null)
                    {
                        Transaction transaction = new Transaction(doc, "Изменение сметной структуры");
                        transaction.Start();
                        text3 = stringWriter.GetStringBuilder().ToString();
                        if (!string.IsNullOrEmpty(text3))
                        {
                            adnSettingsDataStorageHelper.Write(text3);
                        }
                        return transaction.Commit() == TransactionStatus.Committed;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Deletes every link equal to id or starting with id followed by "+" from the stored XML
        /// and writes the result back in a transaction.
        /// </summary>
        public static bool RemoveElement(Document doc, string id)
        {
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string xml = adnSettingsDataStorageHelper.Read();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            foreach (XmlNode item in xmlDocument.DocumentElement.SelectNodes("*"))
            {
                foreach (XmlNode item2 in item.SelectNodes("Item"))
                {
                    foreach (XmlNode item3 in item2.SelectNodes("Links"))
                    {
                        XmlNodeList xmlNodeList = item3.SelectNodes("Item");
                        // Matching nodes are collected first and removed after the scan, so the
                        // node list is not changed while it is being enumerated.
                        List<XmlNode> list = new List<XmlNode>();
                        foreach (XmlNode item4 in xmlNodeList)
                        {
                            string value = item4.SelectSingleNode("@Value").Value;
                            if (value.StartsWith(id + "+") || value == id)
                            {
                                list.Add(item4);
                            }
                        }
                        // An exception during removal is ignored, and the method continues to the
                        // remaining Links nodes and then to the write.
                        try
                        {
                            if (list.Count != 0)
                            {
                                foreach (XmlNode item5 in list)
                                {
                                    item3.RemoveChild(item5);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    xmlDocument.WriteTo(writer);
                    writer.Flush();
                    if (stringWriter.GetStringBuilder() != null)
                    {
                        Transaction transaction = new Transaction(doc, "Изменение сметной структуры");
                        transaction.Start();
                        string text = stringWriter.GetStringBuilder().ToString();
                        if (!string.IsNullOrEmpty(text))
                        {
                            adnSettingsDataStorageHelper.Write(text);
                        }
                        return transaction.Commit() == TransactionStatus.Committed;
                    }
                }
            }
            xml = adnSettingsDataStorageHelper.Read();
            return false;
        }
        /// <summary>
        /// In-memory form of the same removal. It changes docX directly, returns false on the first
        /// removal exception, otherwise returns true, and writes nothing to a Revit document.
        /// </summary>
        public static bool RemoveElement(string id, XmlDocument docX)
        {
            foreach (XmlNode item in docX.DocumentElement.SelectNodes("*"))
            {
                foreach (XmlNode item2 in item.SelectNodes("Item"))
                {
                    foreach (XmlNode item3 in item2.SelectNodes("Links"))
                    {
                        XmlNodeList xmlNodeList = item3.SelectNodes("Item");
                        List<XmlNode> list = new List<XmlNode>();
                        foreach (XmlNode item4 in xmlNodeList)
                        {
                            string value = item4.SelectSingleNode("@Value").Value;
                            if (value.StartsWith(id + "+") || value == id)
                            {
                                list.Add(item4);
                            }
                        }
                        try
                        {
                            if (list.Count != 0)
                            {
                                foreach (XmlNode item5 in list)
                                {
                                    item3.RemoveChild(item5);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same in-memory removal as above. docXOutput is always set to docXIn, even on failure, so
        /// callers receive the edited instance, not a copy.
        /// </summary>
        public static bool RemoveElement(XmlDocument docXIn, string id, out XmlDocument docXOutput)
        {
            foreach (XmlNode item in docXIn.DocumentElement.SelectNodes("*"))
            {
                foreach (XmlNode item2 in item.SelectNodes("Item"))
                {
                    foreach (XmlNode item3 in item2.SelectNodes("Links"))
                    {
                        XmlNodeList xmlNodeList = item3.SelectNodes("Item");
                        List<XmlNode> list = new List<XmlNode>();
                        foreach (XmlNode item4 in xmlNodeList)
                        {
                            string value = item4.SelectSingleNode("@Value").Value;
                            if (value.StartsWith(id + "+") || value == id)
                            {
                                list.Add(item4);
                            }
                        }
                        if (list.Count != 0)
                        {
                            try
                            {
                                foreach (XmlNode item5 in list)
                                {
                                    item3.RemoveChild(item5);
                                }
                            }
                            catch (Exception)
                            {
                                docXOutput = docXIn;
                                return false;
                            }
                        }
                    }
                }
            }
            docXOutput = docXIn;
            return true;
        }
        /// <summary>
        /// Rebuilds an element's links from its '?'-separated parameter string and stores them
        /// through the string-list SetIdElement.
        /// </summary>
        public static bool ElementToSmetByLayer(Element elem)
        {
            List<string> list = new List<string>();
            Document document = elem.Document;
            // Each non-empty segment from the split becomes one link value.
            string[] array = Class1.GetStringParameterSOLMEREN(elem).Split(new char[1]
            {
                '?'
            });
            string text2 = elem.Id.ToString();
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(document);
            string xml = adnSettingsDataStorageHelper.Read();
            // An element whose id does not appear in double quotes in the stored XML has nothing
            // to relink, so the method reports success without changes.
            if (string.IsNullOrEmpty(xml) || !xml.Contains("\"" + text2 + "\""))
            {
                return true;
            }
            foreach (string text3 in array)
            {
                string text4 = string.Empty;
                string text5 = string.Empty;
                if (string.IsNullOrEmpty(text3))
                {
                    continue;
                }
                // text4 is the segment up to and including the first apostrophe. For "ab'cd*#123#"
                // it is "ab'"; with no apostrophe it stays empty.
                int num = text3.IndexOf("'");
                if (num != -1)
                {
                    text4 = text3.Substring(0, num + 1);
                }
                // text5 is the text between "*#" and the next '#'. For "ab'cd*#123#" it is "123";
                // if "*#" or the closing '#' is missing, text5 stays empty.
                int num2 = text3.IndexOf("*#");
                int num3 = text3.IndexOf('#', num2 + 2);
                if (num2 != -1 && num3 != -1)
                {
                    text5 = text3.Substring(num2 + 2, num3 - num2 - 2);
                }
                // When the segment names the element itself, the link uses "-1" in place of the
                // id. For element 456, "ab'*#456#" gives "456+-1+?ab'", and "ab'*#123#" gives
                // "456+123+?ab'".
                if (text5 == text2)
                {
                    list.Add(elem.Id.ToString() + "+-1+?" + text4);
                }
                else
                {
                    list.Add(elem.Id.ToString() + "+" + text5 + "+?" + text4);
                }
            }
            // Only a link that equals text2 exactly is replaced by the built values. Compound
            // links of the element are left as they are.
            return SetIdElement(document, text2, list);
        }
        /// <summary>
        /// Strips every Links node from every second-level Item of the stored XML. The result is
        /// returned through docXOutput; nothing is written back to the document.
        /// </summary>
        public static void ClearStructure(Document doc, out XmlDocument docXOutput)
        {
            AdnSettingsDataStorageHelper adnSettingsDataStorageHelper = new AdnSettingsDataStorageHelper(doc);
            string xml = adnSettingsDataStorageHelper.Read();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            foreach (XmlNode item in xmlDocument.DocumentElement.SelectNodes("*"))
            {
                foreach (XmlNode item2 in item.SelectNodes("Item"))
                {
                    foreach (XmlNode item3 in item2.SelectNodes("Links"))
                    {
                        item2.RemoveChild(item3);
                    }
                }
            }
            // The caller owns the cleared document and must store it if the change is to persist.
            docXOutput = xmlDocument;
        }
    }
}
