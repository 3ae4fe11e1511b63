/*
 * Returns a tokenizer for a given parameter definition.
 */
using SelteRo.Common.Config;

namespace SelteRo.Common2.Services.Tokenization
{
    public interface IParameterTokenizerFactory
    {
        IParameterTokenizer GetTokenizer(ParameterDefinition definition);
    }
}
