/// <summary>
/// Asks the Android activity directly.
/// </summary>
public class AndroidUtil
{
    public static string GetQQAid()
    {
        return BralezaHome.instance.androidContext().Call<string>("GetQQAid");
    }

    /// <summary>
    /// The activity shows the game's own exit dialog.
    /// </summary>
    public static void ShowExit()
    {
        BralezaHome.instance.androidContext().Call("ShowExit");
    }
}
