// Stand-in for Autodesk Revit API (RevitAPI.dll): the application (open documents, shared parameter file, version).
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit session: its open documents and the active one, and the shared parameter file in use.</summary>
    public class Application
    {
        internal readonly List<Document> Documents = new List<Document>();
        internal Document ActiveDocument;

        /// <summary>Starts a session; in Revit the host does this.</summary>
        public Application()
        {
        }

        public string VersionName => "Autodesk Revit 2020";

        public string VersionNumber => "2020";

        public string SharedParametersFilename { get; set; } = string.Empty;

        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>Opens the shared parameter file, or gives null when there is none.</summary>
        public DefinitionFile OpenSharedParameterFile() => File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;

        /// <summary>Opens a project, or a family when the file is a .rfa.</summary>
        public Document OpenDocumentFile(string modelPath)
        {
            Document document = Document.Open(this, modelPath);
            Documents.Add(document);
            return document;
        }
    }

    /// <summary>The application as add-ins see it at start-up.</summary>
    public class ControlledApplication
    {
        private readonly Application m_application;

        internal ControlledApplication(Application application) => m_application = application;

        public string VersionNumber => m_application.VersionNumber;
    }
}
