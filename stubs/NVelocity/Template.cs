// Stand-in for NVelocity's template, which no registry here serves.
using System;
using System.IO;
using NVelocity.Context;

namespace NVelocity
{
    /// <summary>
    /// A parsed template; Merge renders it against a context.
    /// </summary>
    public class Template
    {
        private readonly Action<IContext, TextWriter> _Render;

        internal Template(string name, string text)
        {
            Name = name;
            _Render = Runtime.TemplateParser.Parse(text);
        }

        public string Name { get; private set; }

        public void Merge(IContext context, TextWriter writer)
        {
            _Render(context, writer);
        }
    }
}
