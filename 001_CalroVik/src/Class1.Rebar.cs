/*
 * Finds reinforcement elements (Rebar, RebarInSystem, FabricSheet) in a Revit document that relate
 * to a given reinforcement element or host element. Most methods first read the host id, host
 * category or type id of a sample element by checking its exact runtime class. They then run one
 * FilteredElementCollector per reinforcement class and keep the elements whose host or type
 * matches. The list-building methods either keep every reinforcement element from a supplied set,
 * or only those that share the sample's type and host category, and they merge the per-class
 * results with Union. The smaller getters return null, or an id of -1, when the element is none of
 * the classes they handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Returns ids of the Rebar, RebarInSystem and FabricSheet elements found in coll. When
        /// onlyCategoryHost is true, it keeps only those whose type id equals elem's and whose host
        /// is in the same category as elem's host. Example: elem is a Rebar of type T in a wall,
        /// and coll holds Rebar A (type T, in another wall), Rebar B (type T, in a floor) and a
        /// FabricSheet of another type. The filtered result is [A], and the unfiltered result holds
        /// all three ids. elem itself is kept if it is in coll.
        /// </summary>
        public static List<ElementId> rebarList(Element elem, bool onlyCategoryHost, IEnumerable<Element> coll)
        {
            // hostId stays null unless elem's exact class is one of the three checked below, and
            // it is used afterwards to fetch the host.
            ElementId hostId = null;
            // The ids from coll become the membership test for the collectors below; List.Contains
            // scans this list once for each document element tested.
            List<ElementId> listId = new List<ElementId>();

            foreach (Element el in coll) listId.Add(el.Id);

            // Comparing with GetType is an exact class match, so only Rebar, RebarInSystem and
            // FabricSheet themselves set hostId.
            if (elem.GetType() == typeof(RebarInSystem))
            {

                RebarInSystem rebarInSystem = elem as RebarInSystem;

                hostId = rebarInSystem.GetHostId();
            }


            if (elem.GetType() == typeof(Rebar))
            {
                Rebar rebar = elem as Rebar;
                hostId = rebar.GetHostId();
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                FabricSheet fabricSheet = elem as FabricSheet;
                hostId = fabricSheet.HostId;
            }

            Document doc = elem.Document;

            // Category of elem's host; each candidate's host category is compared against this by
            // id.
            Category hostCategory = doc.GetElement(hostId).Category;

            // Type id of the sample element; candidates must match it when onlyCategoryHost is
            // true.
            ElementId typeElem = elem.GetTypeId();

            ElementClassFilter filterRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter filterRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter filterFabric = new ElementClassFilter(typeof(FabricSheet));

            // A separate collector is made per class because WherePasses narrows a
            // FilteredElementCollector in place, so one instance could not serve three different
            // class filters.
            FilteredElementCollector collectorRebar = new FilteredElementCollector(doc);

            FilteredElementCollector collectorRebarInSystem = new FilteredElementCollector(doc);

            FilteredElementCollector collectorFabricSheet = new FilteredElementCollector(doc);

            // These are deferred LINQ queries: nothing is collected until the loops or the Union
            // below enumerate them, and each branch walks each query once.
            IEnumerable<Element> rebarColl = collectorRebar.
                WherePasses(filterRebar).WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));

            IEnumerable<Element> rebarSystemColl = collectorRebarInSystem.WherePasses(filterRebarInSystem).
                WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));

            IEnumerable<Element> fabricSheetSystemColl = collectorFabricSheet.WherePasses(filterFabric).
                WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));


            List<ElementId> listRebarIds = new List<ElementId>();
            List<ElementId> listRebarInSystemIds = new List<ElementId>();
            List<ElementId> listFabricSheetIds = new List<ElementId>();

            // Filtered branch: a candidate is kept only if its type id matches elem's and its host
            // falls in the same category as elem's host.
            if (onlyCategoryHost)
            {
                foreach (Element el in rebarColl)
                {
                    ElementId rebarId = el.Id;

                    // The element is fetched again by id and cast; it is the same element the
                    // collector just returned.
                    Rebar rebar = doc.GetElement(rebarId) as Rebar;

                    ElementId hostRebarId = rebar.GetHostId();

                    // The candidate's host is fetched to read its category, so two different hosts
                    // of the same category, such as two walls, count as a match.
                    Category hostRebarCategory = doc.GetElement(hostRebarId).Category;

                    if (rebar.GetTypeId() == typeElem)
                    {
                        if (hostRebarCategory.Id == hostCategory.Id)
                            listRebarIds.Add(rebarId);
                    }
                }

                foreach (Element el in rebarSystemColl)
                {
                    ElementId rebarId = el.Id;

                    RebarInSystem rebarInSystem = doc.GetElement(rebarId) as RebarInSystem;

                    ElementId hostRebarInSystemId = rebarInSystem.GetHostId();

                    Category hostRebarInSystemCategory = doc.GetElement(hostRebarInSystemId).Category;

                    if (rebarInSystem.GetTypeId() == typeElem)
                    {
                        if (hostRebarInSystemCategory.Id == hostCategory.Id)
                            listRebarInSystemIds.Add(rebarId);
                    }
                }

                foreach (Element el in fabricSheetSystemColl)
                {
                    ElementId fabricId = el.Id;

                    FabricSheet fabricSheet = doc.GetElement(fabricId) as FabricSheet;

                    // FabricSheet exposes its host through the HostId property, while the two
                    // rebar classes use GetHostId().
                    ElementId hostFabricSheetId = fabricSheet.HostId;

                    Category hostFabricSheetCategory = doc.GetElement(hostFabricSheetId).Category;

                    if (fabricSheet.GetTypeId() == typeElem)
                    {
                        if (hostFabricSheetCategory.Id == hostCategory.Id)
                            listFabricSheetIds.Add(fabricId);
                    }
                }

                // The three lists hold ids of different classes, so Union adds them together, and
                // it also drops any repeated id.
                List<ElementId> mergedList = listRebarIds.Union(listRebarInSystemIds).Union(listFabricSheetIds).ToList();

                return mergedList;

            }
            else
            {
                List<ElementId> res = new List<ElementId>();

                // Unfiltered branch: every reinforcement element of the three classes found in
                // coll is returned, whatever its type or host.
                IEnumerable<Element> temp = rebarColl.Union(rebarSystemColl).Union(fabricSheetSystemColl);

                foreach (Element el in temp)
                {
                    res.Add(el.Id);
                }

                return res;
            }
        }


        /// <summary>
        /// Makes the same selection as rebarList but returns the Element objects themselves rather
        /// than their ids; the same example yields the elements A, B and the fabric sheet instead
        /// of ids.
        /// </summary>
        public static List<Element> rebarListElement(Element elem, bool onlyCategoryHost, IEnumerable<Element> coll)
        {
            ElementId hostId = null;
            List<ElementId> listId = new List<ElementId>();

            foreach (Element el in coll) listId.Add(el.Id);

            if (elem.GetType() == typeof(RebarInSystem))
            {

                RebarInSystem rebarInSystem = elem as RebarInSystem;

                hostId = rebarInSystem.GetHostId();
            }


            if (elem.GetType() == typeof(Rebar))
            {
                Rebar rebar = elem as Rebar;
                hostId = rebar.GetHostId();
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                FabricSheet fabricSheet = elem as FabricSheet;
                hostId = fabricSheet.HostId;
            }


            Document doc = elem.Document;

            Category hostCategory = doc.GetElement(hostId).Category;

            ElementId typeElem = elem.GetTypeId();

            ElementClassFilter filterRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter filterRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter filterFabric = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector collectorRebar = new FilteredElementCollector(doc);

            FilteredElementCollector collectorRebarInSystem = new FilteredElementCollector(doc);

            FilteredElementCollector collectorFabricSheet = new FilteredElementCollector(doc);

            IEnumerable<Element> rebarColl = collectorRebar.
                WherePasses(filterRebar).WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));

            IEnumerable<Element> rebarSystemColl = collectorRebarInSystem.WherePasses(filterRebarInSystem).
                WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));

            IEnumerable<Element> fabricSheetSystemColl = collectorFabricSheet.WherePasses(filterFabric).
                WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));


            List<Element> listRebars = new List<Element>();
            List<Element> listRebarsInSystem = new List<Element>();
            List<Element> listFabricSheets = new List<Element>();

            if (onlyCategoryHost)
            {
                foreach (Element el in rebarColl)
                {
                    // Elements are cast straight from the collector result instead of being
                    // fetched again by id.
                    Rebar rebar = el as Rebar;

                    ElementId hostRebarId = rebar.GetHostId();

                    Category hostRebarCategory = doc.GetElement(hostRebarId).Category;

                    if (rebar.GetTypeId() == typeElem)
                    {
                        if (hostRebarCategory.Id == hostCategory.Id)
                            listRebars.Add(el);
                    }
                }

                foreach (Element el in rebarSystemColl)
                {
                    RebarInSystem rebarInSystem = el as RebarInSystem;

                    ElementId hostRebarInSystemId = rebarInSystem.GetHostId();

                    Category hostRebarInSystemCategory = doc.GetElement(hostRebarInSystemId).Category;

                    if (rebarInSystem.GetTypeId() == typeElem)
                    {
                        if (hostRebarInSystemCategory.Id == hostCategory.Id)
                            listRebarsInSystem.Add(el);
                    }
                }

                foreach (Element el in fabricSheetSystemColl)
                {
                    FabricSheet fabricSheet = el as FabricSheet;

                    ElementId hostFabricSheetId = fabricSheet.HostId;

                    Category hostFabricSheetCategory = doc.GetElement(hostFabricSheetId).Category;

                    if (fabricSheet.GetTypeId() == typeElem)
                    {
                        if (hostFabricSheetCategory.Id == hostCategory.Id)
                            listFabricSheets.Add(el);
                    }
                }

                // Union over Element uses that class's equality; since the three lists hold
                // elements of different classes, merging them loses nothing.
                List<Element> mergedList = listRebars.Union(listRebarsInSystem).Union(listFabricSheets).ToList();

                return mergedList;

            }
            else
            {
                List<Element> res = new List<Element>();

                // The three deferred queries are enumerated here, one after another, and each
                // element is copied into the result list.
                IEnumerable<Element> temp = rebarColl.Union(rebarSystemColl).Union(fabricSheetSystemColl);

                foreach (Element el in temp)
                {
                    res.Add(el);
                }

                return res;
            }
        }


        /// <summary>
        /// Overload that takes candidate ids instead of elements, returns ids, and applies the same
        /// type and host-category test as rebarList. listId is tested with Enumerable.Contains for
        /// each document element, so a lazily built sequence is enumerated again on every test.
        /// </summary>
        public static List<ElementId> rebarListElement(Element elem, bool onlyCategoryHost, IEnumerable<ElementId> listId)
        {
            ElementId hostId = null;
           
            if (elem.GetType() == typeof(RebarInSystem))
            {

                RebarInSystem rebarInSystem = elem as RebarInSystem;

                hostId = rebarInSystem.GetHostId();
            }

            if (elem.GetType() == typeof(Rebar))
            {
                Rebar rebar = elem as Rebar;
                hostId = rebar.GetHostId();
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                FabricSheet fabricSheet = elem as FabricSheet;
                hostId = fabricSheet.HostId;
            }

            Document doc = elem.Document;

            // The host lookup depends on elem being exactly a Rebar, RebarInSystem or FabricSheet,
            // the only cases that assign hostId above.
            Category hostCategory = doc.GetElement(hostId).Category;

            ElementId typeElem = elem.GetTypeId();

            ElementClassFilter filterRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter filterRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter filterFabric = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector collectorRebar = new FilteredElementCollector(doc);

            FilteredElementCollector collectorRebarInSystem = new FilteredElementCollector(doc);

            FilteredElementCollector collectorFabricSheet = new FilteredElementCollector(doc);

            IEnumerable<Element> rebarColl = collectorRebar.
                WherePasses(filterRebar).WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));

            IEnumerable<Element> rebarSystemColl = collectorRebarInSystem.WherePasses(filterRebarInSystem).
                WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));

            IEnumerable<Element> fabricSheetSystemColl = collectorFabricSheet.WherePasses(filterFabric).
                WhereElementIsNotElementType().Where(e => listId.Contains(e.Id));


            List<ElementId> listRebarIds = new List<ElementId>();
            List<ElementId> listRebarInSystemIds = new List<ElementId>();
            List<ElementId> listFabricSheetIds = new List<ElementId>();


            // The filtered loops below compare type first and host category second; an element
            // failing either test is not added.
            if (onlyCategoryHost)
            {
                foreach (Element el in rebarColl)
                {
                    Rebar rebar = el as Rebar;

                    ElementId hostRebarId = rebar.GetHostId();

                    Category hostRebarCategory = doc.GetElement(hostRebarId).Category;

                    if (rebar.GetTypeId() == typeElem)
                    {
                        if (hostRebarCategory.Id == hostCategory.Id)
                            listRebarIds.Add(el.Id);
                    }
                }

                foreach (Element el in rebarSystemColl)
                {
                    RebarInSystem rebarInSystem = el as RebarInSystem;

                    ElementId hostRebarInSystemId = rebarInSystem.GetHostId();

                    Category hostRebarInSystemCategory = doc.GetElement(hostRebarInSystemId).Category;

                    if (rebarInSystem.GetTypeId() == typeElem)
                    {
                        if (hostRebarInSystemCategory.Id == hostCategory.Id)
                            listRebarInSystemIds.Add(el.Id);
                    }
                }

                foreach (Element el in fabricSheetSystemColl)
                {
                    FabricSheet fabricSheet = el as FabricSheet;

                    ElementId hostFabricSheetId = fabricSheet.HostId;

                    Category hostFabricSheetCategory = doc.GetElement(hostFabricSheetId).Category;

                    if (fabricSheet.GetTypeId() == typeElem)
                    {
                        if (hostFabricSheetCategory.Id == hostCategory.Id)
                            listFabricSheetIds.Add(el.Id);
                    }
                }

                List<ElementId> mergedList = listRebarIds.Union(listRebarInSystemIds).Union(listFabricSheetIds).ToList();

                return mergedList;

            }
            else
            {
                List<ElementId> res = new List<ElementId>();

                // Unfiltered branch: collects ids of all three classes whose id appears in listId,
                // without looking at type or host.
                IEnumerable<Element> temp = rebarColl.Union(rebarSystemColl).Union(fabricSheetSystemColl);

                foreach (Element el in temp)
                {
                    res.Add(el.Id);
                }

                return res;
            }
        }


        /// <summary>
        /// Treats elem as a host and returns the ids of every Rebar, RebarInSystem and FabricSheet
        /// in the document whose host id equals elem.Id. For example, a wall holding two rebars and
        /// one fabric sheet yields those three ids, and an element that hosts nothing yields an
        /// empty list.
        /// </summary>
        public static IEnumerable<ElementId> GetRebarList(Element elem)
        {
            Document doc = elem.Document;

            ElementId hostId = elem.Id;

            ElementClassFilter filterRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter filterRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            ElementClassFilter filterFabric = new ElementClassFilter(typeof(FabricSheet));

            FilteredElementCollector collectorRebar = new FilteredElementCollector(doc);

            FilteredElementCollector collectorRebarInSystem = new FilteredElementCollector(doc);

            FilteredElementCollector collectorFabricSheet = new FilteredElementCollector(doc);

            // ToElements materializes each class's full list, so every reinforcement element of
            // the document is visited in the loop below.
            IList<Element> rebarColl = collectorRebar.
                WherePasses(filterRebar).WhereElementIsNotElementType().ToElements();

            IList<Element> rebarSystemColl = collectorRebarInSystem.WherePasses(filterRebarInSystem).
                WhereElementIsNotElementType().ToElements();

            IList<Element> fabricSheetSystemColl = collectorFabricSheet.WherePasses(filterFabric).
                WhereElementIsNotElementType().ToElements();


            List<ElementId> res = new List<ElementId>();

            foreach (Element el in rebarColl.Union(rebarSystemColl).Union(fabricSheetSystemColl))
            {
                try
                {
                    // Type tests run FabricSheet first, then RebarInSystem, then Rebar; each
                    // collected element belongs to one of these classes, so one branch applies to
                    // it.
                    if (el is FabricSheet)
                    {
                        FabricSheet fabricSheet = el as FabricSheet;

                        // FabricSheet reports its host through the HostId property, while the
                        // rebar classes use GetHostId().
                        if (fabricSheet.HostId == hostId)
                            res.Add(el.Id);
                    }

                    else if (el is RebarInSystem)
                    {
                        RebarInSystem rebarInSystem = el as RebarInSystem;

                        if (rebarInSystem.GetHostId() == hostId)
                            res.Add(el.Id);
                    }


                    else if (el is Rebar)
                    {
                        Rebar rebar = el as Rebar;

                        if (rebar.GetHostId() == hostId)
                            res.Add(el.Id);
                    }
                }
                catch (Exception)
                {

                    // An exception while reading one element's host skips only that element, so
                    // the scan continues over the rest.
                    continue;
                }
            }

            return res;



        }

        /// <summary>
        /// Returns the category id of the element that hosts a Rebar, RebarInSystem or FabricSheet,
        /// found by fetching the host from the document; any other class returns null.
        /// </summary>
        public static ElementId GetHostCategoryId(Element elem)
        {
            Rebar rebar = null;
            RebarInSystem rebarInSystem = null;
            FabricSheet fabricSheet = null;

            Document doc = elem.Document;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarInSystem = elem as RebarInSystem;

                return doc.GetElement(rebarInSystem.GetHostId()).Category.Id;
            }
            if (elem.GetType() == typeof(Rebar))
            {
                rebar = elem as Rebar;

                return doc.GetElement(rebar.GetHostId()).Category.Id;
            }

            if (elem.GetType() == typeof(FabricSheet))
            {
                fabricSheet = elem as FabricSheet;

                return doc.GetElement(fabricSheet.HostId).Category.Id;
            }

            return null;
        }


        /// <summary>
        /// Returns the host id for Rebar and RebarInSystem only; a FabricSheet or any other class
        /// returns null.
        /// </summary>
        public static ElementId GetHostId(Element elem)
        {

            if (elem.GetType() == typeof(RebarInSystem))
            {
                RebarInSystem rebarInSystem = elem as RebarInSystem;

                return rebarInSystem.GetHostId();
            }
            if (elem.GetType() == typeof(Rebar))
            {
                Rebar rebar = elem as Rebar;

                return rebar.GetHostId();
            }            

            return null;
        }

        /// <summary>
        /// Returns the rebar shape id, read from the RebarShapeId property for RebarInSystem and
        /// from GetShapeId() for Rebar; other classes, FabricSheet included, return null.
        /// </summary>
        public static ElementId GetShapeRebars(Element elem)
        {

            if (elem.GetType() == typeof(RebarInSystem))
            {
                RebarInSystem rebarInSystem = elem as RebarInSystem;

                return rebarInSystem.RebarShapeId;
            }
            if (elem.GetType() == typeof(Rebar))
            {
                Rebar rebar = elem as Rebar;

                return rebar.GetShapeId();
            }

            return null;
        }


        /// <summary>
        /// Returns el's type id and, through out parameters, its rebar shape id and its host's
        /// category id. A FabricSheet gets only the host category and keeps shape -1. Any other
        /// class leaves both out values at -1 while its type id is still returned.
        /// </summary>
        public static ElementId GetTypeIdShapeCategoryHostRebars(Element el, out ElementId shapeId, out ElementId categoryHostId)
        {
            Document doc = el.Document;

            // Out parameters must be assigned on every path, so both start as ElementId(-1) before
            // the class checks.
            shapeId = new ElementId(-1);

            categoryHostId = new ElementId(-1);

            if (el.GetType() == typeof(RebarInSystem))
            {
                RebarInSystem rebarInSystem = el as RebarInSystem;

                shapeId = rebarInSystem.RebarShapeId;

                categoryHostId = doc.GetElement(rebarInSystem.GetHostId()).Category.Id;

            }
            else if (el.GetType() == typeof(Rebar))
            {
                shapeId = (el as Rebar).GetShapeId();

                categoryHostId = doc.GetElement((el as Rebar).GetHostId()).Category.Id;


            }
            else if (el.GetType() == typeof(FabricSheet))
            {
                // FabricSheet has no rebar shape here, so only the host category is filled in.
                categoryHostId = doc.GetElement((el as FabricSheet).HostId).Category.Id;

            }

            return el.GetTypeId();


        }

        /// <summary>
        /// Starting from a Rebar or RebarInSystem, returns ids of all Rebar and RebarInSystem
        /// elements in the document that share its host and its type id, elem itself included. Any
        /// other class, FabricSheet included, returns null rather than an empty list.
        /// </summary>
        public static List<ElementId> GetRebarListTypeElementHost(Element elem)
        {
            ElementId hostElementId = null;

            Rebar rebar = null;

            RebarInSystem rebarInSystem = null;

            if (elem.GetType() == typeof(RebarInSystem))
            {
                rebarInSystem = elem as RebarInSystem;

                hostElementId = rebarInSystem.GetHostId();
            }
            else if (elem.GetType() == typeof(Rebar))
            {

                rebar = elem as Rebar;

                hostElementId = rebar.GetHostId();
            }
            else return null;

            Document doc = elem.Document;

            List<ElementId> res = new List<ElementId>();

            // Candidates must carry this same type id as well as the same host.
            ElementId typeElem = elem.GetTypeId();

            ElementClassFilter filterRebar = new ElementClassFilter(typeof(Rebar));

            ElementClassFilter filterRebarInSystem = new ElementClassFilter(typeof(RebarInSystem));

            FilteredElementCollector collectorRebar = new FilteredElementCollector(doc);

            FilteredElementCollector collectorRebarInSystem = new FilteredElementCollector(doc);

            // Only ids are collected here; each candidate is fetched by id inside the predicates
            // below.
            ICollection<ElementId> rebarColl = collectorRebar.
                WherePasses(filterRebar).WhereElementIsNotElementType().ToElementIds();

            ICollection<ElementId> rebarSystemColl = collectorRebarInSystem.WherePasses(filterRebarInSystem).
                WhereElementIsNotElementType().ToElementIds();

            // The is check guards the cast, then both host id and type id must match;
            // doc.GetElement runs up to three times per id. The predicate is deferred until ToList
            // below evaluates it.
            IEnumerable<ElementId> listRebarIds =
                rebarColl.Where(elId => doc.GetElement(elId) is Rebar &&
                (doc.GetElement(elId) as Rebar).GetHostId() == hostElementId &&
                doc.GetElement(elId).GetTypeId() == typeElem);

            // Same test for RebarInSystem ids: class check, then matching host id and type id.
            IEnumerable<ElementId> listRebarInSystemIds =
                rebarSystemColl.Where(elId => doc.GetElement(elId) is RebarInSystem &&
                (doc.GetElement(elId) as RebarInSystem).GetHostId() == hostElementId && doc.GetElement(elId).GetTypeId() == typeElem);


            // Rebar and RebarInSystem ids cannot coincide, so Union simply combines both lists,
            // and ToList forces both deferred predicates to run.
            return listRebarIds.Union(listRebarInSystemIds).
                ToList();



        }

    }
}
