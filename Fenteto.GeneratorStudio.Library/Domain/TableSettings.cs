/*
 * Holds per-table generation options; the Serializable attribute allows instances to be written
 * with .NET runtime serialization.
 */
using
    System;

namespace Fenteto.GeneratorStudio.Library.Domain
{
    [Serializable]
    public class TableSettings
    {
        public DateTime LastGenerateDate { get; set; }
        public int LastGenerateVersion { get; set; }
        /// <summary>
        /// ModelGenerator produces no output for a table unless this is true.
        /// </summary>
        public bool Active { get; set; }
        public bool GenerateParentClasses { get; set; }
        public bool GenerateChildClasses { get; set; }
    }
}
