/*
 * Exposes the static ParameterTokenizerFactory through the IParameterTokenizerFactory interface,
 * passing each definition straight through and returning its tokenizer.
 */
using SelteRo.Common.Config;

namespace SelteRo.Common2.Services.Tokenization
{
    public class ParameterTokenizerFactoryWrapper : IParameterTokenizerFactory
    {
        public IParameterTokenizer GetTokenizer(ParameterDefinition definition)
        {
            return ParameterTokenizerFactory.GetTokenizer(definition);
        }
    }
}
