/*
 * Two static channel numbers, zero until other code assigns them.
 */
namespace sw
{
    public class ChannelConstant
    {
        public static int appPtid;
        public static int subChannel;
    }
}
