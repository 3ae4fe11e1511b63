/*
 * Describes token namespaces, their tokens and the tokens' parameters, and supports deep copies of
 * tokens. CoreToken.Clone first copies the token field by field, then swaps its Parameters for a
 * new list of cloned parameters built by the extension methods. As a result, changes to a copy's
 * parameters leave the source untouched. Each extension Clone returns null for a null sequence and
 * a new List otherwise.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelteRo.Common2.Model.MyTokens
{
    public class CoreTokenNamespace
    {
        public string Name { get; set; }
        public IEnumerable<CoreToken> Tokens { get; set; }
        public bool ExclusiveParameters { get; set; }
        public IEnumerable<CoreTokenParameter> GlobalTokenParameters { get; set; }
    }

    public class CoreToken : System.ICloneable
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string HelpText { get; set; }

        public IEnumerable<CoreTokenParameter> Parameters { get; set; }

        public object Clone()
        {
            // MemberwiseClone shares the same Parameters reference, so the next line replaces it;
            // if Parameters is null, it stays null.
            var token = (CoreToken) MemberwiseClone();
            token.Parameters = Parameters.Clone();
            return token;
        }
    }

    public static class CoreTokenExtensions
    {
        /// <summary>
        /// Clones each token in turn, and each token in turn clones its own parameters.
        /// </summary>
        public static List<CoreToken> Clone(this IEnumerable<CoreToken> tokens)
        {
            if (tokens == null)
                return null;

            return tokens.Select(p=>(CoreToken) p.Clone()).ToList();
        }

        public static List<CoreTokenParameter> Clone(this IEnumerable<CoreTokenParameter> parameters)
        {
            if (parameters == null)
                return null;

            return parameters.Select(p => (CoreTokenParameter) p.Clone()).ToList();
        }
    }

    public class CoreTokenParameter : System.ICloneable
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string HelpText { get; set; }

        /// <summary>
        /// A shallow copy is enough here because every field is a string.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
