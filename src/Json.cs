using System.Collections.Generic;

/// <summary>
/// A JSON object: string keys to int/long/float/double/bool/string, JsonObject or JsonArray values.
/// JSONHelper turns it into text and back.
/// </summary>
public class JsonObject : Dictionary<string, object>
{
}

/// <summary>
/// A JSON array of the same kinds of values as JsonObject holds.
/// </summary>
public class JsonArray : List<object>
{
    public JsonArray()
    {
    }

    public JsonArray(int _capacity) : base(_capacity)
    {
    }
}
