using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// A saved part of a player, on the Player's GameObject. Player.Save writes Serialize() under
    /// GetNameShort(); Player.Load calls BeforeDeserialize on every part, then Deserialize.
    /// </summary>
    public abstract class PlayerStored : MonoBehaviour
    {
        private Player player;

        public Player Player => player ? player : (player = GetComponent<Player>());

        public abstract string GetNameShort();

        public virtual string GetNameFull()
        {
            return GetNameShort();
        }

        public abstract bool CanSave();
        public abstract void BeforeDeserialize(JsonObject _data);
        public abstract void Deserialize(JsonObject _data);
        public abstract JsonObject Serialize();
    }
}
