// The COM client's part: creates KNmCapHE, connects to the application server and logs in, then
// reads the server's date and its provider names.
using System;
using System.Runtime.InteropServices;
using KNmCapHEBD;

namespace Client
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmCapHE bridge = new KNmCapHE();
            try
            {
                bridge.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int result = bridge.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                // A rejected login, or one that could not reach the server, answers no array.
                object[] session = dataOut as object[];
                if (session == null)
                {
                    Console.WriteLine("ProgramLogin: " + result + " " + error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + result + " " + string.Join(", ", session));
                Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: " + bridge.AS_GetProviderNames());
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            finally
            {
                bridge.Dispose();
            }
        }
    }
}
