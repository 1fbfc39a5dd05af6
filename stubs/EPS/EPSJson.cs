// Stand-in for the EPS in-house SDK (global EPSJson): its JSON facade, handing the parsing on to LitJson.
using System.Collections.Generic;
using LitJson;

public static class EPSJson
{
    public enum JsonLib
    {
        LitJson,
        MiniJson,
        UnityJson
    }

    public static T ToObject<T>(string json, JsonLib lib)
    {
        if (lib == JsonLib.MiniJson)
        {
            // The MiniJson form: objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long,
            // numbers with a fraction as float, as the callers unbox them.
            return (T)Plain(JsonMapper.ToObject(json));
        }
        return JsonMapper.ToObject<T>(json);
    }

    private static object Plain(JsonData data)
    {
        if (data == null) return null;
        if (data.IsObject)
        {
            var dict = new Dictionary<string, object>();
            foreach (var key in data.Keys) dict[key] = Plain(data[key]);
            return dict;
        }
        if (data.IsArray)
        {
            var list = new List<object>();
            for (int i = 0; i < data.Count; i++) list.Add(Plain(data[i]));
            return list;
        }
        if (data.IsString) return (string)data;
        if (data.IsBoolean) return (bool)data;
        if (data.IsDouble) return (float)(double)data;
        if (data.IsInt) return (long)(int)data;
        return (long)data;
    }
}

public static class EPSJsonExtensions
{
    public static T ToObject<T>(this string json, EPSJson.JsonLib lib)
    {
        return EPSJson.ToObject<T>(json, lib);
    }
}
