/*
 * Holds one MQTTConfig instance shared statically across the program.
 */
using LORNEREX.MQTTSever.Config;
using LORNEREX.CommonHelper;

namespace LORNEREX.MQTTSever
{
    public class Global
    {
        public Global()
        {

        }
        public static MQTTConfig config = new MQTTConfig();



    }
}
