using UnityEngine;

/// <summary>
/// Shows one of its mode objects: Mode i activates modes[i] and deactivates the others.
/// </summary>
public class ModeSwitcher : MonoBehaviour
{
    public static class SwitchMode
    {
        public const int First = 0;
        public const int Second = 1;
    }

    [SerializeField] private GameObject[] modes = new GameObject[0];
    [SerializeField] private int mode;

    public int Mode
    {
        get { return mode; }
        set
        {
            mode = value;
            for (int i = 0; i < modes.Length; i++)
            {
                modes[i].SetActive(i == mode);
            }
        }
    }
}
