/*
 * Numeric error codes for ULogger decoding; where a name matches one in the common LikeWifiSens
 * enum, so does its number, and 4, for failed processing of already parsed data, is the only value
 * just this set has.
 */
using Comet.Utils.ConvertUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataProcCommon.Converters.ULogger
{
	public enum ULoggerDecoderErrorCodesEnum
	{
		ERROR_CODE_UNKNOWN = 1,
		ERROR_CODE_JSON_DECODE_FAILED = 2,
		ERROR_CODE_DUPLICITE_CHANEL_NUMBER = 3,
		ERROR_CODE_PROCESING_OF_PARSED_DATA_FAILED = 4,
		ERROR_CODE_UNKNOWN_JSON_TYPE = 5,
		ERROR_CODE_UNKNOWN_JSON_VERSION = 6, 
		ERROR_CODE_IS_NOT_ARRAY = 11,
		ERROR_CODE_ARRAY_OUT_OF_BOUNDS = 12,
		ERROR_CODE_IS_NOT_INT = 13,
		ERROR_CODE_INT_OUT_OF_BOUNDS = 14,
		ERROR_CODE_IS_NOT_STRING = 15,
		ERROR_CODE_STRING_OUT_OF_BOUNDS = 16,
		ERROR_CODE_DATETIME_OUT_OF_BOUNDS = 17,
		ERROR_CODE_DATETIME_BAD_FORMAT = 18,
		ERROR_CODE_FLOAT_BAD_HEX_FORMAT = 19,
		ERROR_CODE_FLOAT_ERROR_NOT_ALLOWED = 20,
	}
}
