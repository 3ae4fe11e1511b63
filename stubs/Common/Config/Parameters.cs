// Stand-in for the maker's parameter definitions and tokenizers (SelteRo.Common.Config): turn a parameter's value into token text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelteRo.Common.Conditions;

namespace SelteRo.Common.Config
{
    /// <summary>A parameter of a definition; its conditions decide whether it applies.</summary>
    public class ParameterDefinition : IConditionedDefinition
    {
        public string Id { get; set; }

        /// <summary>The kind of value, which picks the tokenizer ("bool", "list", or any other for text).</summary>
        public string Type { get; set; }

        public IList<ConditionDefinition> Conditions { get; set; }
    }

    public interface IParametrizedDefinition
    {
        IList<ParameterDefinition> Parameters { get; }
    }

    /// <summary>Renders a parameter's value as the text a token is replaced by.</summary>
    public interface IParameterTokenizer
    {
        string Tokenize(object value);
    }

    public static class ParameterTokenizerFactory
    {
        public static IParameterTokenizer GetTokenizer(ParameterDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));

            switch ((definition.Type ?? string.Empty).ToLowerInvariant())
            {
                case "bool":
                case "boolean":
                    return new BoolTokenizer();
                case "list":
                    return new ListTokenizer();
                default:
                    return new TextTokenizer();
            }
        }

        private class TextTokenizer : IParameterTokenizer
        {
            public string Tokenize(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private class BoolTokenizer : IParameterTokenizer
        {
            public string Tokenize(object value) => PlantAnApp.Lib.Helpers.Types.Extensions.Extensions.ToBool(value) ? "true" : "false";
        }

        private class ListTokenizer : IParameterTokenizer
        {
            public string Tokenize(object value)
            {
                if (value is string || !(value is IEnumerable items))
                    return new TextTokenizer().Tokenize(value);
                return string.Join(",", items.Cast<object>().Select(new TextTokenizer().Tokenize));
            }
        }
    }
}
