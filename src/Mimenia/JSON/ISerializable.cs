namespace Mimenia.JSON
{
    /// <summary>
    /// Something saved as, and restored from, a value of type T (a JsonObject for items).
    /// </summary>
    public interface ISerializable<T>
    {
        T Serialize();
        void Deserialize(T _data);
    }
}
