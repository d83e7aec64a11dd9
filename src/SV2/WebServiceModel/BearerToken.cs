/*
 * Holds a token string and its expiration string as serializable data-contract members.
 */
using System;
using System.Runtime.Serialization;

namespace SV2.WebServiceModel
{
    [Serializable]
    [DataContract]
    public class BearerToken
    {
        [DataMember]
        public string token { get; set; }
        [DataMember]
        public string expiration { get; set; }
    }
}
