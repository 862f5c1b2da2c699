/*
 * Checks that GetTemplateProperty reads "##NAME:value" lines only from the block at the top of a
 * template. Names that are absent, or that first appear after the body has started, give an empty
 * string.
 */
using System.IO;
using Fenteto.GeneratorStudio.Library.Domain;
using Xunit;

namespace Fenteto.GeneratorStudio.Tests
{
    public class TemplateFileTests
    {
        private static string WriteTemplate(string text)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            return fileName;
        }

        [Fact]
        public void GetTemplatePropertyReadsOnlyTheLeadingHeaderBlock()
        {
            // LATE comes after the "class X {}" body line, so it lies outside the header block.
            string template = WriteTemplate("##AUTHOR:me\n##FILENAME:${table.Name}.cs\nclass X {}\n##LATE:no\n");

            Assert.Equal("${table.Name}.cs", TemplateFile.GetTemplateProperty(template, "FILENAME"));
            Assert.Equal(string.Empty, TemplateFile.GetTemplateProperty(template, "MISSING"));
            Assert.Equal(string.Empty, TemplateFile.GetTemplateProperty(template, "LATE"));
        }
    }
}
