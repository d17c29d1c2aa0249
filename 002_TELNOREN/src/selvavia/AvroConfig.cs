/*
 * Shared static settings for analytics upload: the event path ending in a uid query, two endpoint
 * bases, and the multipart boundary string.
 */
using UnityEngine;
using Avro;
using Avro.Generic;
using Avro.IO;
using Avro.File;

namespace selvavia
{
    public class AvroConfig
    {
        public static string m_avroGamePath = "dcl/v1/event?uid=";
        public static string m_WBAEndpoint_Dev = "https://dev-event.analytics.example/";
        public static string m_WBAEndpoint_Prod = "https://prod-event.analytics.example/";
        public static string m_boundaryString = "abcdefg";
    }
}
