/*
 * Manages token namespaces and tokens for a portal: listing, creating, importing, updating and
 * deleting, plus importing system tokens from file paths and listing core namespaces.
 */
using SelteRo.Common2.Model.MyTokens;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IMyTokensService
    {
        List<TokenNamespace> GetNamespaces(int portalId);

        /// <summary>
        /// Get the tokens assigned to a namespace.
        /// </summary>
        List<Token> GetNamespaceTokens(TokenNamespace tokenNamespace);

        TokenNamespace CreateNamespace(TokenNamespace tokenNamespace);
        TokenNamespace ImportNamespace(TokenNamespace tokenNamespace);

        void CreateToken(Token token);

        void ImportToken(Token token);

        void UpdateToken(Token token);

        void DeleteToken(Token token);

        /// <summary>
        /// Returns a bool for the whole batch of file paths, unlike the void per-token methods.
        /// </summary>
        bool ImportSystemTokens(List<string> fullFilePaths);

        List<CoreTokenNamespace> GetCoreNamespaces();

        List<Token> GetTokens(int namespaceId);
    }
}
