/*
 * Defines boot and login events that derive directly from Base, so gathering adds only the common
 * analytics_type, group and session_time fields, not the player snapshot from Basic.
 */
using System;
using UnityEngine;

public partial class AnalyticsEvents {

    public class Technical : Base {
        #region Enum

        protected Technical(String name, long sampleRate) : base(name, sampleRate) {}

        public static readonly Technical _Awake = new Technical("awake", 100);
        public static readonly Technical _PostBoot = new Technical("post_boot", 100);
        public static readonly Technical _PostLogin = new Technical("post_login", 100);
        

        public static readonly Technical[] Values = new Technical[] {
            _Awake, _PostBoot, _PostLogin
        };

        public static Technical Awake() {
            return _Awake;
        }

        public static Technical PostBoot() {
            return _PostBoot;
        }

        public static Technical PostLogin(String loginStatus) {
            // PostLogin writes into UserProperties rather than EventParameters.
            _PostLogin.UserProperties["login_status"] = loginStatus;
            var errorType = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType();
            // server_error is set only when the server reports an error; nothing here removes it,
            // so a value from an earlier failed login stays on the shared instance.
            if (errorType != ServerDataManager.ServerErrorType.NONE)
            {
                _PostLogin.UserProperties["server_error"] = errorType.ToString();
            }
            return _PostLogin;
        }
        #endregion
    }

}
