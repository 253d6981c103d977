// Ejemplo que hace la parte del cliente de escritorio que carga la DLL por COM: la usa como IKBpTipEv
// y como Midas.IAppServer contra el servidor de aplicaciones e imprime lo que responde cada llamada.
// Argumentos: dirección, servicio, usuario y clave.
using System;
using Midas;
using KBpTipEvBD;

namespace Cliente
{
    class Program
    {
        static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "net.tcp://localhost:8523";
            string servicio = args.Length > 1 ? args[1] : "KBpTipEvWCF";
            string usuario = args.Length > 2 ? args[2] : "ADMIN";
            string clave = args.Length > 3 ? args[3] : "CLAVE";

            // One object serves both interfaces, so the AS_ calls below run after the login made
            // through IKBpTipEv.
            KBpTipEv objeto = new KBpTipEv();
            IKBpTipEv kbp = objeto;
            IAppServer appServer = objeto;
            kbp.Set_Appserver(direccion, servicio);

            object datos;
            string error;
            int resultado = kbp.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado);
            // Only a result of 1 stops the example; any other value goes on to print the data.
            if (resultado == 1)
            {
                Console.WriteLine(error);
                return;
            }
            Imprimir("  datos", datos);

            kbp.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("BuscarFechaServidor: " + kbp.BuscarFechaServidor());

            Console.WriteLine("Generic: " + kbp.Generic(new object[] { "CONSULTA", "EMPLEADOS" }, out datos));
            Imprimir("  datos", datos);

            object parametros = new object[] { "01", "ACTIVO" };
            object ownerData = null;
            int registros;
            object respuesta = appServer.AS_GetRecords("dspEmpleados", -1, out registros, 0, "SELECT * FROM EMPLEADOS", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + registros + " registros");
            Imprimir("  datos", respuesta);

            int errores;
            respuesta = appServer.AS_ApplyUpdates("dspEmpleados", new object[] { "1001", "PEREZ" }, 0, out errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
            Imprimir("  respuesta", respuesta);

            // After Dispose, further calls on the object throw COMException, as the tests check.
            objeto.Dispose();
        }

        //Imprime un valor, o cada elemento si es un arreglo
        static void Imprimir(string nombre, object valor)
        {
            if (valor is object[])
            {
                foreach (object elemento in (object[])valor)
                    Console.WriteLine(nombre + ": " + elemento);
            }
            else
            {
                // DBNull.Value prints as an empty string, so it is named here to tell it apart
                // from a real empty value.
                Console.WriteLine(nombre + ": " + (valor is DBNull ? "DBNull" : valor));
            }
        }
    }
}
