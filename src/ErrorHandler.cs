/*
 * Keeps one process-wide "last error" as static state and turns it into user-facing text. Callers
 * record a failure with SetError or SetHttpError, test for it with HasError, and later call
 * ShowError to display and clear it. ErrorData pairs the code with named string arguments, and
 * GetMessage resolves the code through a fixed message table. Setting a new error while one is
 * pending replaces it and only logs a warning, so at most the latest error is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class ErrorHandler {

    /// <summary>
    /// Every code that GetMessage can be asked for needs an entry here. GetMessage indexes this
    /// table directly, so a code outside the HTTP fallback range with no entry throws
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<ErrorCode, string> ErrorMessages = new Dictionary<ErrorCode, string>() {
        { ErrorCode.NO_ERROR, "There was no error" },
        { ErrorCode.UNKNOWN_ERROR, "Unknown error" },
        { ErrorCode.NO_INTERNET, "You are not connected to internet" },

        { ErrorCode.ENTER_EMAIL, "You have to enter a correct email" },

        { ErrorCode.ENTER_USERNAME, "You have to enter a correct username (no @ allowed)" },

        { ErrorCode.ENTER_PASSWORD, "You have to enter a password" },

        { ErrorCode.ENTER_EMAIL_USERNAME, "You have to enter a valid username or email" },

        { ErrorCode.WRONG_EMAIL_USERNAME_OR_PASSWORD, "Wrong email/username or password" },

        { ErrorCode.EMAIL_INVALID, "Please enter a valid email address" },
        { ErrorCode.USERNAME_INVALID, "Please enter a valid username" },

        { ErrorCode.CREDIT_CARD_NUMBER_INVALID, "Please enter valid credit card number" },
        { ErrorCode.CREDIT_CARD_NUMBER_EXP_MONTH_INVALID, "Please enter valid expiration month" },
        { ErrorCode.CREDIT_CARD_NUMBER_EXP_YEAR_INVALID, "Please enter valid expiration year" },
        { ErrorCode.CREDIT_CARD_NUMBER_CVC_INVALID, "Please enter valid CVC" },
        { ErrorCode.MISSING_FULL_NAME, "Please enter your full name" },

        { ErrorCode.USER_BLACK_LISTED, "Your account has been blocked for violating our Terms of Service by using illegal version of the app.\n For more information please visit Privaren Helpcenter" },

        { ErrorCode.USER_ALREADY_REGISTERED, "This email is already registered" },
        { ErrorCode.USERNAME_ALREADY_IN_USE, "This username is already in use" },
        { ErrorCode.EMAIL_ALREADY_IN_USE, "This email is already in use" },
        
        { ErrorCode.FAILED_TO_SIGNIN, "Failed to sign in" },
        { ErrorCode.FAILED_TO_REGISTER, "Failed to register" },

        // Facebook
        { ErrorCode.FACEBOOK_SIGNIN_FAILED, "Failed to sign in via Facebook" },
        { ErrorCode.FACEBOOK_UNLINK_FAILED, "Failed to unlink your Facebook profile. Please try again." },
        { ErrorCode.FACEBOOK_LINK_FAILED, "Failed to link your Facebook profile. Please try again." },

        // Outmigrated user with wrong password
        { ErrorCode.RESERVED_EMAIL_WRONG_PASSWORD, "This email have been reserved for GuitarBots user, please use the same password to login" },
        { ErrorCode.RESERVED_EMAIL_WRONG_PASSWORD_SIGNUP, "This email have been reserved for GuitarBots user, please use the same password to login" },

        { ErrorCode.GENERIC_HTTP_ERROR_400, "Bad Request" },
        { ErrorCode.GENERIC_HTTP_ERROR_401, "Unauthorized" },
        { ErrorCode.GENERIC_HTTP_ERROR_403, "Forbidden" },
        { ErrorCode.GENERIC_HTTP_ERROR_404, "Not Found" },
        { ErrorCode.GENERIC_HTTP_ERROR_405, "Method not allowed" },
        { ErrorCode.GENERIC_HTTP_ERROR_408, "Request Timeout" },
        { ErrorCode.GENERIC_HTTP_ERROR_409, "Conflict" },
        { ErrorCode.GENERIC_HTTP_ERROR_500, "Internal Server Error" },
        { ErrorCode.GENERIC_HTTP_ERROR_501, "Not Implemented" },
        { ErrorCode.GENERIC_HTTP_ERROR_502, "Bad gateway" },
        { ErrorCode.GENERIC_HTTP_ERROR_503, "Service Unavailable" },
        { ErrorCode.GENERIC_HTTP_ERROR_504, "Gateway timeout" },
        { ErrorCode.GENERIC_HTTP_ERROR_UNKNOWN, "Unknown http error" },
        
        // Content Download Errors
        { ErrorCode.DOWNLOAD_TIMEOUT, "Download timeout. Please try again." },
        { ErrorCode.FAILED_CONVERTING_GP_DATA, "Failed to convert GuitarPro data" },
        { ErrorCode.FAILED_CONVERTING_AUDIO_DATA, "Failed to convert Audio data" },
        { ErrorCode.URL_INVALID, "Invalid URL" },

    };
    
    /// <summary>
    /// Never null in this code: it starts as NO_ERROR, and ClearError resets it with a fresh
    /// instance rather than null.
    /// </summary>
    private static ErrorData lastError = new ErrorData(ErrorCode.NO_ERROR);
    
    // Public methods and properties
    public static bool HasError() {
        return lastError.code != ErrorCode.NO_ERROR;
    }
    
    public static ErrorData GetLastError() {
        return lastError;
    }
    
    public static void SetError(ErrorCode errorCode) {
        if (HasError()) {
            // The earlier error is overwritten, not queued, and the warning records its numeric
            // code and text. GetMessage may rewrite that code while building the warning.
            Debug.LogWarning("Last error was already set: [" + (int)lastError.code + "] " + lastError.GetMessage());
        }
        lastError = new ErrorData(errorCode);
    }

    /// <summary>
    /// Codes in 400..599 are cast straight to ErrorCode, so the HTTP codes line up with the enum
    /// only through their numeric values. For example, 404 becomes (ErrorCode)404, while 302 or 0
    /// become GENERIC_HTTP_ERROR_UNKNOWN.
    /// </summary>
    public static void SetHttpError(int statusCode) {
        if (statusCode >= 400 && statusCode < 600) {
            SetError((ErrorCode)statusCode);
        }
        else {
            SetError(ErrorCode.GENERIC_HTTP_ERROR_UNKNOWN);
        }
        // GetLastError returns the instance SetError just stored, so this mutates the pending
        // error in place. For status 302, that error carries args["code"] = "302".
        GetLastError().SetArgument("code", statusCode.ToString());
    }


    public static void ClearError() {
        lastError = new ErrorData(ErrorCode.NO_ERROR);
    }
    
    /// <summary>
    /// Clearing happens only after a popup or the banned page has been requested, so each recorded
    /// error is shown at most once. When nothing is set, the call does nothing.
    /// </summary>
    public static void ShowError() {
        if (HasError()) {
            if (GetLastError().code == ErrorCode.USER_BLACK_LISTED) {
                SimpleMenuPage<BannedNotification>.Show();
            } else {
                // A square screen counts as landscape here, since portrait requires width strictly
                // below height.
                if (Screen.width < Screen.height) {
                    PortraitErrorPopup.Show(GetLastError().GetMessage());
                }
                else {
                    GenericErrorPopup.Show(GetLastError().GetMessage());
                }
                
            }
            ClearError();
        }
    }

    /// <summary>
    /// Fields are public and mutable. GetLastError hands out this same object, so any change to it
    /// affects the stored error.
    /// </summary>
    public class ErrorData {
        public ErrorCode                      code;
        public Dictionary<string, string>   args;

        public ErrorData(ErrorCode errorCode)
        {
            this.code = errorCode;
            this.args = new Dictionary<string, string>();
        }

        /// <summary>
        /// Assigning by indexer means a repeated key replaces the earlier value instead of
        /// throwing.
        /// </summary>
        public void SetArgument(string key, string value) {
            this.args[key] = value;
        }

        public string GetMessage() {
            // Covers codes cast from unmapped HTTP statuses. For example, (ErrorCode)418 with no
            // table entry becomes GENERIC_HTTP_ERROR_UNKNOWN, and the code field is overwritten
            // permanently, so HasError and later reads see the new code. The bounds are exclusive
            // at both ends.
            if ((int)this.code > 400 && (int)this.code < 600 && !ErrorMessages.ContainsKey(this.code)) {
                this.code = ErrorCode.GENERIC_HTTP_ERROR_UNKNOWN;
            }
            string message = ErrorMessages[this.code];
            return message;
        }
    }
}
