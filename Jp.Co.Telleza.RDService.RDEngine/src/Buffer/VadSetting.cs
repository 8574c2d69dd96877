/*
 * Holds a session's VAD settings, an "active" string and a "params" list, for data contract
 * serialization. Init runs from both the constructor and the deserializing hook, so a missing
 * member leaves Active as an empty string and ParamList as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    /// <summary>
    /// VAD Setting
    /// </summary>
    [DataContract]
    public class VadSetting
    {
        /// <summary>
        /// VAD active flag
        /// </summary>
        [DataMember(Name = "active")]
        public string Active { get; set; }

        /// <summary>
        /// SessionParam
        /// </summary>
        [DataMember(Name = "params")]
        public List<string> ParamList { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public VadSetting()
        {
            Init();
        }

        /// <summary>
        /// Initialize member
        /// </summary>
        private void Init()
        {
            Active = string.Empty;
            ParamList = new List<string>();
        }

        /// <summary>
        /// For deserialize
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserializing]
        private void OnDeserializingObject(StreamingContext sc)
        {
            // Needed because data contract deserialization skips the constructor; without it an
            // absent member would stay null.
            Init();
        }
    }
}
