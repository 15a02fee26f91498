// Stand-in for the Revit API (Autodesk.Revit.DB): BindingMap, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// The project's parameter bindings. Inserting one gives every element of its categories (the
    /// instances, or the types for a type binding) the parameter, empty, unless it has one of that name.
    /// </summary>
    public class BindingMap
    {
        private readonly Document document;
        private readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();

        internal BindingMap(Document document) { this.document = document; }

        public int Size => bindings.Count;

        public bool Contains(Definition key) => bindings.ContainsKey(key.Name);

        public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.INVALID);

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (!document.IsModifiable) throw new Exceptions.ModificationOutsideTransactionException("The document is not in a transaction.");
            if (bindings.ContainsKey(key.Name) || !(item is ElementBinding binding)) return false;
            bindings[key.Name] = item;
            var categories = binding.Categories.Cast<Category>().ToList();
            var storage = (key as ExternalDefinition)?.StorageType ?? StorageType.Double;
            storageTypes[key.Name] = storage;
            firstNewId[key.Name] = document.Elements.Select(e => e.Id.IntegerValue).DefaultIfEmpty(0).Max() + 1;
            foreach (var e in document.Elements.ToList())
            {
                if (!categories.Contains(e.Category) || (e is ElementType) != (item is TypeBinding) || e.LookupParameter(key.Name) != null) continue;
                e.Touch();
                e.AddParameter(key.Name, storage, null);
            }
            return true;
        }

        /// <summary>
        /// Gives an element made after a binding was inserted the bound parameters of its category
        /// (empty), as Revit does for every element of a bound category.
        /// </summary>
        internal void AddBoundParameters(Element element)
        {
            if (bindings.Count == 0 || element.Category == null) return;
            foreach (var pair in bindings)
            {
                if (!(pair.Value is ElementBinding binding) || (element is ElementType) != (pair.Value is TypeBinding)) continue;
                // Elements there when the binding was inserted got it then.
                if (element.Id == null || element.Id.IntegerValue < firstNewId[pair.Key]) continue;
                if (element.stored.Any(p => p.Definition.Name == pair.Key) || !binding.Categories.Cast<Category>().Contains(element.Category)) continue;
                storageTypes.TryGetValue(pair.Key, out var storage);
                element.AddParameter(pair.Key, storage, null);
            }
        }

        private readonly Dictionary<string, StorageType> storageTypes = new Dictionary<string, StorageType>();
        private readonly Dictionary<string, int> firstNewId = new Dictionary<string, int>();
    }
}
