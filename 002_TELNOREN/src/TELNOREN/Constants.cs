namespace TELNOREN{
public class Constants{

		/// <summary>
		/// Compared against Unity's Time.time, which is in seconds.
		/// </summary>
		public const long HEARTBEAT_ELAPSED_TIME_S                  = 30;	// when no other request has gone out in the last x seconds, the
																		// heartbeat characters request will be issued
		public const long REQUEST_TIMEOUT_S                         = 30;	// number of seconds to wait before request has timed out
		public const long RETRY_INTERVAL_S                          = 2;    //number of seconds to wait before issuing a retry request
		/// <summary>
		/// Zero means the queue may send a request on every Update.
		/// </summary>
		public const int PROCESS_QUEUE_THRESHOLD_MS                 = 0;	// time between process queue of requests

        // TELNOREN P2 Request Header Constants
        public const string AUTH_USER_KEY                          = "auth-user-key";
        public const string AUTH_TOKEN                             = "auth-token";
        public const string X_TELNOREN_TRANSACTION_ID                   = "x-telnoren-transaction-id";
		public const string X_TELNOREN_CAS_TOKEN                        = "x-telnoren-cas-token";
        public const string X_TELNOREN_GAME_ID                          = "x-telnoren-game-id";
        public const string X_TELNOREN_LOCALE                           = "x-telnoren-locale";
        public const string ACCEPT_ENCODING                        = "Accept-Encoding";
        public const string DEVICE_ID                              = "device-id";

		//Http request types
		public const string HTTP_GET				 				= "get";
		public const string HTTP_POST				 				= "post";

		// Service paths
		public const string ACCOUNT_SERVICE_PATH                    = "/account";
		public const string ACCOUNT_SERVICE_REGISTER_DEVICE_PATH    = "/registerDevice";

		public const string AUTH_SERVICE_PATH			            = "/auth";
		public const string AUTH_GET_BUILD_VERSION_SERVICE_PATH     = "/getBuildVersion";

		public const string TRANSACTION_SERVICE_PATH                = "/transaction";

        /// <summary>
        /// Leaderboard requests use the host root path.
        /// </summary>
        public const string LEADERBOARD_SERVICE_PATH                = "/";

		public const string MESSAGING_SERVICE_PATH                  = "/messaging";

		public const string PROFILE_SERVICE_PATH                    = "/profiles";
		public const string PROFILE_FIND_SERVICE_PATH               = "/profiles/find";
		public const string PROFILE_FIGHT_SERVICE_PATH              = "/profiles/fight";
        
        /// <summary>
        /// Heartbeat monitor timer.
        /// </summary>
        public const int TIMER_INTERVAL = 1;


        public const string UnhandledExceptionController     = "UnhandledExceptionController";
    }
}
