// Decodes one message file with the decoder named on the command line and prints the decoded
// message as indented JSON: dotnet run --project example -- <decoder> <file>
using System;
using System.Collections.Generic;
using System.IO;
using DataProcCommon.Converters.ULogger;
using EvdaBex.Converters.LoraSensor;
using EvdaBex.Converters.MS;
using EvdaBex.Converters.Sigfox;
using EvdaBex.Converters.WebSensor;
using EvdaBex.Converters.WebSensor2;
using EvdaBex.Converters.WifiSensor;
using EvdaBex.Model.RawMessage;
using Newtonsoft.Json;

var decoders = new Dictionary<string, Func<string, object>>
{
    ["ulogger"] = text => new ULoggerDataSampleJsonDecoder().Parse(text),
    ["ulogger-simid"] = text => new ULoggerSimIdDataDecoder().Parse(text),
    ["ulogger-location"] = text => new ULoggerLocationDataDecoder().Parse(text),
    ["wifisensor"] = text => WifiSensorJsonDecoder.Parse(text),
    ["websensor2"] = text => WebSensor2JsonDecoder.Parse(text),
    ["websensor-xml"] = text => WebSensorXmlDecoder.Parse(text),
    ["ms-xml"] = text => MSXmlDecoder.Parse(text),
    ["sigfox"] = text => SigfoxMessageDecoder.Decode(JsonConvert.DeserializeObject<SigfoxRawMessage>(text)),
    ["lora"] = text => LoraSensorMessageDecoder.Decode(JsonConvert.DeserializeObject<LoraSensorRawMessage>(text), out _),
};

if (args.Length != 2 || !decoders.TryGetValue(args[0], out var decode))
{
    Console.WriteLine("usage: dotnet run --project example -- <decoder> <file>");
    Console.WriteLine("decoders: " + string.Join(", ", decoders.Keys));
    return 1;
}
Console.WriteLine(JsonConvert.SerializeObject(decode(File.ReadAllText(args[1])), Formatting.Indented));
return 0;
