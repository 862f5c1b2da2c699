/*
 * Starts the application either without a window or with its main form. If the first argument is a
 * path, that file must exist; if the second argument is "generate", the project is loaded and its
 * classes are generated with no UI shown. Otherwise the main form opens with the path, or with an
 * empty string when no argument was given, and exceptions on the UI thread are logged.
 */
using System;
using System.Windows.Forms;
using Fenteto.GeneratorStudio.UI.Forms;
using Fenteto.GeneratorStudio.Library.Domain;
using Fenteto.GeneratorStudio.Library.Generator;
using log4net;

namespace Fenteto.GeneratorStudio.UI
{
    static class Program
    {
        /// <summary>
        /// Logging
        /// </summary>
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            string fileName = string.Empty;

            if (args.Length > 0)
            {
                fileName = args[0];

                if (!System.IO.File.Exists(fileName))
                {
                    MessageBox.Show("Invalid parameters passed or invalid file name", "Generator Studio");
                    return;
                }

                // Any second argument other than "generate" is ignored, and the form opens as
                // usual.
                if (args.Length > 1)
                    if (args[1] == "generate")
                    {
                        GenerateProject(fileName);
                        return;
                    }

            }
            
            
            
            // These calls must come before any window is created, which is why the generate path
            // returns before reaching them.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Add the event handler for handling UI thread exceptions to the event.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            
            Application.Run(new MainForm(fileName));
        }

        private static void GenerateProject(string projectFileName)
        {            
            Project project = Project.LoadProject(projectFileName);

            // With AllSelected set, each table's saved Active flag is overridden to true before
            // generation.
            if (project.AllSelected)
            {
                foreach (Table table in project.Tables)
                {
                    //We generate all classes from the list 
                    table.Settings.Active = true;
                }
            }

            ModelGenerator modelGenerator = new ModelGenerator(project);

            modelGenerator.GenerateClasses();

        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            _Log.Error(e.Exception.Message, e.Exception);
        }

    }
}
