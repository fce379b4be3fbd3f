/*
 * Collects name/value pairs in the order they are added and joins them onto the base URL when
 * ToString runs, storing each value as its ToString text.
 */
using System.Collections.Generic;
using System.Text;

namespace Elmerio.BTSyncLib
{
    public class Request
    {
        public List<RequestParameter> Parameters{get;private set;}
        public string BaseUrl{get;private set;}

        public Request(string baseUrl)
        {
            BaseUrl = baseUrl;
            Parameters = new List<RequestParameter>();
        }

        public void AddParameter(string name, object value)
        {
            // A null value throws here, when ToString is called on it.
            Parameters.Add(new RequestParameter(name, value.ToString()));
        }
        
        /// <summary>
        /// Turns the request into a url.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append(BaseUrl);
            for (var i = 0; i < Parameters.Count; i++)
            {
                // No separator goes before the first pair, so BaseUrl must supply it; e.g. base
                // "x?" with a=1 then b=2 gives "x?a=1&b=2".
                b.AppendFormat("{0}{1}={2}", i > 0 ? "&" : "", Parameters[i].Name, Parameters[i].Value);
            }
            return b.ToString();
        }
    }
}
