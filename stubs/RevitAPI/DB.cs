// Stand-in for Revit's API (RevitAPI.dll): Revit is the host program and is not rebuilt. Only the
// types and members that ixdetro calls are here; a family document keeps its state in memory and
// SaveAs writes it as plain text, which is the .rfa on this machine.
namespace Autodesk.Revit.Attributes
{
    using System;

    public enum TransactionMode { Manual }

    public enum RegenerationOption { Manual }

    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using System.IO;

    using Autodesk.Revit.DB;

    public class Application
    {
        public DocumentSet Documents { get; } = new DocumentSet();

        /// <summary>
        /// The template's non-empty lines name the views of the new family document, which stays
        /// open in Documents until it is closed; a missing template throws.
        /// </summary>
        public Document NewFamilyDocument(string template)
        {
            Document document = new Document { application = this };
            Documents.documents.Add(document);
            foreach (string line in File.ReadAllLines(template))
            {
                if (line.Trim() != "")
                    document.add(new View { Name = line.Trim() });
            }
            return document;
        }
    }
}

namespace Autodesk.Revit.DB
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public enum BuiltInParameter { OMNICLASS_CODE, FAMILY_ROOM_CALCULATION_POINT, FAMILY_WORK_PLANE_BASED }

    public enum BuiltInParameterGroup { PG_DATA, PG_IDENTITY_DATA }

    public enum ParameterType { Integer, Text }

    public enum ImportColorMode { Inverted }

    public enum FailureSeverity { Warning, Error }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public class ElementSet { }

    public class DocumentSet
    {
        internal List<Document> documents = new List<Document>();

        public int Size { get { return documents.Count; } }
    }

    public class ElementId
    {
        internal int value;

        public ElementId(int value) { this.value = value; }
    }

    public class Element
    {
        public ElementId Id { get; internal set; }
        public string Name { get; set; }
    }

    public class View : Element { }

    public class Document
    {
        private List<Element> elements = new List<Element>();
        internal Autodesk.Revit.ApplicationServices.Application application;

        public FamilyManager FamilyManager { get; } = new FamilyManager();
        public Family OwnerFamily { get; } = new Family();

        internal Element add(Element element)
        {
            element.Id = new ElementId(elements.Count);
            elements.Add(element);
            return element;
        }

        internal IEnumerable<Element> of_class(Type type)
        {
            return elements.Where(e => e.GetType() == type);
        }

        public Element GetElement(ElementId id)
        {
            return elements[id.value];
        }

        /// <summary>
        /// Records the drawing as an element of the document, placed in the view.
        /// </summary>
        public bool Import(string file, DWGImportOptions options, View view, out ElementId id)
        {
            // The drawing file is never opened here, so an empty or missing .dwg still imports and
            // the call always returns true, unlike Revit, which reads the DWG and fails on a file
            // it cannot import.
            id = add(new Element { Name = file + " in " + view.Name }).Id;
            return true;
        }

        public void SaveAs(string path)
        {
            List<string> lines = new List<string>();
            lines.AddRange(FamilyManager.types.Select(t => "type: " + t));
            lines.AddRange(FamilyManager.parameters.Select(p => "parameter: " + p));
            lines.AddRange(OwnerFamily.parameters.Where(p => p.Value.value != null).Select(p => p.Key + ": " + p.Value.value));
            lines.AddRange(of_class(typeof(Element)).Select(e => "import: " + e.Name));
            File.WriteAllLines(path, lines);
        }

        public bool Close(bool saveModified)
        {
            // saveModified is ignored and nothing is written, unlike Revit, where Close(true)
            // saves a modified document before closing it.
            return application.Documents.documents.Remove(this);
        }
    }

    public class FilteredElementCollector
    {
        private Document document;
        private Type type = typeof(Element);

        public FilteredElementCollector(Document document) { this.document = document; }

        public FilteredElementCollector OfClass(Type type)
        {
            this.type = type;
            return this;
        }

        public ICollection<ElementId> ToElementIds()
        {
            return document.of_class(type).Select(e => e.Id).ToList();
        }
    }

    public class Family
    {
        internal Dictionary<BuiltInParameter, Parameter> parameters = new Dictionary<BuiltInParameter, Parameter>();

        public Parameter get_Parameter(BuiltInParameter id)
        {
            // Any built-in parameter is made on first request here, unlike Revit, whose
            // get_Parameter gives null for a parameter the element does not have.
            if (!parameters.ContainsKey(id))
                parameters[id] = new Parameter();
            return parameters[id];
        }
    }

    public class Parameter
    {
        internal object value;

        public bool Set(string value)
        {
            this.value = value;
            return true;
        }

        public bool Set(int value)
        {
            this.value = value;
            return true;
        }
    }

    public class FamilyParameter
    {
        internal string name;
        internal BuiltInParameterGroup group;
        internal ParameterType type;
        internal bool is_instance;

        public override string ToString()
        {
            return String.Format("{0}, {1}, {2}, {3}", name, group, type, is_instance ? "instance" : "type");
        }
    }

    public class FamilyManager
    {
        internal List<string> types = new List<string>();
        internal List<FamilyParameter> parameters = new List<FamilyParameter>();

        public void NewType(string name)
        {
            types.Add(name);
        }

        // As in Revit, a name with any of \ : { } [ ] | ; < > ? ` ~ throws.
        public FamilyParameter AddParameter(string name, BuiltInParameterGroup group, ParameterType type, bool isInstance)
        {
            if (name.IndexOfAny("\\:{}[]|;<>?`~".ToCharArray()) >= 0)
                throw new ArgumentException("invalid parameter name : " + name);
            FamilyParameter parameter = new FamilyParameter { name = name, group = group, type = type, is_instance = isInstance };
            parameters.Add(parameter);
            return parameter;
        }

        public FamilyParameter get_Parameter(string name)
        {
            return parameters.Find(p => p.name == name);
        }
    }

    public class DWGImportOptions
    {
        public bool AutoCorrectAlmostVHLines { get; set; }
        public ImportColorMode ColorMode { get; set; }
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
        public bool Compact { get; set; }
    }

    public class Transaction : IDisposable
    {
        public Transaction(Document document, string name) { }

        /// <summary>
        /// Start, Commit and RollBack do nothing here, so changes stay even after RollBack, unlike
        /// Revit, where RollBack undoes them; a failures preprocessor set through the options is
        /// never called either, while Revit runs it during commit.
        /// </summary>
        public void Start() { }

        public void Commit() { }

        public void RollBack() { }

        public FailureHandlingOptions GetFailureHandlingOptions() { return new FailureHandlingOptions(); }

        public void SetFailureHandlingOptions(FailureHandlingOptions options) { }

        public void Dispose() { }
    }

    public class FailureHandlingOptions
    {
        public void SetClearAfterRollback(bool clear) { }

        public void SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        private FailureSeverity severity;

        public FailureMessageAccessor(FailureSeverity severity) { this.severity = severity; }

        public FailureSeverity GetSeverity() { return severity; }
    }

    /// <summary>
    /// Made from a list of failures, so a test can play Revit's part in calling a preprocessor;
    /// deleting removes from that list.
    /// </summary>
    public class FailuresAccessor
    {
        private List<FailureMessageAccessor> failures;

        public FailuresAccessor(List<FailureMessageAccessor> failures) { this.failures = failures; }

        public IList<FailureMessageAccessor> GetFailureMessages() { return failures.ToList(); }

        public void DeleteWarning(FailureMessageAccessor failure) { failures.Remove(failure); }

        public void DeleteAllWarnings() { failures.RemoveAll(f => f.GetSeverity() == FailureSeverity.Warning); }
    }
}
