/*
 * Wraps a native payment-reader library that is loaded at run time. LoadScannerLibrary loads the
 * DLL, binds its exports to static delegates and runs its init routine. GetLibVersion,
 * GetPaymentXMLData and GetErrorMessage then call through those delegates, and CloseLibrary shuts
 * the library down. All state is static and shared by the whole process. GetLibVersion and
 * GetPaymentXMLData return -1 while their delegate is still null, so LoadScannerLibrary has to run
 * first. Text comes back through a StringBuilder whose size the caller passes in; it is enlarged
 * and the call repeated while the native function returns 9.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

using LanvoNo.SmartBudget.WelraLor;
using LanvoNo.SmartBudget.KSBase;

namespace LanvoNo.SmartBudget.Classes
{
	public class PaymentScanner
	{
		/// <summary>
		/// Signatures of the native exports; GetDelegate binds each one by export name in
		/// InitDelegates.
		/// </summary>
		private delegate void ApiDoneDelegate();
		private delegate long ApiInitDelegate(string path);
		private delegate int GetApiDataDelegate(int bufSize, StringBuilder buffer, ref int realCount);
		private delegate string GetErrorStrSDelegate(int errCode);
		private delegate int GetVersionDelegate(int bufSize, StringBuilder buffer, ref int realCount);
		private delegate int GetXMLDataDelegate(int bufSize, StringBuilder buffer, ref int realCount);
		private delegate void HardwareBeepDelegate(int count);
        
		/// <summary>
		/// Set only after the native init call returns 0; while it is false, LoadScannerLibrary
		/// loads and binds again on every call.
		/// </summary>
		private static bool m_delegatesInitialized = false;
		private static ApiInitDelegate           ApiInit;
		private static HardwareBeepDelegate      HardwareBeep;
		private static GetVersionDelegate        GetVersion;
		private static GetErrorStrSDelegate      GetErrorStrS;
		private static GetApiDataDelegate        GetApiData;
		private static GetXMLDataDelegate        GetXMLData;
		private static ApiDoneDelegate           ApiDone;
	    
		private PaymentScanner()
		{
		}
		
		/// <summary>
		/// Every delegate is replaced here, so calling this with another library handle rebinds all
		/// the exports.
		/// </summary>
		private static void InitDelegates(IntPtr hLib)
		{
			ApiInit      = GetDelegate<ApiInitDelegate>     (hLib, "ApiInit");
			GetVersion   = GetDelegate<GetVersionDelegate>  (hLib, "GetVersion");
			GetErrorStrS = GetDelegate<GetErrorStrSDelegate>(hLib, "GetErrorStrS");
			HardwareBeep = GetDelegate<HardwareBeepDelegate>(hLib, "HardwareBeep");
			GetApiData   = GetDelegate<GetApiDataDelegate>  (hLib, "GetApiData");
			GetXMLData   = GetDelegate<GetXMLDataDelegate>  (hLib, "GetXMLData");
			ApiDone      = GetDelegate<ApiDoneDelegate>     (hLib, "ApiDone");
		}

		[DllImport("kernel32")]
		private static extern IntPtr LoadLibrary(string lpLibFileName);
		
		[DllImport("kernel32", CharSet = CharSet.Ansi)]
		private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

		/// <summary>
		/// Returns the native init result, or 0 without doing anything when a previous load already
		/// succeeded. When init fails, the delegates stay bound, so GetErrorMessage and the other
		/// wrappers can still call into the library. A second call loads and initializes it again.
		/// </summary>
		public static long LoadScannerLibrary(string path)
		{
			if (!m_delegatesInitialized)
			{
				if (Misc.IsStringEmpty(path))
				{
					path = "BPKnlApi.dll";
				}
				IntPtr hLib = LoadLibrary(path);
				if (hLib == IntPtr.Zero)
				{
					throw new FileNotFoundException("No library", path);
				}
				PaymentScanner.InitDelegates(hLib);
				// The native init receives the folder of the library path, not the file path
				// itself.
				long result = PaymentScanner.ApiInit(Path.GetDirectoryName(path));
				if (result == 0)
				{
					// One beep on success and three on failure give audible feedback from the
					// reader hardware.
					PaymentScanner.HardwareBeep(1);
				}
				else
				{
					ClientLogger.Error(string.Format("Ошибка инициализации считывателя платежек. {0}", GetErrorStrS(((int) result))));
					PaymentScanner.HardwareBeep(3);
				}
				PaymentScanner.m_delegatesInitialized = result == 0;
				return result;
			}
			return 0;
		}
		
		private static T GetDelegate<T>(IntPtr hLib, string functionName)
		{
			IntPtr fnPtr = GetProcAddress(hLib, functionName);
			object adrOfFunctionToCall = Marshal.GetDelegateForFunctionPointer(
				fnPtr,
				typeof(T));
			return (T) adrOfFunctionToCall;
		}

		/// <summary>
		/// Negative codes are handled locally and never reach the library, so they can be described
		/// even when loading failed. Non-negative codes go to the native error text, or give an
		/// empty string if the library was never bound.
		/// </summary>
		public static string GetErrorMessage(int errCode)
		{
			if (errCode < 0)
			{
				switch (errCode)
				{
					case -2:
						return "Файл библиотеки не найден";
					default:
						return "Ошибка инициализации библиотеки";
				}
			}
			if (PaymentScanner.GetErrorStrS == null)
			{
				return "";
			}
			return PaymentScanner.GetErrorStrS(errCode);
		}

		/// <summary>
		/// Returns the native error code and puts the version text in the out parameter only when
		/// that code is 0.
		/// </summary>
		public static int GetLibVersion(out string version)
		{
			version = "";
			if (PaymentScanner.GetVersion == null)
			{
				return -1;
			}
			// realCount is both the buffer size passed in and, by ref, the count the native side
			// writes back. On code 9 the loop doubles whatever count came back and retries with a
			// new buffer. For example, 512 in and 700 back gives a second try with 1400.
			int realCount = 512;
			StringBuilder buffer = new StringBuilder(realCount);
			int errCode;
			do
			{
				errCode = PaymentScanner.GetVersion(realCount, buffer, ref realCount);
				if (errCode == 9)
				{
					realCount *= 2;
					buffer = new StringBuilder(realCount);
				}
			}
			while (errCode == 9);
			if (errCode == 0)
			{
				// On success, the count returned by the native side sets how many characters are
				// taken from the buffer.
				version = buffer.ToString(0, realCount);
			}
			return errCode;
		}

		/// <summary>
		/// Uses the same grow-and-retry loop as GetLibVersion, starting from a 10-character buffer.
		/// </summary>
		public static int GetPaymentXMLData(out string xmlData)
		{
			xmlData = "";
			if (PaymentScanner.GetXMLData == null)
			{
				return -1;
			}
			int realCount = 10;
			StringBuilder buffer = new StringBuilder(realCount);
			bool firstCall = true;
			int errCode;
			do
			{
				errCode = PaymentScanner.GetXMLData(realCount, buffer, ref realCount);
				// Handles only the first call that reports success with zero characters.
				// GetApiData is called once with a zero size, then the result is forced to 9 with
				// a count of 1. The loop therefore retries with a 2-character buffer, and that
				// second reply is used as is.
				if (firstCall && errCode == 0 && realCount == 0)
				{
					errCode = PaymentScanner.GetApiData(0, buffer, ref realCount);
					errCode = 9;
					realCount = 1;
					firstCall = false;
				}
				if (errCode == 9)
				{
					realCount *= 2;
					buffer = new StringBuilder(realCount);
				}
			}
			while (errCode == 9);
			if (errCode == 0)
			{
				xmlData = buffer.ToString(0, realCount);
			}
			return errCode;
		}

		/// <summary>
		/// Returns false if the library was never bound. Otherwise it calls the native shutdown and
		/// clears the flag, so the next LoadScannerLibrary loads the library again.
		/// </summary>
		public static bool CloseLibrary()
		{
			if (PaymentScanner.ApiDone == null)
			{
				return false;
			}
			PaymentScanner.ApiDone();
			{
				PaymentScanner.m_delegatesInitialized = false;
				return true;
			}
		}
	}
}
