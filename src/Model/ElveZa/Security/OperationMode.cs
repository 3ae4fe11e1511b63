namespace SelteRo.Common2.Model.ElveZa.Security
{
    /// <summary>
    /// How a sanitizer list is read: Denying removes what the list names, Allowing keeps only what
    /// it names.
    /// </summary>
    public enum OperationMode
    {
        Denying,
        Allowing
    }
}
