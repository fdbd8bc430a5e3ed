/*
 * Base class for decoders of device JSON arrays whose first two elements are a type and a version.
 * CheckTypeAndVersion reads both into the shared fields and then calls the subclass's CheckType
 * and CheckVersion, which read those fields. The fields therefore hold meaningful values only
 * after that call. ParseSN runs the same check and then hands the array to the subclass's
 * ParseSNInternal.
 */
using Newtonsoft.Json.Linq;

namespace DataProcCommon.Converters.ULogger
{
    public abstract class ULoggerDataSampleJsonDecoderBase
    {
        /// <summary>
        /// Set by ParseTypeAndVersion and overwritten on every check, so they describe the last
        /// array checked by this instance.
        /// </summary>
        protected int _jsonType;
        protected int _jsonVer;

        protected abstract bool CheckType();
        protected abstract bool CheckVersion();
        protected abstract int ParseSNInternal(JToken jsonArr);

        /// <summary>
        /// Reads JSON type and version from jsonArr into _jsonType and _jsonVer and checks them.
        /// </summary>
        protected void CheckTypeAndVersion(JToken jsonArr)
        {
            this.ParseTypeAndVersion(jsonArr);
            // The type is checked first because the set of valid versions depends on the type, as
            // the switch in ULoggerIngressAllTypesDecoder.CheckVersion shows.
            if (!CheckType())
            {
                throw new ULoggerJsonParseException(string.Format("JSON Type = {0}", _jsonType), code: ULoggerDecoderErrorCodesEnum.ERROR_CODE_UNKNOWN_JSON_TYPE);
            }
            if (!CheckVersion())
            {
                throw new ULoggerJsonParseException(string.Format("JSON Type = {0}, JSON Version = {1}", _jsonType, _jsonVer), code: ULoggerDecoderErrorCodesEnum.ERROR_CODE_UNKNOWN_JSON_VERSION);
            }
        }

        private void ParseTypeAndVersion(JToken jsonArr)
        {
            // The array must have 2 to 999 elements, and the type and version must each be 0 to
            // 255. The last argument is the element index reported in the exception.
            ULoggerJsonDecoderHelper.CheckIsArray(jsonArr, 2, 999);
            _jsonType = ULoggerJsonDecoderHelper.ParseInt(jsonArr[0], 0, 255, 0);
            _jsonVer = ULoggerJsonDecoderHelper.ParseInt(jsonArr[1], 0, 255, 1);
        }

        /// <summary>
        /// Malformed JSON fails inside JsonConvert with a Json.NET exception, not a
        /// ULoggerJsonParseException.
        /// </summary>
        public int ParseSN (string data) {
            return ParseSN(Newtonsoft.Json.JsonConvert.DeserializeObject<JToken>(data));
        }

        public int ParseSN(JToken jsonArr)
        {
            CheckTypeAndVersion(jsonArr);
            return ParseSNInternal(jsonArr);
        }

    }
}
