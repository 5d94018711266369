namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Looks up an interface element of a kind T under the GUIManager, inactive ones included.
    /// </summary>
    public static class GUIElement<T>
    {
        public static TT GetElement<TT>() where TT : T
        {
            var manager = GUIManager.Instance;
            return manager ? manager.GetComponentInChildren<TT>(true) : default(TT);
        }
    }
}
