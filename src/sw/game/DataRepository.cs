/*
 * A single shared tree of player data, reached as DataRepository.Instance.mainPlayerData. Every
 * level is created up front, so paths such as mapData.parentfield.name do not meet null unless
 * other code assigns null to a part.
 */
namespace sw.game
{
    /// <summary>
    /// The player's data, as the game's server sends it.
    /// </summary>
    public class DataRepository
    {
        public static DataRepository Instance { get; } = new DataRepository();

        public MainPlayerData mainPlayerData = new MainPlayerData();
    }

    public class MainPlayerData
    {
        public MapData mapData = new MapData();
        public UserData userData = new UserData();
    }

    public class MapData
    {
        public ParentField parentfield = new ParentField();
    }

    public class ParentField
    {
        public string name = string.Empty;
        public int zone;
    }

    public class UserData
    {
        public uint dwUserID;
    }
}
