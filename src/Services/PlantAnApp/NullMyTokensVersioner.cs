/*
 * Implements IMyTokensVersioner with empty bodies. Every namespace and token change notification
 * sent to it is accepted and ignored, without throwing and without recording anything.
 */
using SelteRo.Common2.Model.MyTokens;

namespace SelteRo.Common2.Services.PlantAnApp
{
    public class NullMyTokensVersioner : IMyTokensVersioner
    {
        public void NamespaceDeleted(TokenNamespace tokenNamespace)
        {
        }

        public void NamespaceUpdated(TokenNamespace tokenNamespace)
        {
        }

        /// <summary>
        /// The two-argument overloads receive both the initial and the updated object, and they are
        /// ignored just like the single-argument ones.
        /// </summary>
        public void NamespaceUpdated(TokenNamespace initialTokenNamespace, TokenNamespace updatedTokenNamespace)
        {
        }

        public void TokenCreated(Token token)
        {
        }

        public void TokenDeleted(Token token)
        {
        }

        public void TokenUpdated(Token token)
        {
        }

        public void TokenUpdated(Token initialToken, Token updatedToken)
        {
        }
    }
}
