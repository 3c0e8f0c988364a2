/*
 * Totals one group of reinforcement element ids from a Revit document, computing length in
 * millimetres, mass, fabric area and piece count once in the constructor. The exact runtime type
 * of the group's first element (RebarInSystem, Rebar or FabricSheet) picks the branch, and that
 * branch is then applied to every id in the group. Each element's mass comes from the first usable
 * of several sources. When the whole group ends with zero mass but a non-zero length, mass is
 * rebuilt from a per-metre mass parameter on the first element. An exception stops the
 * computation, and any total not yet assigned stays at zero.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    public class GroupRebar
    {
        public Document doc;
        /// <summary>
        /// Summed length in millimetres, rounded to whole millimetres.
        /// </summary>
        public double totalLenth;
        public double totalmass;
        /// <summary>
        /// Area in square metres; only the FabricSheet branch adds to it, so it stays 0 for bars.
        /// </summary>
        public double totarea;
        public string name;
        public ElementId firstId;
        public IGrouping<string, ElementId> listId; // сгруппированный список ID
        /// <summary>
        /// Piece count: each element adds the integer of its "количество" parameter when
        /// Class1.uslovie accepts that parameter, otherwise 1.
        /// </summary>
        public int count;
        public string key;

        public GroupRebar(Document doc, string name, IGrouping<string, ElementId> listId)
        {
            // An empty or null name is replaced by a fixed placeholder text, so name is never
            // empty.
            if (string.IsNullOrEmpty(name)) { this.name = "Поле не заполнено"; }
            else { this.name = name; }
            this.listId = listId; 
            this.doc = doc;
            // This must come before GetMassaLength, which reads firstId both to choose the branch
            // and for the per-metre fallback; an empty grouping makes First throw here.
            firstId = listId.First();
            GetMassaLength();
        }

        private void GetMassaLength()
        {
            // The current culture's decimal separator is passed along when the bar length
            // parameter's display text is turned into a number.
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            try
            {
                double totalLenth=0;
                double totalMass = 0;
                double totalArea = 0;
                int count = 0;

                // The first element's exact type decides for the whole group, and subclasses do
                // not match; a first element of any other type skips all branches and leaves every
                // total at 0.
                if (doc.GetElement(firstId).GetType() == typeof(RebarInSystem))
                {
                    foreach (ElementId elId in listId)
                    {
                        Element el = doc.GetElement(elId);
                        RebarInSystem rebarInSystem = el as RebarInSystem;
                        
                            // Revit reports lengths in feet, and 304.8 converts them to
                            // millimetres, for example 2.0 ft gives 609.6 mm.
                            totalLenth += rebarInSystem.TotalLength * 304.8;
                        totalMass += GetMassa(elId);
                        Parameter par = Class1.Select_Parameter(el, "количество");
                        if (Class1.uslovie(par)) { count += par.AsInteger(); }
                        else { count++; }
                        
                    }
                }
                else if (doc.GetElement(firstId).GetType() == typeof(Rebar))
                {
                    foreach (ElementId elId in listId)
                    {
                        double totalLenth_ = 0;
                        Element el = doc.GetElement(elId);
                        Rebar rebar = el as Rebar;
                        try
                        {
                            // The length is read from the display text of "полная длина стержня",
                            // reduced by Class1.Only_Digital, converted and rounded; any exception
                            // here leaves it at 0.
                            totalLenth_ = Math.Round(Convert.ToDouble(Class1.Only_Digital(Class1.Select_Parameter(el, "полная длина стержня").AsValueString(), sep)), 6);
                        }
                        catch
                        { }
                        // A zero here, from a failed read or a genuine zero, falls back to the API
                        // TotalLength in millimetres.
                        if (totalLenth_ == 0)
                        {
                            totalLenth_ = rebar.TotalLength * 304.8;
                        }
                        totalLenth += totalLenth_;
                        totalMass += GetMassa(elId);
                        Parameter par = Class1.Select_Parameter(el, "количество");
                        if (Class1.uslovie(par)) { count += par.AsInteger(); }
                        else { count++; }
                    }
                }
                else if (doc.GetElement(firstId).GetType() == typeof(FabricSheet))
                {
                    foreach (ElementId elId in listId)
                    {
                        Element el = doc.GetElement(elId);
                        FabricSheet fabricSheet = el as FabricSheet;
                        // Lengths A and B are added in feet, and the sum is converted to
                        // millimetres once after the loop.
                        totalLenth += fabricSheet.get_Parameter(BuiltInParameter.FABRIC_SHEET_LENGTH_A).AsDouble() + fabricSheet.get_Parameter(BuiltInParameter.FABRIC_SHEET_LENGTH_B).AsDouble();
                        totalMass += GetMassa(elId);
                        totalArea += GetArea(elId);
                        Parameter par = Class1.Select_Parameter(el, "количество");
                        if (Class1.uslovie(par)) { count += par.AsInteger(); }
                        else { count++; }
                    }
                    totalLenth *= 304.8;
                }
                // Length is rounded to whole millimetres, and mass is rounded to 6 decimals.
                this.totalLenth = Math.Round(totalLenth, 0);
                this.totalmass = Math.Round(totalMass, 6);
                this.totarea = totalArea;
                this.count = count;
                // As a fallback, mass is the per-metre mass times the length in metres, for
                // example 0.888 × 6000 / 1000 = 5.328.
                if (this.totalmass == 0 & this.totalLenth != 0)
                {
                    double m1 = GetMassa1m(firstId);
                    if (m1 != 0)
                    {
                        this.totalmass = Math.Round(m1 * this.totalLenth / 1000, 6);
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        private double GetArea(ElementId elId)
        {
            double arealist = 0;
            Element elem = doc.GetElement(elId);
            Element elemType = doc.GetElement(elem.GetTypeId());
            Parameter pArea = Class1.Select_Parameter(elem, "площадь");
            if (Class1.uslovie(pArea))
            {
                // The "площадь" value is multiplied by 0.3048 squared, converting square feet to
                // square metres, for example 10 ft² gives 0.92903 m².
                return Math.Round(pArea.AsDouble() * 0.3048 * 0.3048, 6);
            }
            // Without an area parameter, the sheet's mass divided by its type's
            // FABRIC_SHEET_TYPE_MASS is used and scaled by 0.0929; a zero type mass leaves 0.
            double num1 = elem.get_Parameter(BuiltInParameter.FABRIC_SHEET_MASS).AsDouble();
            double num2 = ((FabricSheetType)elemType).get_Parameter(BuiltInParameter.FABRIC_SHEET_TYPE_MASS).AsDouble();
            if (num2 != 0)
            {
                arealist = num1 / num2;
            }
            if (arealist != 0)
            {
                arealist = Math.Round(arealist * 0.0929, 6);
            }
            return arealist;
        }

        private double GetMassa(ElementId elId)  // это получить из элемента  "масса арматуры"
        {
            try
            {
                Element elem = doc.GetElement(elId);
                double mass = 0;
                // Sources are tried in order: "масса арматуры", then "масса", then the built-in
                // fabric sheet mass; the first one Class1.uslovie accepts wins.
                Parameter par = Class1.Select_Parameter(elem, "масса арматуры");
                if (Class1.uslovie(par))
                {
                    mass = Convert.ToDouble(Class1.GetValueMassa(par));
                    return mass;
                }
                par = Class1.Select_Parameter(elem, "масса");
                if (Class1.uslovie(par))
                {
                    mass = Convert.ToDouble(Class1.GetValueMassa(par));
                    return mass;
                }
                
                if (elem.get_Parameter(BuiltInParameter.FABRIC_SHEET_MASS) != null)
                {
                    mass = Math.Round(elem.get_Parameter(BuiltInParameter.FABRIC_SHEET_MASS).AsDouble(), 6);
                }
                return mass;
            }
            catch (Exception ex)
            {
                // Any failure counts this element as zero mass, and the other elements still add
                // up.
                return 0;
            }
        }

        private double GetMassa1m(ElementId elemId)
        {
            Parameter par = Class1.Select_Parameter(doc.GetElement(elemId), "масса 1 м");
            double mass1m = 0;
            if (Class1.uslovie(par))
            {
                // The value passes through Class1.FootToMetresMM; a zero result returns 0, which
                // makes the caller skip the fallback.
                double m1 = Class1.FootToMetresMM(par, true);
                if (m1 != 0)
                {
                    mass1m = Math.Round(m1, 6);
                }
            }
            return mass1m;

        }

    }
}
