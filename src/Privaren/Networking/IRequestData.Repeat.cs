/*
 * Read-only description of one request: target Uri, verb, header pairs, body bytes and BestHTTP
 * Credentials, which IHTTPExecutor methods consume.
 */
using System;
using System.Collections.Generic;
using BestHTTP.Authentication;

namespace Privaren.Networking
{
    public interface IRequestData
    {
        Uri Uri {
            get;
        }

        HTTPMethod Method {
            get;
        }

        IEnumerable<KeyValuePair<string, string>> Headers {
            get;
        }

        byte[] Data {
            get;
        }

        Credentials Credentials {
            get;
        }
    }
}
