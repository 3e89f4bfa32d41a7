/*
 * Defines the add-in's exception family: a base LanlerioException with a free message, and
 * subtypes that each fix their message to a Strings entry. One subtype appends caller-supplied
 * text to its message. Because Error.HandleException tests for the base type, each subtype's
 * Message is shown to the user as is, unless it equals SENDING_REQUEST_ERROR.
 */
using System;
using System.Runtime.Serialization;

namespace BELLERO.Client.Common
{

    /// <summary>
    /// Base of every add-in error in this file, taking either a message alone or a message with an
    /// inner cause.
    /// </summary>
    [Serializable]
    public class LanlerioException : Exception
    {
        public LanlerioException(string message) : base(message)
        {
        }
        public LanlerioException(string message, Exception inner) : base(message, inner)
        {
        }
 
        /// <summary>
        /// Serialization constructor; its body reads nothing from info and chains to Exception's
        /// parameterless constructor.
        /// </summary>
        protected LanlerioException(
          SerializationInfo info,
          StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Each subtype below takes no arguments, so the thrown type alone selects the user-facing
    /// text.
    /// </summary>
    [Serializable]
    public class LanlerioSheetCastException : LanlerioException
    {
        public LanlerioSheetCastException() : base(Strings.SHEET_CAST_ERROR) { }
    }

    [Serializable]
    public class LanlerioNullWbException : LanlerioException
    {
        public LanlerioNullWbException() : base(Strings.NULL_WB_ERROR) { }
    }

    [Serializable]
    public class LanlerioModifyImportException : LanlerioException
    {
        public LanlerioModifyImportException() : base(Strings.MODIFY_IMPORTED_ERROR) { }
    }

    [Serializable]
    public class LanlerioModifyCoeditException : LanlerioException
    {
        public LanlerioModifyCoeditException() : base(Strings.ERROR_EDIT_COEDIT) { }
    }

    [Serializable]
    public class LanlerioAbortException : LanlerioException
    {
        public LanlerioAbortException() : base(Strings.ABORT_ERROR) { }
    }

    [Serializable]
    public class LanlerioMultipleTableException : LanlerioException
    {
        public LanlerioMultipleTableException() : base(Strings.MULTIPLE_TABLE_ERROR) { }
    }

    [Serializable]
    public class LanlerioInvalidRangeException : LanlerioException
    {
        public LanlerioInvalidRangeException() : base(Strings.INVALID_RANGE_ERROR) { }
    }

    [Serializable]
    public class LanlerioFilterRangeException : LanlerioException
    {
        public LanlerioFilterRangeException() : base(Strings.INVALID_RANGE_FILTER_ERROR) { }
    }

    [Serializable]
    public class LanlerioNullKeyException : LanlerioException
    {
        public LanlerioNullKeyException() : base(Strings.NULL_KEY_ERROR) { }
    }

    [Serializable]
    public class LanlerioExternalReferencesException : LanlerioException
    {
        /// <summary>
        /// The range text is joined to the constant with no separator. For example, "Sheet1!A1:B2"
        /// lands directly after EXTERNAL_REFERENCES_ERROR's last character.
        /// </summary>
        public LanlerioExternalReferencesException(string errorRange) : base(Strings.EXTERNAL_REFERENCES_ERROR + errorRange) { }
    }

    [Serializable]
    public class LanlerioMultipleRangeException : LanlerioException
    {
        public LanlerioMultipleRangeException() : base(Strings.VALIDATION_MULTIPLE_RANGE) { }
    }

    [Serializable]
    public class LanlerioRangeOverLimitsExceptionBELLERO : LanlerioException
    {
        /// <summary>
        /// The message is the OVER_LIMITS_ERROR_BELLERO entry.
        /// </summary>
        public LanlerioRangeOverLimitsExceptionBELLERO() : base(Strings.OVER_LIMITS_ERROR_BELLERO) { }
    }

    [Serializable]
    public class LanlerioRecipientException : LanlerioException
    {
        public LanlerioRecipientException() : base(Strings.VALIDATION_RECIPIENT) { }
    }

    [Serializable]
    public class LanlerioMissingFileException : LanlerioException
    {
        public LanlerioMissingFileException() : base(Strings.ERROR_MISSING_FILE) { }
    }

    [Serializable]
    public class LanlerioMalformedViewException : LanlerioException
    {
        public LanlerioMalformedViewException() : base(Strings.ERROR_MALFORMED_VIEW) { }
    }

    [Serializable]
    public class LanlerioExceptionPushOldVersion : LanlerioException
    {
        public LanlerioExceptionPushOldVersion() : base(Strings.ERROR_PUSH_OLD_VERSION) { }
    }

    /// <summary>
    /// Thrown by Error.DeserializeException when the reply text equals ERROR_MISSING_VIEW. Its
    /// Message is that same string, so callers can catch it by type and HandleException still shows
    /// it as is.
    /// </summary>
    [Serializable]
    public class LanlerioMissingViewException : LanlerioException
    {
        public LanlerioMissingViewException() : base(Strings.ERROR_MISSING_VIEW) { }
    }

    [Serializable]
    public class LanlerioDeleteChartException : LanlerioException
    {
        public LanlerioDeleteChartException() : base(Strings.ERROR_MISSING_CHART) { }
    }

    /// <summary>
    /// Carries UNAUTH_COMM_ERROR as its Message, the same text HandleException shows for HTTP 401
    /// and broken-iframe errors.
    /// </summary>
    [Serializable]
    public class LanlerioUnauthenticationException : LanlerioException
    {
        public LanlerioUnauthenticationException() : base(Strings.UNAUTH_COMM_ERROR) { }
    }
}
