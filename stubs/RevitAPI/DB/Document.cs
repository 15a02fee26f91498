// Stand-in for the Revit API (Autodesk.Revit.DB): Document, an in-memory model read from and saved to a plain JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ApplicationServices = Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A model: elements by id. Changes need an open transaction; each transaction keeps an undo
    /// log of the element states it changed, so RollBack restores them.
    /// </summary>
    public class Document : IDisposable
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private int nextId = 1;
        private readonly List<Action> undoLog = new List<Action>();
        private readonly Stack<HashSet<Element>> scopes = new Stack<HashSet<Element>>();
        private bool loading;

        internal Document(ApplicationServices.Application application)
        {
            Application = application;
            Create = new Creation.Document(this);
        }

        public ApplicationServices.Application Application { get; }
        public Creation.Document Create { get; }
        public string PathName { get; private set; } = "";
        public string Title => Path.GetFileNameWithoutExtension(PathName);
        /// <summary>
        /// Always false in this stub; in Revit it is true for a family document.
        /// </summary>
        public bool IsFamilyDocument => false;
        public bool IsModified { get; private set; }
        public bool IsModifiable => scopes.Count > 0;
        /// <summary>
        /// Always false in this stub; Revit gives true for a document opened read-only.
        /// </summary>
        public bool IsReadOnly => false;

        private View activeView;
        /// <summary>The view the user works in: set by the host, or by UIDocument.ActiveView.</summary>
        public View ActiveView { get => activeView; internal set => activeView = value; }

        public ProjectInfo ProjectInformation => elements.Values.OfType<ProjectInfo>().FirstOrDefault();

        internal IEnumerable<Element> Elements => elements.Values;

        // ---- lookup ----

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        // ---- changes ----

        /// <summary>Adds a new element, giving it the next free id.</summary>
        internal T AddElement<T>(T element) where T : Element
        {
            RequireTransaction();
            element.Document = this;
            element.Id = new ElementId(nextId++);
            elements[element.Id.IntegerValue] = element;
            IsModified = true;
            undoLog.Add(() => elements.Remove(element.Id.IntegerValue));
            scopes.Peek().Add(element);
            return element;
        }

        /// <summary>Records the state of an element before it changes, for RollBack.</summary>
        internal void BeforeChange(Element element)
        {
            if (loading || element.Document != this || !elements.ContainsKey(element.Id.IntegerValue)) return;
            RequireTransaction();
            IsModified = true;
            if (!scopes.Peek().Add(element)) return;
            var state = new JObject();
            element.Write(state);
            undoLog.Add(() => { loading = true; try { element.Read(state); } finally { loading = false; } });
        }

        private void RequireTransaction()
        {
            if (loading) return;
            if (scopes.Count == 0)
                throw new ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            RequireTransaction();
            var deleted = new List<ElementId>();
            var queue = new Queue<Element>(elementIds.Select(GetElement).Where(e => e != null));
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                if (!elements.ContainsKey(e.Id.IntegerValue)) continue;
                foreach (var dependent in e.OnDeleting()) queue.Enqueue(dependent);
                BeforeChange(e);
                elements.Remove(e.Id.IntegerValue);
                undoLog.Add(() => elements[e.Id.IntegerValue] = e);
                deleted.Add(e.Id);
            }
            if (elementIds.Count > 0 && deleted.Count == 0)
                throw new Exceptions.ArgumentException("The element does not exist in the document.");
            return deleted;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Revit's Regenerate brings geometry and dependent
        /// elements up to date after changes.
        /// </summary>
        public void Regenerate() { }

        // ---- transactions (called by Transaction, SubTransaction and TransactionGroup) ----

        internal bool InTransaction { get; private set; }
        private int transactionMark;

        internal int BeginScope(bool isTransaction)
        {
            if (isTransaction)
            {
                if (InTransaction) throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted. Another transaction already started and has not been completed.");
                InTransaction = true;
                transactionMark = undoLog.Count;
            }
            scopes.Push(new HashSet<Element>());
            return undoLog.Count;
        }

        internal void EndScope(int mark, bool commit, bool isTransaction)
        {
            var scope = scopes.Pop();
            if (commit && scopes.Count > 0) scopes.Peek().UnionWith(scope);
            if (!commit) UndoTo(mark);
            if (isTransaction) InTransaction = false;
        }

        /// <summary>Undoes the log back to a mark, as a group's RollBack does.</summary>
        internal void UndoTo(int mark)
        {
            for (int i = undoLog.Count - 1; i >= mark; i--) undoLog[i]();
            undoLog.RemoveRange(mark, undoLog.Count - mark);
        }

        internal int LogMark => undoLog.Count;

        /// <summary>Rolls back a transaction left open, with its sub-transactions, as Revit does when a command ends by an exception.</summary>
        internal void RollBackOpenTransaction()
        {
            if (!InTransaction) return;
            scopes.Clear();
            UndoTo(transactionMark);
            InTransaction = false;
        }

        // ---- families ----

        /// <summary>Loads a placeholder family file (the JSON form of an .rfa); false if it is already loaded.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            RequireTransaction();
            var o = JObject.Parse(File.ReadAllText(ModelFiles.Resolve(filename), Encoding.UTF8));
            var name = (string)o["family"] ?? Path.GetFileNameWithoutExtension(filename);
            family = elements.Values.OfType<Family>().FirstOrDefault(f => f.Name == name);
            if (family != null) return false;
            family = Family.Load(this, name, o);
            return true;
        }

        public bool LoadFamily(string filename) => LoadFamily(filename, out _);

        // ---- the model file ----

        internal static Document Open(ApplicationServices.Application app, string path)
        {
            var doc = new Document(app) { PathName = Path.GetFullPath(path), loading = true };
            var root = JObject.Parse(File.ReadAllText(path, Encoding.UTF8));
            foreach (JObject o in (JArray)root["elements"])
            {
                var e = ModelFiles.NewElement((string)o["class"]);
                e.Document = doc;
                e.Id = new ElementId((int)o["id"]);
                doc.elements[e.Id.IntegerValue] = e;
                doc.nextId = Math.Max(doc.nextId, e.Id.IntegerValue + 1);
            }
            // Types first: instances copy their family's connectors when they are read.
            foreach (JObject o in ((JArray)root["elements"]).OrderBy(o => doc.elements[(int)o["id"]] is ElementType ? 0 : 1))
                doc.elements[(int)o["id"]].Read(o);
            doc.loading = false;
            doc.ActiveView = doc.GetElement(ModelJson.Id(root["activeView"])) as View
                ?? doc.elements.Values.OfType<ViewPlan>().FirstOrDefault();
            return doc;
        }

        /// <summary>The whole model in its JSON form.</summary>
        internal JObject ToJson()
        {
            var list = new JArray();
            foreach (var e in elements.Values)
            {
                var o = new JObject();
                e.Write(o);
                list.Add(o);
            }
            var root = new JObject();
            if (ActiveView != null) root["activeView"] = ActiveView.Id.IntegerValue;
            root["elements"] = list;
            return root;
        }

        public void SaveAs(string filepath)
        {
            // Writes over an existing file without error; Revit's SaveAs refuses a path that
            // already exists unless SaveAsOptions.OverwriteExistingFile is set.
            File.WriteAllText(filepath, ToJson().ToString(Formatting.Indented), new UTF8Encoding(false));
            PathName = Path.GetFullPath(filepath);
            IsModified = false;
        }

        /// <summary>
        /// The options are ignored in this stub, so OverwriteExistingFile and the other settings
        /// change nothing.
        /// </summary>
        public void SaveAs(string filepath, SaveAsOptions options) => SaveAs(filepath);

        public void Save() => SaveAs(PathName);

        public bool Close(bool saveModified) { if (saveModified && IsModified) Save(); return true; }

        public void Dispose() { }

        private BindingMap parameterBindings;

        /// <summary>The project's parameter bindings.</summary>
        public BindingMap ParameterBindings => parameterBindings ?? (parameterBindings = new BindingMap(this));
    

        public Settings Settings => new Settings(this);
    }
}




