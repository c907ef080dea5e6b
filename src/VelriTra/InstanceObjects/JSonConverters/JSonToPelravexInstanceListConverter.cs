/*
 * Turns JSON array text into a sorted list of valid PelravexInstance objects and reports the
 * outcome through a result object with a status enum. parseInstanceJSonString parses the text as a
 * JArray and deserializes each element separately, with HandleDeserializationError as the error
 * callback, so a bad element is logged and skipped instead of aborting the whole list. Elements
 * that deserialize are filtered through checkValidity and then sorted. Text that is not a JSON
 * array yields wrongformat, and an empty array yields instancesentrymissing.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using VelriTra.LocationObjects;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace VelriTra.InstanceObjects.JSonConverters
{
    public static class JSonToPelravexInstanceListConverter
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Marks every deserialization error as handled so Json.NET carries on instead of throwing.
        /// The logged ID comes from the object being filled when that is already a
        /// PelravexInstance, otherwise -1 is logged.
        /// </summary>
        public static void HandleDeserializationError(object sender, ErrorEventArgs errorArgs)
        {
            var currentError = errorArgs.ErrorContext.Error.Message;
            var instanceID = errorArgs.CurrentObject is PelravexInstance ins ? ins.ID : -1;
            _logger.Log(LogLevel.Warn, "Could not parse instance " + instanceID + " while initializing + , " + currentError);
            errorArgs.ErrorContext.Handled = true;
        }
        /// <summary>
        /// Outcomes: unparsable or non-array text gives wrongformat, and [] gives
        /// instancesentrymissing. An array where no element deserializes to a non-null object also
        /// gives wrongformat. Otherwise the result is success, even when checkValidity rejects
        /// every element, in which case ConverterResultList is empty.
        /// </summary>
        public static JSonToPelravexInstanceListConverterResult parseInstanceJSonString(string json)
        {
            JArray? cams = new JArray();
            try
            {
                cams = JArray.Parse(json);
            }
            catch
            {
                return new JSonToPelravexInstanceListConverterResult() { ConverterResult = JSonToPelravexInstanceListConverterResult.ConverterResultType.wrongformat };
            }
            if (cams.Count > 0)
            {
                List<JToken> cameraTokens = cams.Children().ToList();
                List<PelravexInstance> pelravexCameraList = new List<PelravexInstance>();
                foreach (JToken pelravexCameraToken in cameraTokens)
                {
                    // Each element is deserialized from its own text, so an error stays local to
                    // that element; unknown JSON members and null values are ignored rather than
                    // reported.
                    var pelravexCameraInstance = JsonConvert.DeserializeObject<PelravexInstance>(pelravexCameraToken.ToString(), new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        Error = HandleDeserializationError
                    });
                    if (pelravexCameraInstance != null)
                    {
                        pelravexCameraList.Add(pelravexCameraInstance);
                    }
                }

                if (pelravexCameraList.Count > 0)
                {
                    List<PelravexInstance> validCams = new List<PelravexInstance>();
                    foreach (PelravexInstance cameraInstance in pelravexCameraList)
                    {
                        if (cameraInstance.checkValidity())
                        {
                            validCams.Add(cameraInstance);
                        }
                    }
                    // Sorts by Country, then CustomerName, then Name, each with the default
                    // comparer of its property type.
                    validCams = validCams.OrderBy(x => x.Country).ThenBy(x => x.CustomerName).ThenBy(x => x.Name).ToList();
                    return new JSonToPelravexInstanceListConverterResult() { ConverterResult = JSonToPelravexInstanceListConverterResult.ConverterResultType.success, ConverterResultList = validCams };
                }
                else
                {
                    return new JSonToPelravexInstanceListConverterResult() { ConverterResult = JSonToPelravexInstanceListConverterResult.ConverterResultType.wrongformat };
                }
            }
            else
            {
                return new JSonToPelravexInstanceListConverterResult() { ConverterResult = JSonToPelravexInstanceListConverterResult.ConverterResultType.instancesentrymissing };
            }
        }
    }
    public class JSonToPelravexInstanceListConverterResult
    {
        /// <summary>
        /// The list starts empty, so callers can read ConverterResultList without a null check
        /// whatever the status.
        /// </summary>
        public JSonToPelravexInstanceListConverterResult()
        {
            ConverterResultList = new List<PelravexInstance>();
        }
        public enum ConverterResultType
        {
            /// <summary>
            /// parseInstanceJSonString never sets this value; it is the enum default, so a freshly
            /// constructed result reports it until ConverterResult is assigned.
            /// </summary>
            initialising,
            success,
            instancesentrymissing,
            wrongformat
        }

        public ConverterResultType ConverterResult { get; set; }
        public List<PelravexInstance> ConverterResultList { get; set; }
    }
}
