/*
 * Asks a Java helper class on Android whether the device fails any of up to four checks, choosing
 * which checks run from a list of test names. The Java class handle is created on first use and
 * cached in a static field. On every other platform no Java call is made and the answer is false.
 * The iPhone test names are not consulted by this code.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Xenon
{

	// This class is for utilities that are common across all Xenon games.
	public class JackedUtilities
	{
		public const string IPhoneJBCheckTerminal = "CheckTerminal";
		public const string IPhoneJBCheckFilesExist = "CheckFilesExist";
		public const string IPhoneJBCheckFork = "CheckFork";
		public const string IPhoneJBCheckSymolicLink = "CheckSymbolicLink";
		public const string IPhoneJBCheckPrivateWrite = "CheckPrivateWrite";
		public const string AndroidJBCheckTestKeys = "CheckTestKeys";
		public const string AndroidJBCheckSuperUserAPK = "CheckSuperUserAPK";
		public const string AndroidJBCheckSUPaths = "CheckSUPaths";
		public const string AndroidJBTrySUCommand = "TrySUCommand";
		private const string AndroidJavaTestJBClass = "com.mivalin.xenon.wbgutilitieslibrary.TestJB";

		private static AndroidJavaClass UtilitiesJava;


		/// <summary>
		/// Created on first access and reused afterwards. The null check throws
		/// MissingReferenceException rather than returning null.
		/// </summary>
		private static AndroidJavaClass Utilities
		{
			get
			{
				if (UtilitiesJava == null)
				{
					LoggingManager.Log("XenonUtilities: UtilitiesJava");
					UtilitiesJava = new AndroidJavaClass (AndroidJavaTestJBClass);
					LoggingManager.Log("XenonUtilities: UtilitiesJava - " + UtilitiesJava);
					if ( UtilitiesJava == null )
					{
						LoggingManager.Log("XenonUtilities: FAILED.");
						throw new MissingReferenceException( String.Format("XenonUtilities failed to load {0} class", AndroidJavaTestJBClass) );
					}
				}

				return UtilitiesJava;
			}
		}

		/// <summary>
		/// A null list turns on all four checks. Otherwise a check runs only if its exact name is
		/// in the list, so ["CheckSUPaths"] passes false, false, true, false. An empty list still
		/// makes the Java call, with all four checks off.
		/// </summary>
		public static bool isDeviceJacked(List<string> jacked_tests = null)
		{
			bool jacked = false;

			if (jacked_tests == null)
			{
				LoggingManager.Log("Utilities::isJailbroken called with no definition. Running all tests.");
			}

			if (Application.platform == RuntimePlatform.Android)
			{
				bool checkTestKeys = jacked_tests == null || jacked_tests.Contains (AndroidJBCheckTestKeys);
				bool checkForSuperUserAPK = jacked_tests == null || jacked_tests.Contains (AndroidJBCheckSuperUserAPK);
				bool checkSUPaths = jacked_tests == null || jacked_tests.Contains (AndroidJBCheckSUPaths);
				bool trySUCommand = jacked_tests == null || jacked_tests.Contains (AndroidJBTrySUCommand);

				jacked = Utilities.CallStatic<bool>(
					"isDeviceJacked",
					checkTestKeys,
					checkForSuperUserAPK,
					checkSUPaths,
					trySUCommand
				);
			}

			return jacked;
		}

		public static void setLoggingEnabled(bool logging_enabled)
		{

		}
	}
}
