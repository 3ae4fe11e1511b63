/*
 * Receives change notifications for token namespaces and tokens; the update notifications take
 * both the initial and the updated object, and the single-object update overloads are obsolete.
 */
using SelteRo.Common2.Model.MyTokens;
using System;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public interface IMyTokensVersioner
    {
        [Obsolete("DO NOT USE. Marked in 1.23.")]
        void NamespaceUpdated(TokenNamespace TokenNamespace);

        void NamespaceUpdated(TokenNamespace initialTokenNamespace, TokenNamespace updatedTokenNamespace);
        void NamespaceDeleted(TokenNamespace tokenNamespace);
        void TokenCreated(Token token);
        
        [Obsolete("DO NOT USE. Marked in 1.23.")]
        void TokenUpdated(Token token);
        void TokenUpdated(Token initialToken, Token updatedToken);
        void TokenDeleted(Token token);
    }
}
