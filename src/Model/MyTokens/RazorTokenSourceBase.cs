/*
 * Abstract TokenSource subtype giving derived token sources settable Language and Script strings.
 */
#region using


#endregion

namespace SelteRo.Common2.Model.MyTokens
{
    public abstract class RazorTokenSourceBase : TokenSource
    {
        public string Language { get; set; }
        public string Script { get; set; }
    }
}
