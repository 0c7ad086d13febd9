// Hace la parte de la aplicación heredada, que crea KNmTipexBD.KNmTipex por COM: aquí con new.
using System;
using KNmTipexBD;

namespace KNmTipexClient
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than four arguments the program prints its usage and exits with 2. A
            // rejected login exits with 1, and a full run exits with 0.
            if (args.Length < 4)
            {
                Console.WriteLine("Uso: KNmTipexClient.exe servidor puerto usuario clave");
                return 2;
            }
            KNmTipex tipex = new KNmTipex();
            tipex.Set_Appserver(args[0], args[1]);
            object datosSalida;
            string error;
            // The user and the password travel as one object[]. Any result other than 0 disposes
            // the object and ends the program, so the later calls run only after a successful
            // login.
            int login = tipex.ProgramLogin(new object[] { args[2], args[3] }, out datosSalida, out error);
            Console.WriteLine("ProgramLogin: " + login + " error: '" + error + "'");
            if (login != 0)
            {
                tipex.Dispose();
                return 1;
            }

            int errores;
            object propietario = null;
            // Each row is an object[] nested in an outer object[], and the whole array is passed
            // as a single object delta.
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            tipex.AS_ApplyUpdates("Empleados", filas, -1, out errores, ref propietario);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");

            int leidas;
            object parametros = DBNull.Value;
            // The reply is cast to object[], holding one object[] per row, which the loop joins
            // with " | ".
            object[] registros = (object[])tipex.AS_GetRecords("Empleados", -1, out leidas, 0, null, ref parametros, ref propietario);
            Console.WriteLine("AS_GetRecords: " + leidas + " filas");
            foreach (object[] fila in registros)
            {
                Console.WriteLine("  " + string.Join(" | ", fila));
            }

            Console.WriteLine("BuscarFechaServidor: " + tipex.BuscarFechaServidor());
            tipex.Dispose();
            return 0;
        }
    }
}
