// Stand-in for Autodesk Revit's API: element collectors and filters over the in-memory model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter
    {
        internal abstract bool Pass(Element e);
        public bool PassesFilter(Element e) => Pass(e);
        public bool PassesFilter(Document d, ElementId id) => Pass(d.GetElement(id));
    }
    public abstract partial class ElementQuickFilter : ElementFilter { }
    public abstract partial class ElementSlowFilter : ElementFilter { }

    public partial class ElementClassFilter : ElementQuickFilter
    {
        readonly Type type; readonly bool inverted;
        public ElementClassFilter(Type t) : this(t, false) { }
        public ElementClassFilter(Type t, bool inverted) { type = t; this.inverted = inverted; }
        internal override bool Pass(Element e) => type.IsInstanceOfType(e) != inverted;
    }
    public partial class ElementCategoryFilter : ElementQuickFilter
    {
        readonly long cat; readonly bool inverted;
        public ElementCategoryFilter(BuiltInCategory c) : this(c, false) { }
        public ElementCategoryFilter(BuiltInCategory c, bool inverted) { cat = (int)c; this.inverted = inverted; }
        public ElementCategoryFilter(ElementId c) { cat = c.Value; }
        internal override bool Pass(Element e) => (e.Category?.Id.Value == cat) != inverted;
    }
    public partial class ElementParameterFilter : ElementSlowFilter
    {
        readonly FilterRule rule;
        public ElementParameterFilter(FilterRule r) { rule = r; }
        internal override bool Pass(Element e) => rule.Pass(e);
    }
    public abstract partial class FilterRule { internal abstract bool Pass(Element e); }

    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        IEnumerable<Element> items;
        /// <summary>
        /// Enumerating a collector that has no filter applied yields every element of the document
        /// here, whereas Revit throws an InvalidOperationException until at least one filter is
        /// applied.
        /// </summary>
        public FilteredElementCollector(Document document) { doc = document; items = document.Elements.Values; }
        // the elements visible in the view: those hidden in it are left out
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            var view = (View)document.GetElement(viewId);
            items = items.Where(e => !(e is ElementType) && !(e is View) && e.Category != null && (e.Data["ViewId"] == null || e.Ref("ViewId") == viewId) && !e.IsHidden(view));
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> ids) : this(document)
        {
            var set = new HashSet<ElementId>(ids);
            items = items.Where(e => set.Contains(e.Id));
        }
        FilteredElementCollector Where(Func<Element, bool> f) { items = items.Where(f).ToList(); return this; }
        public FilteredElementCollector OfClass(Type t) => Where(t.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory c) => Where(e => e.Category?.BuiltInCategory == c);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WherePasses(ElementFilter f) => Where(f.Pass);
        public IList<Element> ToElements() => items.ToList();
        public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
