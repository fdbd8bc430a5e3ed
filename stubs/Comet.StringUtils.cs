// Stand-in for the Comet.StringUtils helper library, which cannot be had here: only the member
// that WebSensor2JsonDecoder.ToString calls.
namespace Comet.StringUtils
{
    public static class StringHelper
    {
        /// <summary>
        /// One line "name: value", with "&lt;null&gt;" for a null value.
        /// </summary>
        public static string DbgFmtEx(object value, string name)
        {
            return name + ": " + (value ?? "<null>");
        }
    }
}
