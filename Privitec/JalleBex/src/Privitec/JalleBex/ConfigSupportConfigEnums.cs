using System;

namespace Privitec.JalleBex
{
    #region ==================== ConnectionIdEnum Enum ====================

    /// <summary>
    /// Zero means unvalidated, so a default value never counts as an identified user.
    /// </summary>
    public enum ConnectionIdEnum
    {
        /// <summary>
        /// No connectionid returned by SSO provider, user not validated
        /// </summary>
        none = 0,
        /// <summary>
        /// connectionid is Windows user name in the form Domain\User
        /// </summary>
        windowsUser,
        /// <summary>
        /// connectionid is the IP address of the device
        /// </summary>
        deviceAddress,
        /// <summary>
        /// connectionid is the http context user in the form HttpUser:Machine\HttpUser
        /// </summary>
        httpContextUser
    }
    
    #endregion ConnectionIdEnum Enum

    #region ==================== JalleBex logging enumerations ====================

    /// <summary>
    /// Level for logging, lower is less detail
    /// </summary>
    public enum LogLevelEnum
    {
        /// <summary>
        /// Only exceptions logged
        /// </summary>
        ExceptionsOnly = 0,
        /// <summary>
        /// Logged screen names as scraped
        /// </summary>
        ScreenNames = 1,
        /// <summary>
        /// Detailed screen names, logic status, and user interaction
        /// </summary>
        ScreenDetails = 2,
        /// <summary>
        /// Detailed logic status
        /// </summary>
        InternalLogic = 3,
        /// <summary>
        /// Decision tree information
        /// </summary>
        LogicExplanation = 4
    }

    #endregion ==================== JalleBex log level enumerations ====================

    #region ==================== JalleBex encryption interface ====================

    /// <summary>
    /// Hooks for encrypting and decrypting configuration text.
    /// </summary>
    public delegate string EncryptConfig(string configText);
    public delegate string DecryptConfig(string configText);

    #endregion ==================== JalleBex encryption interface ====================

}
