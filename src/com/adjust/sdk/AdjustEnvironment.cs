/*
 * Selects the Adjust environment, sandbox or production, the SDK targets.
 */
namespace com.adjust.sdk {
    public enum AdjustEnvironment {
        Sandbox,
        Production
    }
}
