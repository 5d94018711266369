using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// On/off look of a toggle button: Active puts the on or the off sprite on its image.
    /// </summary>
    public class SpriteToggle : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Sprite onSprite;
        [SerializeField] private Sprite offSprite;

        private bool active;

        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                image.sprite = active ? onSprite : offSprite;
            }
        }
    }
}
