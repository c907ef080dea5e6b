/*
 * Web client for the Pelravex services, which answer in UTF-8 JSON.
 */
using System.Net;
using System.Text;

namespace VelriTra.Helpers.Web
{
    public class PelravexWebClient : WebClient
    {
        public PelravexWebClient()
        {
            Encoding = Encoding.UTF8;
        }
    }
}
