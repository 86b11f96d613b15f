namespace sw.game
{
    public class InitConfig
    {
        public static InitConfig Instance { get; } = new InitConfig();

        public int LanguageType = 0;

        /// <summary>
        /// Set when the game does not use YunVa for voice.
        /// </summary>
        public bool noYunVa = false;

        public bool NoYunVa()
        {
            return noYunVa;
        }
    }
}
