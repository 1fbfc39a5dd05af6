/*
 * Adjust log levels, numbered from Verbose as 1 up to Suppress as 7.
 */
namespace com.adjust.sdk {
    public enum AdjustLogLevel {
                Verbose = 1,
                Debug,
                Info,
                Warn,
                Error,
                Assert,
                Suppress
    }
}
