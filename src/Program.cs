/*
 * Command-line entry point that takes an operation name, a database alias and a parameter, runs
 * the matching MMedica call and returns its outcome as the process exit code. Wrong argument
 * counts, unknown operations and uncaught exceptions all give 255.
 */
using System;

namespace MMEDICA
{
    class Program
    {
        enum ExitCode:int
        {
            Success = 0,
            ExpireLicense = 11,
            UnknownError = 255
        };
        
        static int Main(string[] args)
        {  
            try
            {
                
                if (args.Length != 3) 
                {
                    
                    Console.WriteLine("Błędny argument");
                    return (int)ExitCode.UnknownError;
                }
                
                Int32 ret = (int)ExitCode.UnknownError;

                using (MMedica mm = new MMedica())
                {
                    String paremetr = args[2];
                    switch (args[0])
                    {
                        case "CreateRole":
                            String login;
                            // The parameter is passed as the password, the native byte becomes the
                            // exit code directly, and the returned login is not used.
                            ret = mm.CRole(args[1], "License_168251.xml", paremetr, out login);
                            break;
                        case "CheckLicense":
                            Int32 num = 0;
                            // Status 0 with num 3 gives exit code 0, status 0 with num 0 gives 11,
                            // and a nonzero status such as 255 is passed through unchanged.
                            Byte result = mm.CLicense(args[1], "XPRESS", paremetr, "18", out num);
                            if (result == 0)
                            {
                                if (num > 0)
                                {
                                    ret = (int)ExitCode.Success; ;
                                }
                                else
                                {
                                    ret = (int)ExitCode.ExpireLicense;
                                }
                            } else
                                ret = result;
                            break;
                        default:
                            Console.WriteLine("Nie rozpoznano argumentu");
                            ret = (int)ExitCode.UnknownError;
                            break;
                    }
                            
                }
                return ret;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return (int)ExitCode.UnknownError;
            }
        }
        
        
        
    }
}
