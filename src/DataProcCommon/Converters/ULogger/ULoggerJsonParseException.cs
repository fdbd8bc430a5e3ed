/*
 * Exception that carries an error code and up to four array indices, one per nesting level, that
 * locate the failing element. A value of -1 marks an unused level. Message is overridden to return
 * ToString, so both give the code text, the compact detail and the message passed to the
 * constructor. GetJSONShortDetail gives the compact form that contains only numbers.
 */
using System;

namespace DataProcCommon.Converters.ULogger
{
    public class ULoggerJsonParseException : Exception
    {

        /// <summary>
        /// The constructor always assigns these, so the initializers never show through.
        /// </summary>
        ULoggerDecoderErrorCodesEnum code = 0;
        int arr0Idx = -1;
        int arr1Idx = -1;
        int arr2Idx = -1;
        int arr3Idx = -1;

        public ULoggerJsonParseException(string message,
                ULoggerDecoderErrorCodesEnum code = ULoggerDecoderErrorCodesEnum.ERROR_CODE_UNKNOWN,
                int arr0Idx = -1, int arr1Idx = -1, int arr2Idx = -1, int arr3Idx = -1,
                 Exception innerException = null
            ) : base(message, innerException)
        {
            this.code = code;
            this.arr0Idx = arr0Idx;
            this.arr1Idx = arr1Idx;
            this.arr2Idx = arr2Idx;
            this.arr3Idx = arr3Idx;
        }

        /// <summary>
        /// For example, ParseInt(jsonArr[5], ..., 5) failing on range gives "[c,5,-1,-1,-1]", where
        /// c is the numeric value of ERROR_CODE_INT_OUT_OF_BOUNDS.
        /// </summary>
        public string GetJSONShortDetail()
        {
            return string.Format("[{0},{1},{2},{3},{4}]", (int)code, arr0Idx, arr1Idx, arr2Idx, arr3Idx);
        }

        private string ErrorCodeAsStr
        {
            get
            {
                // Each known code is shown as its number in parentheses followed by a fixed
                // English text.
                switch (code)
                {
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_UNKNOWN: return string.Format("({0}) Unknown error.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_JSON_DECODE_FAILED: return string.Format("({0}) JSON decode failed.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_DUPLICITE_CHANEL_NUMBER: return string.Format("({0}) Duplicite channel number found.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_PROCESING_OF_PARSED_DATA_FAILED: return string.Format("({0}) Processing of parsed data failed.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_UNKNOWN_JSON_TYPE: return string.Format("({0}) Unknown JSON type found.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_UNKNOWN_JSON_VERSION: return string.Format("({0}) Unknown JSON version found.", (int)code);

                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_IS_NOT_ARRAY: return string.Format("({0}) Argument is not array.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_ARRAY_OUT_OF_BOUNDS: return string.Format("({0}) Argument (array) is out of bounds.", (int)code);

                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_IS_NOT_INT: return string.Format("({0}) Argument is not int.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_INT_OUT_OF_BOUNDS: return string.Format("({0}) Argument (int) is out of bounds.", (int)code);

                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_IS_NOT_STRING: return string.Format("({0}) Argument is not string.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_STRING_OUT_OF_BOUNDS: return string.Format("({0}) Argument (string) is out of bounds.", (int)code);

                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_DATETIME_OUT_OF_BOUNDS: return string.Format("({0}) Argument (datetime) is out of bounds.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_DATETIME_BAD_FORMAT: return string.Format("({0}) Argument (datetime) is of bad format.", (int)code);

                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_FLOAT_BAD_HEX_FORMAT: return string.Format("({0}) Argument (float) is of bad hex format.", (int)code);
                    case ULoggerDecoderErrorCodesEnum.ERROR_CODE_FLOAT_ERROR_NOT_ALLOWED: return string.Format("({0}) Argument (float) error value is not allowed.", (int)code);

                    // Codes not listed fall through to here, and string.Format prints the enum
                    // name for them.
                    default: return string.Format("Unknown error code: {0}", code);
                }
            }
        }

        public override string ToString()
        {
            // base.Message is required here, because this.Message calls ToString and would recurse
            // without end.
            return "Error code: " + this.ErrorCodeAsStr + " Short detail: " + GetJSONShortDetail() + " Message: " + base.Message;
        }

        /// <summary>
        /// Callers and loggers that read only Message still get the code and indices.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.ToString();
            }
        }
    }
}
