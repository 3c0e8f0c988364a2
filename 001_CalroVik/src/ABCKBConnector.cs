/*
 * Sends a request to a native knowledge-base library and returns its text results, and splits one
 * delimited material string into a short label. SOLMERENForm reads the document's stored settings
 * through AdnSettingsDataStorageHelper and passes them to the native call together with the
 * caller's strings and the add-in folder. It then turns the two native string pointers that come
 * back into managed strings.
 */
using Autodesk.Revit.DB;

using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SOLMEREN
{
    class ABCKBConnector
    {
        /// <summary>
        /// Native entry point: the strings go out as UTF-16 pointers, and the results come back as
        /// two raw pointers plus a flag.
        /// </summary>
        [DllImport("solmeren_kb_connector.dll", EntryPoint = "SOLMEREN_GET_BIM_PARAM", CharSet = CharSet.Unicode)]
        public static extern int SOLMEREN_GET_BIM_PARAM(
        [MarshalAs(UnmanagedType.LPWStr)] string path,
        [MarshalAs(UnmanagedType.LPWStr)] string InputParam,
        [MarshalAs(UnmanagedType.LPWStr)] string smetSection,
        int InputeType,
        [MarshalAs(UnmanagedType.LPWStr)] string listArm,
        [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP,
        [MarshalAs(UnmanagedType.SysUInt)] out IntPtr outSmetStr,
        out bool s
        );

        /// <summary>
        /// Example: "м3'обоснование:ФЕР01'название:Бетон'" gives "м3 ФЕР01 Бетон". If the
        /// apostrophe or either keyword is missing, a negative index makes Substring or IndexOf
        /// throw.
        /// </summary>
        public static string GetMaterialTextPosition(string val)
        {
            string materialText = val;


            int startLen = materialText.IndexOf("'");
            var measureUnit = materialText.Substring(0, startLen);



            int startOps = materialText.ToLower().IndexOf("обоснование");
            int endOps = materialText.IndexOf("'", startOps);
            // The offset 12 skips the 11-letter keyword and one separator character. The 9 below
            // does the same for the 8-letter "название".
            var ops = materialText.Substring(startOps + 12, endOps - startOps - 12);

            int startName = materialText.ToLower().IndexOf("название");
            int endName = materialText.IndexOf("'", startName);
            var nameMat = materialText.Substring(startName + 9, endName - startName - 9);



            return measureUnit + " " + ops + " " + nameMat;
        }

        public static int SOLMERENForm(Document doc, string solmerenAllString, string listArm, out string val, out string outSmetStr)
        {


            IntPtr OutputP;
            IntPtr outSmet;
            bool residenceOfSolmerenKB = false;
            var structureStorage = new AdnSettingsDataStorageHelper(doc);
            var structureXml = structureStorage.Read();

            // The first six characters are dropped from the directory built from the assembly's
            // code-base URI, and a backslash is appended, so the library gets a folder path. The
            // residence flag is not passed back to the caller.
            var rs = SOLMEREN_GET_BIM_PARAM(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\", solmerenAllString, structureXml, 2, listArm, out OutputP, out outSmet, out residenceOfSolmerenKB);

            val = Marshal.PtrToStringAuto(OutputP);
            outSmetStr = Marshal.PtrToStringAuto(outSmet);

            return rs;
        }

    }
}
