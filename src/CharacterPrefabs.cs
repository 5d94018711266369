/*
 * Keeps a list of named character prefabs, gives their names as arrays and finds a prefab by name.
 * Whichever instance was enabled last becomes the static Instance, in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CharacterPrefabs : MonoBehaviour
{

    [System.Serializable]
    public class Character
    {
        public string Name;
        public GameObject Prefab;
    }

    public Character[] Prefabs = new Character[0];

    public static CharacterPrefabs Instance;
    
    public string[] GetNames()
    {
        var names = new string[Prefabs.Length];
        for (int i = Prefabs.Length - 1; i >= 0; i--)
        {
            names[i] = Prefabs[i].Name;
        }

        return names;
    }

    public string[] GetNamesWithNull()
    {
        var names = new string[Prefabs.Length + 1];
        // Slot 0 is reserved for "Default", so each name moves one slot up. With three prefabs the
        // array has four entries.
        names[0] = "Default";
        for (int i = Prefabs.Length - 1; i >= 0; i--)
        {
            names[i + 1] = Prefabs[i].Name;
        }

        return names;
    }

    public GameObject GetByName(string _name)
    {
        // The scan runs from the end, so with duplicate names the last matching entry wins. No
        // match returns null.
        for (int i = Prefabs.Length - 1; i >= 0; i--)
        {
            if(Prefabs[i].Name == _name)
            {
                return Prefabs[i].Prefab;
            }
        }

        return null;
    }

    void OnEnable()
    {
        Instance = this;
    }
}
