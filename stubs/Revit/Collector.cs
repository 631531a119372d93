// Stand-in for Autodesk Revit API (RevitAPI.dll): FilteredElementCollector and the element filters the add-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Finds the elements of a document that pass all its filters, in id order.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document m_document;
        private readonly List<ElementFilter> m_filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) => m_document = document;

        public FilteredElementCollector(Document document, ElementId viewId)
            : this(document)
        {
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            m_filters.Add(filter);
            return this;
        }

        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter(false));

        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        public IList<Element> ToElements() => this.ToList();

        public FilteredElementIterator GetElementIterator() => new FilteredElementIterator(GetEnumerator());

        public IEnumerator<Element> GetEnumerator() => m_document.Elements().Where(e => m_filters.All(f => f.Passes(e))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Walks the elements a collector found.</summary>
    public class FilteredElementIterator
    {
        private readonly IEnumerator<Element> m_elements;

        internal FilteredElementIterator(IEnumerator<Element> elements) => m_elements = elements;

        public Element Current => m_elements.Current;

        public bool MoveNext() => m_elements.MoveNext();
    }

    /// <summary>A test an element passes or not.</summary>
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    /// <summary>Passes elements of a class or of a class derived from it.</summary>
    public class ElementClassFilter : ElementFilter
    {
        private readonly Type m_type;

        public ElementClassFilter(Type type) => m_type = type;

        internal override bool Passes(Element element) => m_type.IsInstanceOfType(element);
    }

    /// <summary>Passes elements of a category.</summary>
    public class ElementCategoryFilter : ElementFilter
    {
        private readonly int m_category;

        public ElementCategoryFilter(BuiltInCategory category) => m_category = (int)category;

        public ElementCategoryFilter(ElementId categoryId) => m_category = categoryId.IntegerValue;

        internal override bool Passes(Element element) => element.Category != null && element.Category.Id.IntegerValue == m_category;
    }

    /// <summary>Passes element types, or with inverted true everything else.</summary>
    public class ElementIsElementTypeFilter : ElementFilter
    {
        private readonly bool m_inverted;

        public ElementIsElementTypeFilter(bool inverted) => m_inverted = inverted;

        internal override bool Passes(Element element) => element is ElementType != m_inverted;
    }

    /// <summary>Passes elements that pass any of its filters.</summary>
    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> m_filters;

        public LogicalOrFilter(IList<ElementFilter> filters) => m_filters = filters.ToList();

        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) => m_filters = new List<ElementFilter> { filter1, filter2 };

        internal override bool Passes(Element element) => m_filters.Any(f => f.Passes(element));
    }
}
