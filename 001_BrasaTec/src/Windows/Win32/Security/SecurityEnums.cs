/*
 * Windows security enums whose explicit values equal the native constants, so they can be passed
 * to native calls unchanged: impersonation level, SID account type, logon type and logon provider.
 * The two logon enums use uint as their underlying type.
 */
namespace Windows.Win32.Security
{
    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous = 0,
        SecurityIdentification = 1,
        SecurityImpersonation = 2,
        SecurityDelegation = 3,
    }

    public enum SID_NAME_USE
    {
        SidTypeUser = 1,
        SidTypeGroup = 2,
        SidTypeDomain = 3,
        SidTypeAlias = 4,
        SidTypeWellKnownGroup = 5,
        SidTypeDeletedAccount = 6,
        SidTypeInvalid = 7,
        SidTypeUnknown = 8,
        SidTypeComputer = 9,
        SidTypeLabel = 10,
        SidTypeLogonSession = 11,
    }

    /// <summary>
    /// No member has the value 1 or 6, so the numbers must stay explicit rather than follow
    /// declaration order.
    /// </summary>
    public enum LOGON32_LOGON : uint
    {
        LOGON32_LOGON_INTERACTIVE = 2,
        LOGON32_LOGON_NETWORK = 3,
        LOGON32_LOGON_BATCH = 4,
        LOGON32_LOGON_SERVICE = 5,
        LOGON32_LOGON_UNLOCK = 7,
        LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
        LOGON32_LOGON_NEW_CREDENTIALS = 9,
    }

    /// <summary>
    /// Value 1 has no member; 0 is the default provider.
    /// </summary>
    public enum LOGON32_PROVIDER : uint
    {
        LOGON32_PROVIDER_DEFAULT = 0,
        LOGON32_PROVIDER_WINNT40 = 2,
        LOGON32_PROVIDER_WINNT50 = 3,
        LOGON32_PROVIDER_VIRTUAL = 4,
    }
}
