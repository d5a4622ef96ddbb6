// Stand-in for the CodeScales.Http client library: its connection pool calls. This part of the
// program opens no HTTP connection, so the purge only reports itself.
using System;

namespace CodeScales.Http
{
    public static class HttpClient
    {
        public static void SetConnectionPoolLimit(int limit)
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = limit;
        }

        public static void PurgeConnectionPool()
        {
            Console.WriteLine("[http] connection pool purged");
        }
    }
}
