/*
 * Holds one shared, lazily created settings object recording whether movie metadata is configured,
 * which starts false, and a movie image URL.
 */
namespace SmartConverterPro
{
    public class MetadataConfig
    {
        private static MetadataConfig config;

        private bool moviesConfigured;
        private string movieurl;

        public bool MoviesConfigured
        {
            get { return moviesConfigured; }
            set { moviesConfigured = value; }
        }

        public string MovieImageURL
        {
            get { return movieurl; }
            set { movieurl = value; }
        }

        public static MetadataConfig Configuration
        {
            // Creates the instance on first read and returns that same one afterwards; the private
            // constructor leaves this the only way to obtain one.
            get { return (config == null) ? (config = new MetadataConfig()) : config; }
        }

        private MetadataConfig()
        {
            moviesConfigured = false;
        }
    }
}
