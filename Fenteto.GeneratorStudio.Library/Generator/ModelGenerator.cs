/*
 * Generates source files by merging NVelocity templates with each active table of a project. The
 * constructor sets up the engine's search folders: the working directory, every template's folder
 * and the application's Templates folder. GenerateClasses then loops over each template and,
 * within it, each table, raising status events as it goes. For every active table it builds a
 * context, takes the output file name from the template's FILENAME header and writes the merged
 * text to OutputPath/Title.
 */
using System.Collections.Generic;
using System.Reflection;
using Commons.Collections;
using Fenteto.GeneratorStudio.Library.Domain;
using Fenteto.GeneratorStudio.Library.Events;
using log4net;
using System;
using System.IO;
using NVelocity;
using NVelocity.App;


namespace Fenteto.GeneratorStudio.Library.Generator
{
	public class ModelGenerator
	{
		private readonly VelocityEngine engine;
		/// <summary>
		/// Set once in the constructor and exposed to templates as "partial" or an empty string.
		/// </summary>
		private readonly bool _MakePartial;
		private readonly bool _PropChange;
		private readonly Project _project;

		

		

		/// <summary>
		/// Leaves engine and _project null, so GenerateClasses needs an instance built with a
		/// project.
		/// </summary>
		public ModelGenerator()
		{
		}

		public ModelGenerator(Project project)
		{
			_project = project;
			_MakePartial = true;
			_PropChange = false;

			engine = new VelocityEngine();

			ExtendedProperties props = new ExtendedProperties();
            List<string> templatePaths = new List<string>();
            // "." is searched first, so a same-named template in the working directory wins over
            // the folders added later.
            templatePaths.Add(".");
            var ApplicationDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            foreach (TemplateFile template in project.TemplateFiles)
            {
                // Strips the separator and "Title.dgt" from the stored path to get the folder, and
                // skips duplicates so each folder is searched once.
                if (!templatePaths.Contains((template.Path.Replace(Path.DirectorySeparatorChar + template.Title + ".dgt", ""))))
                    templatePaths.Add((template.Path.Replace(Path.DirectorySeparatorChar + template.Title + ".dgt", "")));
            }

            // Adds the bundled Templates folder beside the assembly last, as the fallback
            // location.
            if (!templatePaths.Contains(Path.Combine(ApplicationDirectory, "Templates")))
                templatePaths.Add(Path.Combine(ApplicationDirectory, "Templates"));

            // Velocity's file loader checks these folders in list order when GetTemplate is given
            // a bare file name.
            props.AddProperty("file.resource.loader.path", new System.Collections.ArrayList(templatePaths));
            engine.Init(props);

		}

		private static readonly ILog _Log = LogManager.GetLogger(typeof(ModelGenerator));



		public void GenerateClasses()
		{
			int totalTemplates = _project.TemplateFiles.Count;
			int totalTables = _project.Tables.Count;

			int currentTable = 0;
			int currentTemplate = 0;
			// Counts one task for each template and table pair; for example, 3 templates and 4
			// tables give 12 tasks.
			int totalTasks = totalTemplates * totalTables;
			int currentTask = 0;

			foreach (TemplateFile template in _project.TemplateFiles)
			{
				currentTemplate++;

				string fileName = template.Title + ".dgt";
				Template t = engine.GetTemplate(fileName);

				foreach (Table table in _project.Tables)
				{
					currentTable++;
					// Counts inactive tables as well, so currentTask reaches totalTasks once every
					// pair has been visited.
					currentTask++;

					if (table.Settings.Active)
					{
                        GlobalEvents.SetStatus(null, currentTask, totalTasks, string.Format("Transforming template [{0}] for object [{1}]", template.Title, table.Name));

						_Log.DebugFormat("Generating {0} for {1}", table.Name, template.Title);

						var modelContext = new VelocityContext();
						modelContext.Put("projectnamespace", _project.ProjectNameSpace);
                        modelContext.Put("solutionnamespace", _project.SolutionNameSpace);
						modelContext.Put("developer", Environment.UserName);
						// Templates receive the keyword as text so they can write it straight into
						// a class declaration.
						modelContext.Put("Partial", _MakePartial ? "partial" : "");
						modelContext.Put("PropChange", _PropChange);
						modelContext.Put("table", table);
						modelContext.Put("columns", table.Columns);
						modelContext.Put("parenttables", table.ParentTables);
						modelContext.Put("childtables", table.ChildTables);
						modelContext.Put("date", DateTime.Now.ToString("yyyy-MM-dd"));

						// Evaluated with the same context as the template body, so the name can
						// use values such as $table.Name.
						string outputFileName = GetFileName(modelContext, template);

						if (!CanWriteThisFile("", "", ""))
							return;

						if (!Directory.Exists(Path.Combine(_project.OutputPath, template.Title)))
							Directory.CreateDirectory(Path.Combine(_project.OutputPath, template.Title));

						// Overwrites any existing file of the same name in the template's output
						// folder.
						var w = new StreamWriter(Path.Combine(_project.OutputPath, template.Title, outputFileName));
					
						try
						{
							// Merges the template into memory first; the finally block closes the
							// file even if Merge throws.
							var sw = new StringWriter();
							t.Merge(modelContext, sw);
							w.WriteLine(sw.GetStringBuilder().ToString());
						}
						finally
						{
							w.Close();
						}
					}


				}
			}

		}

		/// <summary>
		/// Reads the "##FILENAME:" header from the template file and runs its text through
		/// Velocity; for example, "$table.Name.cs" becomes "Orders.cs" for a table named Orders.
		/// </summary>
		private string GetFileName(NVelocity.Context.IContext context, TemplateFile template)
		{
			string templateFileName = template.Path;

			string overrideFileName = TemplateFile.GetTemplateProperty(templateFileName, "FILENAME");

			string fileName;
			using (StringReader sr = new StringReader(overrideFileName))
			{
				using (StringWriter sw = new StringWriter())
				{
					this.engine.Evaluate(context, sw, null, sr);

					fileName = sw.GetStringBuilder().ToString();
				}
			}
			return fileName;
		}

		private bool CanWriteThisFile(string outputDir, string className, string fileName)
		{
            return true;
		}
	}
}
