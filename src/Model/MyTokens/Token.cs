/*
 * Models a stored token: its namespace, name, parser, default value, cache settings, and a source
 * that says where its value comes from. The TokenSource subclasses add the data each kind of
 * source needs, such as an SQL query, a Razor script, a constant, an HTTP request or a workflow
 * id, while Type names the kind as text. Token.Clone also copies the namespace and the source, so
 * a clone can be edited without changing them.
 */
using System;

namespace SelteRo.Common2.Model.MyTokens
{
    public class Token
    {
        public int Id { get; set; }
        public Guid GlobalId { get; set; }

        public TokenNamespace Namespace { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Parser { get; set; }
        public string DefaultValue { get; set; }
        
        //Cache
        public int CacheTime { get; set; }
        public string CacheLayer { get; set; }

        public TokenSource Src { get; set; }

        public Token Clone()
        {
            // Namespace and Src are dereferenced with no null check, so both must be set before
            // cloning.
            var token = MemberwiseClone() as Token;
            token.Namespace = Namespace.Clone();
            token.Src = Src.Clone();

            return token;
        }

        public override string ToString()
        {
            // Renders as [namespace:name]; for example, a token Title in namespace Site gives
            // [Site:Title]. Namespace must be non-null.
            return $"[{Namespace.Name}:{Name}]";
        }
    }

    public class TokenNamespace
    {
        public int Id { get; set; }
        public Guid GlobalId { get; set; }

        public int? PortalId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public bool IsSystem { get; set; }

        public TokenNamespace Clone()
        {
            // A shallow copy is enough because every field is a value type or a string.
            return this.MemberwiseClone() as TokenNamespace;
        }
    }

    public class TokenSource
    {
        public string Type { get; set; }

        public virtual TokenSource Clone()
        {
            // MemberwiseClone copies the object's runtime type, so subclasses need no override:
            // cloning a DatabaseTokenSource yields a DatabaseTokenSource with the same Sql and
            // other fields.
            return MemberwiseClone() as TokenSource;
        }
    }


    public class DatabaseTokenSource : TokenSource
    {
        public string Sql { get; set; }
        public string DefaultColumn { get; set; }
        public string Columns { get; set; }
        public string ConnectionString { get; set; }
    }


    public class RazorTokenSource : TokenSource
    {
        public string Language { get; set; }
        public string CompiledRazorLocation { get; set; }
        public string Script { get; set; }
        public string AdditionalAssemblies { get; set; }
        public bool Debug { get; set; }
    }


    public class ConstantTokenSource : TokenSource
    {
        public string Value { get; set; }
        public bool EvaluateTokens { get; set; }
    }


    public class HttpTokenSource : TokenSource
    {
        public string Url { get; set; }
        public string Get { get; set; }
        public string Post { get; set; }
        public string Headers { get; set; }
    }


    public class ExecuteWorkflowTokenSource : TokenSource
    {
        public Guid WorkflowUid { get; set; }
        public string DefaultOutputField { get; set; }
    }
}
