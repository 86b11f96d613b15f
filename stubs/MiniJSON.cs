// Stand-in for the MiniJSON library: it hands on to LitJson.
using LitJson;

public class MiniJSON
{
    public static string jsonEncode(object json)
    {
        return JsonMapper.ToJson(json);
    }
}
