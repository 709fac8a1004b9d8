/*
 * Wraps two exports of the native mmPartners.dll, located in the application's startup directory,
 * behind managed methods that return a status byte. Each public call loads the library, finds its
 * export by name, turns the pointer into a delegate, invokes it and, in a finally block, runs a
 * garbage collection and frees the library, so no handle stays open between calls. An exception
 * inside that sequence, including a missing library or export, is printed to the console and
 * reported as status 255. CRole also reads an XML license file and hands its serialized text to
 * the native code inside a struct.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace MMEDICA
{
    class MMedica:IDisposable
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Holds the library handle only for the length of one call; both public methods overwrite
        /// it and reset it to zero when they finish.
        /// </summary>
        IntPtr dllHandle = IntPtr.Zero;
        CreateRole createRole = null;
        CheckLicense checkLicense = null;

        /// <summary>
        /// Passed by reference to the native CreateRole, so the field order and one-byte packing
        /// give the exact layout it receives: three pointers to ANSI strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TServiceData
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string DBAlias;
            [MarshalAs(UnmanagedType.LPStr)]
            public string LicKey;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Pass;
        };

        /// <summary>
        /// Must match the native export exactly: stdcall, four ANSI strings in and an Int32 written
        /// back, with a byte as the result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate Byte CheckLicense([MarshalAs(UnmanagedType.LPStr)] String Param1, [MarshalAs(UnmanagedType.LPStr)] String Param2, [MarshalAs(UnmanagedType.LPStr)] String Param3, [MarshalAs(UnmanagedType.LPStr)] String Param4, out Int32 Param5);

        /// <summary>
        /// Returns the native byte unchanged, or 255 on any failure inside the try, in which case
        /// number stays 0.
        /// </summary>
        public Byte CLicense(String dbAlias, String login, String password, String modul, out Int32 number)
        {
            
            number = 0;

            dllHandle = LoadLibrary(Path.Combine(System.Windows.Forms.Application.StartupPath,"mmPartners.dll"));
  
            try
            {
                if (dllHandle == IntPtr.Zero)
                    throw new Exception("Can't load mmPartners");

                
                IntPtr createRoleProc = GetProcAddress(dllHandle, "CheckLicense");
                if (createRoleProc == IntPtr.Zero)
                    throw new Exception("Can't find CheckLicense function");

                checkLicense = (CheckLicense)Marshal.GetDelegateForFunctionPointer(createRoleProc, typeof(CheckLicense));

                Int32 num;

                Byte res = checkLicense(dbAlias, login, password, modul, out num);

                number = num;

                return res;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return 255;
            }
            finally
            {
                // Runs even when LoadLibrary failed, so FreeLibrary may receive a zero handle;
                // resetting the field afterwards keeps it from pointing at an unloaded module.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                FreeLibrary(dllHandle);
                dllHandle = IntPtr.Zero;
                createRole = null;
            }


        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate Byte CreateRole(ref TServiceData Param1,  [MarshalAs(UnmanagedType.LPStr)] out String Param2);

        /// <summary>
        /// The license file path is resolved against the startup directory and read before the try
        /// block, so a missing or malformed file throws to the caller instead of becoming status
        /// 255.
        /// </summary>
        public Byte CRole(String dbAlias, String licenseFile, String password, out String login)
        {

            login = "";

            String LicKey = GetXMLAsString(Path.Combine(System.Windows.Forms.Application.StartupPath, licenseFile));

            TServiceData d;
            d.DBAlias = dbAlias;
            d.LicKey = LicKey;
            d.Pass = password;

            dllHandle = LoadLibrary(Path.Combine(System.Windows.Forms.Application.StartupPath,"mmPartners.dll"));
  
            try
            {
                if (dllHandle == IntPtr.Zero)
                    throw new Exception("Can't load mmPartners");

                
                IntPtr createRoleProc = GetProcAddress(dllHandle, "CreateRole");
                if (createRoleProc == IntPtr.Zero)
                    throw new Exception("Can't find CreateRole function");

                createRole = (CreateRole)Marshal.GetDelegateForFunctionPointer(createRoleProc, typeof(CreateRole));

                // The native code fills login through an out ANSI string; it stays empty if the
                // call is never reached.
                Byte res = createRole(ref d, out login);

                return res;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 255;
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                FreeLibrary(dllHandle);
                dllHandle = IntPtr.Zero;
                createRole = null;
            }


        }

        /// <summary>
        /// Reloads the file and writes it back through an XmlTextWriter, so the result is the
        /// document's markup as one string rather than the raw file bytes.
        /// </summary>
        private static string GetXMLAsString(string xmlFile)
        {
            var xml = new System.Xml.XmlDocument();

            if (!File.Exists(xmlFile))
                throw new Exception("Plik nie istnieje");

            xml.Load(xmlFile);

            StringWriter sw = new StringWriter();
            System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(sw);
            xml.WriteTo(xw);

            return sw.ToString();
        }

        ~MMedica()
        {
            Dispose();
        }


        #region IDisposable pattern implementing - automatically called class Dispose
        /// <summary>
        /// Only suppresses finalization, since the library is already freed at the end of each
        /// call.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Implementation of Dispose method
        /// <summary>
        /// The flag makes repeated calls do nothing; _resource is disposed only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
              if (!this._disposed)
              {
                  if (disposing)
                  {
                      if (_resource != null) _resource.Dispose();
                      Console.WriteLine("Object disposed.");
                  }
                  _resource = null;
                  _disposed = true;
              }
        }
        #endregion


        private System.IO.Stream _resource;
        private bool _disposed = false;
    }
}
