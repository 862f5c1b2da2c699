using System;
using System.IO;

namespace Fenteto.GeneratorStudio.Library.Domain
{
	[Serializable]
	public class TemplateFile
	{
        public TemplateFile()
        {
        }

		public string Title { get; set; }

		public string Path { get; set; }

		public override string ToString()
		{
			return Title;
		}
		/// <summary>
		/// Open template file and extract any special instructions. 
		/// These instructions are held at the top of the template file and 
		/// always start with ##
		/// </summary>
		public static string GetTemplateProperty(string templateFileName, string propertyName)
		{
			// Empty when the property is absent, or when any line before it lacks "##".
			string returnValue = string.Empty;

			using (var sr = new StreamReader(templateFileName))
			{
				while (sr.Peek() > -1)
				{
					string s = sr.ReadLine();

                    // Only the leading block of "##" lines is read; the first other line ends the
                    // search.
                    if (!s.StartsWith("##"))
                        break;

                    if (s.StartsWith("##" + propertyName + ":"))
                    {
                        // Everything after the first colon, untrimmed; "##FILENAME:
                        // $table.Name.cs" yields " $table.Name.cs" with the leading space.
                        returnValue = s.Substring(s.IndexOf(":") + 1);
                        break;
                    }
                }
            }

			return returnValue;
		}

	}
}
