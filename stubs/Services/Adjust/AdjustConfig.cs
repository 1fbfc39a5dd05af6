// Stand-in for the Adjust attribution SDK (com.adjust.sdk.AdjustConfig): the settings an SDK start is given.
namespace com.adjust.sdk
{
    public class AdjustConfig
    {
        public readonly string appToken;
        public readonly AdjustEnvironment environment;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }
    }
}
