/*
 * Sums one list of reinforcement ids into a piece count, a length in millimetres and a mass, and
 * takes the first element's Name as the group name, all in the constructor. Each element's own
 * exact type decides whether its length comes from TotalLength (Rebar, RebarInSystem) or from the
 * A and B lengths (FabricSheet); elements of other types add nothing. Mass comes only from the
 * "масса арматуры" parameter, with a per-metre fallback on the first element when the total is
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace SOLMEREN
{
    public class RebarJSON
    {
        public Document doc;
        public List<ElementId> listId;
        public ElementId firstId;
        /// <summary>
        /// The number of ids in the list, not a sum of any quantity parameter.
        /// </summary>
        public int count;
        public double totalLenth;
        public double totalmass;
        public string name { get; set; }

        private void GetMassaLength()
        {
            try
            {
                Element elem = null;
                double totalLenth = 0;
                double totalmass = 0;
                foreach (ElementId elId in listId)
                {
                    elem = doc.GetElement(elId);
                    Rebar rebar = null;
                    RebarInSystem rebarInSystem = null;
                    FabricSheet fabricSheet = null;
                    // The exact type is compared, so subclasses of these types match none of the
                    // checks.
                    if (elem.GetType() == typeof(RebarInSystem))
                    {
                        rebarInSystem = elem as RebarInSystem;
                    }
                    if (elem.GetType() == typeof(Rebar))
                    {
                        rebar = elem as Rebar;
                    }
                    if (elem.GetType() == typeof(FabricSheet))
                    {
                        fabricSheet = elem as FabricSheet;
                    }
                    if (rebar != null)
                    {
                        // Lengths are summed in feet across all types and converted once after the
                        // loop.
                        totalLenth += rebar.TotalLength;
                        totalmass += GetMassa(elId);
                    }
                    else if (rebarInSystem != null)
                    {
                        totalLenth += rebarInSystem.TotalLength;
                        totalmass += GetMassa(elId);
                    }
                    else if (fabricSheet != null)
                    {
                        totalLenth += fabricSheet.get_Parameter(BuiltInParameter.FABRIC_SHEET_LENGTH_A).AsDouble() + fabricSheet.get_Parameter(BuiltInParameter.FABRIC_SHEET_LENGTH_B).AsDouble();
                        totalmass += GetMassa(elId);
                    }
                }

                // 304.8 turns feet into millimetres, rounded to whole millimetres, for example 20
                // ft gives 6096 mm.
                this.totalLenth = Math.Round(totalLenth * 304.8, 0);
                this.totalmass = Math.Round(totalmass, 6);
                // When no element supplied a mass, the first element's per-metre mass times the
                // length in metres is used, for example 0.617 × 6096 / 1000.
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

        public RebarJSON(Document doc, List<ElementId> listId)
        {
            this.listId = listId;
            this.count = listId.Count();
            this.doc = doc;
            // This must be set before GetMassaLength, whose fallback reads it; an empty list makes
            // First throw.
            firstId = listId.First();
            GetMassaLength();
            name = doc.GetElement(firstId).Name;
        }

        private double GetMassa(ElementId elId)  // это получить из элемента  "масса арматуры"
        {
            try
            {
                Element elem = doc.GetElement(elId);
                double mass = 0;
                Parameter par = Class1.Select_Parameter(elem, "масса арматуры");
                if (Class1.uslovie(par))
                {
                    // Only this one parameter is consulted; when it is absent or rejected, or the
                    // conversion throws, the element adds 0.
                    mass = Convert.ToDouble(Class1.GetValueMassa(par));
                }

                return mass;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        private double GetMassa1m(ElementId elemId)
        {
            Parameter par = Class1.Select_Parameter(doc.GetElement(elemId), "масса 1 м");
            double mass1m = 0;
            if (Class1.uslovie(par))
            {
                // Zero from Class1.FootToMetresMM keeps the result at 0, which tells the caller to
                // leave the mass at 0.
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
