// Stand-in for the maker's spec contracts (PlantAnApp.Specs): definitions read from config folders.
using System;
using System.Collections.Generic;

namespace PlantAnApp.Specs
{
    /// <summary>A definition read from a config folder.</summary>
    public interface ISpec
    {
    }

    /// <summary>A definition that names the type implementing it.</summary>
    public interface ISpecWithImplementation : ISpec
    {
        string Id { get; }
        string TypeStr { get; }
        object Clone();
    }

    /// <summary>Where the files of a kind of definition are looked for.</summary>
    public interface ISpecsLocator
    {
        /// <summary>The folder holding the files of the given spec folder name.</summary>
        string GetFolder(string specFolder);
    }

    /// <summary>Gives definitions of one kind, by id.</summary>
    public interface ISpecsProvider<TDef> where TDef : class, ISpec
    {
        IDictionary<string, TDef> GetDefinitions();
    }

    /// <summary>Finds the providers registered for a kind of definition (nothing here asks it).</summary>
    public interface ISpecsProviderResolver
    {
    }

    /// <summary>The definitions of one kind from one location, by id.</summary>
    public interface ISpecsService<TDef, TLocator> where TDef : class, ISpec where TLocator : ISpecsLocator
    {
        IDictionary<string, TDef> GetDefinitions();
    }

    /// <summary>Names the config folder a definition type is read from.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class SpecFolderAttribute : Attribute
    {
        public SpecFolderAttribute(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }
    }
}
