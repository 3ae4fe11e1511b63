/*
 * Provides an abstract base for IMyTokensService and a null subclass of it. The base leaves the
 * six read, create and import operations abstract. It gives update, delete, core-namespace
 * listing, token listing and system import virtual bodies that throw NotImplementedException.
 * NullMyTokensService fills in the abstract six with throwing bodies as well. It can be
 * constructed and passed wherever the interface is needed, but every member throws when called.
 */
using System;
using System.Collections.Generic;
using SelteRo.Common2.Model.MyTokens;

namespace SelteRo.Common2.Services.PlantAnApp
{
    /// <summary>
    /// Being concrete is what makes this class constructible; each override below still throws
    /// NotImplementedException, as do the inherited virtual members.
    /// </summary>
    public class NullMyTokensService : BaseMyTokensService
    {
        public override List<TokenNamespace> GetNamespaces(int portalId)
        {
            throw new NotImplementedException();
        }

        public override List<Token> GetNamespaceTokens(TokenNamespace tokenNamespace)
        {
            throw new NotImplementedException();
        }

        public override TokenNamespace CreateNamespace(TokenNamespace tokenNamespace)
        {
            throw new NotImplementedException();
        }

        public override TokenNamespace ImportNamespace(TokenNamespace tokenNamespace)
        {
            throw new NotImplementedException();
        }

        public override void CreateToken(Token token)
        {
            throw new NotImplementedException();
        }

        public override void ImportToken(Token token)
        {
            throw new NotImplementedException();
        }
    }

    public abstract class BaseMyTokensService : IMyTokensService
    {
        public abstract List<TokenNamespace> GetNamespaces(int portalId);

        public abstract List<Token> GetNamespaceTokens(TokenNamespace tokenNamespace);

        public abstract TokenNamespace CreateNamespace(TokenNamespace tokenNamespace);

        public abstract TokenNamespace ImportNamespace(TokenNamespace tokenNamespace);

        public abstract void CreateToken(Token token);

        public abstract void ImportToken(Token token);

        /// <summary>
        /// Unlike the abstract members, UpdateToken and DeleteToken need not be overridden. A
        /// subclass that skips them compiles but throws when they are called.
        /// </summary>
        public virtual void UpdateToken(Token token)
        {
            throw new NotImplementedException();
        }

        public virtual void DeleteToken(Token token)
        {
            throw new NotImplementedException();
        }

        public virtual List<CoreTokenNamespace> GetCoreNamespaces()
        {
            throw new NotImplementedException();
        }

        public virtual List<Token> GetTokens(int namespaceId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The declared bool result is never produced here, because the body throws before any
        /// return.
        /// </summary>
        public virtual bool ImportSystemTokens(List<string> fullFilePaths)
        {
            throw new NotImplementedException();
        }
    }
}
