// Stand-in for NVelocity's engine, which no registry here serves: it loads templates from the
// folders of "file.resource.loader.path" and renders the plain subset of Velocity that
// Runtime/TemplateParser.cs reads.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Commons.Collections;
using NVelocity.Context;

namespace NVelocity.App
{
    public class VelocityEngine
    {
        private readonly List<string> _Paths = new List<string>();

        public void Init(ExtendedProperties properties)
        {
            _Paths.Clear();
            object paths = properties.GetProperty("file.resource.loader.path");

            if (paths is string)
            {
                _Paths.Add((string) paths);
            }
            else if (paths is IEnumerable)
            {
                foreach (object path in (IEnumerable) paths)
                {
                    _Paths.Add(path.ToString());
                }
            }
            else
            {
                _Paths.Add(".");
            }
        }

        /// <summary>
        /// Reads the template from the first folder that holds the file.
        /// </summary>
        public Template GetTemplate(string name)
        {
            foreach (string path in _Paths)
            {
                string fileName = Path.Combine(path, name);

                if (File.Exists(fileName))
                {
                    return new Template(name, File.ReadAllText(fileName));
                }
            }

            throw new FileNotFoundException("Unable to find resource '" + name + "'", name);
        }

        /// <summary>
        /// Renders the template text read from reader into writer.
        /// </summary>
        public bool Evaluate(IContext context, TextWriter writer, string logTag, TextReader reader)
        {
            Runtime.TemplateParser.Parse(reader.ReadToEnd())(context, writer);
            return true;
        }
    }
}
