/*
 * Loads a JSON environment config file into a two-level map: environment name to service name to a
 * "url:port" host string. It then answers host lookups for the environment named in ServerEnv.
 * PrepareEndpointDictionary must run before GetServiceHost, and ServerEnv must match one of the
 * config's top-level keys. Lookup failures are reported through DebugUtils.Assert.
 */
using System;
using System.IO;
using System.Text;
using Json;
using System.Collections.Generic;

namespace TELNOREN {
    public class EndpointManager
    {
        private Dictionary<string, Dictionary<string, string>> _endPointBag;

        public EndpointManager () { }

        public string ServerEnv {
            get; set;
        }

        public void PrepareEndpointDictionary (string envConfigFilePath) {
            // Rebuilt from scratch on each call, so a second call replaces every previously loaded
            // environment.
            _endPointBag = new Dictionary<string, Dictionary<string, string>>();

            Json.Value config = GetEnvConfig (envConfigFilePath);
            DebugUtils.Assert (config.IsEmpty == false, "EnvConfig failed to parse ", envConfigFilePath);
            config.ForeachObject (delegate (string name, Json.Value env) {
                _endPointBag.Add (name, GetEnvDetails (env));
            });
        }

        public string GetServiceHost(string serviceName) {
            var host = String.Empty;
            Dictionary<string, string> serviceBag = null;

            if(_endPointBag.TryGetValue(ServerEnv, out serviceBag) == true)
            {
                if (serviceBag.TryGetValue(serviceName, out host) == false)
                {
                    DebugUtils.Assert(false, "Unable to find service in env ", ServerEnv, ": ", serviceName);
                }
            }
            else
            {
                DebugUtils.Assert(false, "Unable to find server env: ", ServerEnv);
            }
            // Also reached after the failures above, so a miss asserts twice. If execution
            // continues, the result is String.Empty when the environment is missing but null when
            // only the service is missing, because TryGetValue resets its out argument.
            DebugUtils.Assert(string.IsNullOrEmpty(host) == false, "Unable to find host for ", ServerEnv, ": ", serviceName);

            return host;
        }

        #region Private methods

        private Dictionary<string, string> GetEnvDetails(Json.Value env) {
            var defaultUrl = String.Empty;
            var serviceBag = new Dictionary<string, string>();
            
            defaultUrl = env["defaultUrl"].AsString;
            
            foreach (string name in env.MemberNames) {
                if (name != "defaultUrl") {
                    var host = new StringBuilder();
                    Json.Value service = env[name];
                    if (service["url"].IsNull) {
                        host.Append(defaultUrl);
                    } else {
                        host.Append(service["url"].AsString);
                    }
                    host.Append( ":" );
                    host.Append( service["port"].AsString );
                    
                    serviceBag.Add(name, host.ToString());
                }
            }

            return serviceBag;
        }

        private Json.Value GetEnvConfig (string envConfigFilePath) {
            return Json.Parser.Parse (File.ReadAllText (envConfigFilePath));
        }
        #endregion
    }
}
