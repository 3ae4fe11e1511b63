/*
 * Names the folder that holds a configuration class's files; a class can carry at most one such
 * attribute.
 */
using System;

namespace SelteRo.Common2.Model.Contracts
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConfigFolderAttribute: Attribute
    {
        public string FolderName { get; }

        public ConfigFolderAttribute(string folderName)
        {
            FolderName = folderName;
        }
    }
}
