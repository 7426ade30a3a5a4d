/*
 * Data contract for the license lookup reply: whether the support agreement is valid now and
 * whether the license is connected to the service.
 */
using System.Runtime.Serialization;

namespace EWPClient
{
    [DataContract(Namespace = "https://ss.vendor.example/api/", Name = "LicenseResponse")]
    public class LicenseResponse
    {
        [DataMember(Order = 1)]
        public bool ServiceavtaletÄrGiltigtJustNu { get; set; }

        [DataMember(Order = 1)]
        public bool AnslutenTillSso { get; set; }

    }
}
