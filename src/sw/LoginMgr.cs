namespace sw
{
    public class LoginMgr
    {
        public static LoginMgr Instance { get; } = new LoginMgr();

        /// <summary>
        /// The logged-in player's id, kept for the rest of the game.
        /// </summary>
        public string PlayIDName = string.Empty;
    }
}
