// Stand-in for SharpGIS's GZipWebClient: a WebClient that asks for gzip and unpacks it.
// .NET's own WebClient does the work.
using System;
using System.Net;

namespace SharpGIS
{
    public class GZipWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = (HttpWebRequest)base.GetWebRequest(address);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            return request;
        }
    }
}
