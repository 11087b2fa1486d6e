/*
 * Gives the data path from one FlareConfiguration, built on the first read and kept in a static
 * field shared by every caller.
 */
namespace SeldaVik.Core
{
    public class SeldaVikContext
    {
        static FlareConfiguration config;


        public static string DataPath
        {
            get
            {
                if (config == null)
                {
                    config = new FlareConfiguration();
                }

                return config.DataPath;
            }

        }
    }
}
