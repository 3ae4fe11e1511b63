namespace SelteRo.Common2.Providers.Dnn
{
    /// <summary>
    /// Writes to the DNN database what its controllers leave out.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Moves the page to the given order under the given parent, recording who changed it.
        /// </summary>
        void UpdateTabOrder(int tabId, int tabOrder, int parentId, int lastModifiedByUserID);
    }
}
