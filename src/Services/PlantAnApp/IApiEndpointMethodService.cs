/*
 * Lists, fetches, exports and imports API methods and moves a method to another namespace. The
 * moduleId overloads are obsolete; the parameterless and content-only forms below take their
 * place.
 */
using SelteRo.Common2.Model.ApiEndpoint;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IApiEndpointMethodService
    {
        [System.Obsolete("This is not in use in 1.26 and can be deleted in 1.27")]
        List<IApiMethod> GetMethods(int moduleId);

        [System.Obsolete("This is not in use in 1.26 and can be deleted in 1.27")]
        void ImportMeoMethod(int moduleId, string methodContent);

        [System.Obsolete("This is not in use in 1.26 and can be deleted in 1.27")]
        void ImportMethod(int moduleId, string methodContent);


        List<IApiMethod> GetMethods();
        IApiMethod GetMethod(int methodId);

        /// <summary>
        /// Export returns object, so the shape of the exported data is left to the implementation,
        /// while both import methods take string content.
        /// </summary>
        object ExportMethod(IApiMethod method);

        void ImportMeoMethod(string methodContent);
        void ImportMethod(string methodContent);

        void ChangeMethodNamespace(IApiMethod method, int namespaceId);
    }
}
