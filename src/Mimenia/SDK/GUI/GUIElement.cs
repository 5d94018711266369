namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Looks up an interface element of a kind T under the GUIManager, inactive ones included.
    /// </summary>
    public static class GUIElement<T>
    {
        public static TT GetElement<TT>() where TT : T
        {
            return GUIManager.Instance.GetComponentInChildren<TT>(true);
        }
    }
}
