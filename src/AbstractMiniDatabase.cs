/*
 * Keeps a serialized list of named settings records in a scene object and, in play mode, copies
 * them into an array indexed by each record's Index, so a record can be read by number or by name.
 * The non-generic base finds such a database in the scene by its type.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using UnityEngine;

public class IdMiniDatabaseAttribute : PropertyAttribute
{
    public readonly Type Type;
    public IdMiniDatabaseAttribute(Type _type)
    {
        Type = _type;
    }
}

[Serializable]
public class MiniDatabaseSettings
{
    public string Name;
    [ReadOnly]
    public int Index;
}

public abstract class MiniDatabase : MonoBehaviour
{
    public static MiniDatabase GetInstance(Type type)
    {
        return FindObjectOfType(type) as MiniDatabase;
    }
}

[ExecuteInEditMode]
public abstract class MiniDatabase<T> : MiniDatabase where T : MiniDatabaseSettings
{
    public static MiniDatabase<T> Instance;

    public List<T> AllSettings = new List<T>();

    protected T[] OrderedSettings;
    
    [SerializeField]
    [ReadOnly]
    protected int maxID = -1;
    public int MaxID
    {
        get
        {
            return maxID;
        }
    }

    public T this[int _index]
    {
        get
        {
            return OrderedSettings.Get(_index);
        }
    }

    public T this[string _name]
    {
        get
        {
            return AllSettings.Find(_obj => _obj.Name == _name);
        }
    }


    protected virtual void Awake()
    {
        Instance = this;
        if(Application.isPlaying == false)
        {
            return;
        }
        // The array has maxID + 1 slots, so every Index must lie between 0 and maxID. If two
        // records share an Index, the one copied last wins, which is the earlier list entry
        // because the loop runs backwards.
        OrderedSettings = new T[maxID + 1];
        for (int i = AllSettings.Count - 1; i >= 0; i--)
        {
            T obj = AllSettings[i];
            OrderedSettings[obj.Index] = obj;
        }
    }
}
