/*
 * Holds the "active" and "params" string lists for a session's text filter settings, read through
 * data contract serialization. Both the constructor and the deserializing hook run Init, so
 * neither list is null just because the input left it out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    /// <summary>
    /// Setting of Session param(Special Text Filter)
    /// </summary>
    [DataContract]
    public class TextFilterSetting
    {
        /// <summary>
        /// Target of Session param
        /// </summary>
        [DataMember(Name = "active")]
        public List<string> ActivateList { get; set; }

        /// <summary>
        /// SessionParam
        /// </summary>
        [DataMember(Name = "params")]
        public List<string> ParamList { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public TextFilterSetting()
        {
            Init();
        }

        /// <summary>
        /// Initialize member
        /// </summary>
        private void Init()
        {
            ActivateList = new List<string>();
            ParamList = new List<string>();
        }

        /// <summary>
        /// For deserialize
        /// </summary>
        /// <param name="sc"></param>
        [OnDeserializing]
        private void OnDeserializingObject(StreamingContext sc)
        {
            // Data contract deserialization does not call the constructor, so this hook creates
            // the empty lists before member values are assigned. A payload without "params" leaves
            // ParamList empty rather than null.
            Init();
        }
    }
}
