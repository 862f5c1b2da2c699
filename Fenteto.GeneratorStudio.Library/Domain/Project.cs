/*
 * Holds one generator project's settings (namespaces, connection string, output and snippet paths,
 * template files) and saves or loads them as XML through XmlSerializer. Loading deserializes and
 * then calls Initialise, which starts ActiveRecord with the stored connection string so Tables can
 * query the database. Tables is read lazily from the database, left out of the XML and kept until
 * Refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using NHibernate.Criterion;
using log4net;
using NHibernate.Cfg;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    [Serializable]
    public class Project : IDisposable
    {
        /// <summary>
        /// Null means not loaded; the Tables getter fills it on first read.
        /// </summary>
        private IList<Table> _Tables = null;

        private readonly List<TemplateFile> _TemplateFiles = new List<TemplateFile>();

        private static readonly ILog _Log = LogManager.GetLogger(typeof(Project));

        public string ProjectNameSpace { get; set; }

        public string SolutionNameSpace { get; set; }

        public int ProjectGenerateVersion { get; set; }

        public bool AllSelected { get; set; }

        /// <summary>
        /// Never written to or read from the project file, so the table list always comes from the
        /// database.
        /// </summary>
        [XmlIgnore]
        public IList<Table> Tables 
        {
        	get 
        	{
	        	if(_Tables == null)
	        	{
	        		_Tables = 
	        			Table.FindAll(Order.Asc("Name"));
	        	}
	       	
        		return _Tables;
        	}
        }

        public string ConnectionString { get; set; }

        public string OutputPath { get; set; }

        public string SnippetPath { get; set; }

        /// <summary>
        /// Exposed without a setter; callers and XmlSerializer add to this one list, which lives as
        /// long as the project.
        /// </summary>
        public List<TemplateFile> TemplateFiles
        {
            get
            {
                return _TemplateFiles;
            }
        }

        /// <summary>
        /// Drops the cached tables, so that the next read of Tables fetches them anew.
        /// </summary>
        public void Refresh()
        {
            _Tables = null;
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private static void Dispose(bool disposing)
        {

        }

        #region File Load And Save From To Disk
    
        /// <summary>
        /// The old file is deleted first. Otherwise OpenOrCreate would overwrite it in place and
        /// leave trailing bytes from a longer earlier save. Serialization errors are logged and
        /// rethrown.
        /// </summary>
        public static void SaveProject(Project project, string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            FileStream fileStream = new FileStream(fileName, FileMode.OpenOrCreate);

            XmlSerializer serial = new XmlSerializer(typeof(Project));

            try
            {
                serial.Serialize(fileStream, project);
            }
            catch (Exception ex)
            {
                _Log.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Opens an existing file and fails if it is absent. The stream is closed on every path,
        /// and SerializationException is logged and rethrown.
        /// </summary>
        public static Project LoadProject(string fileName)
        {
            FileStream fileStream = new FileStream(fileName, FileMode.Open);

            try
            {
                XmlSerializer serial = new XmlSerializer(typeof(Project));

                Project project = (Project) serial.Deserialize(fileStream);

                // ActiveRecord must be running before Tables is read, so this runs before the
                // project is returned.
                project.Initialise();

                return project;
            }
            catch (SerializationException ex)
            {
                _Log.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// The result of starting ActiveRecord is ignored. Once ActiveRecord is running, later
        /// calls return early, so a second project loaded in the same process keeps the first
        /// connection string.
        /// </summary>
        public void Initialise()
        {
            ActiveRecordInitialiser.Initialise(ConnectionString);
        }

        #endregion
    }
}
