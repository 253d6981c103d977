// Sustituto del servidor de aplicaciones que hay detrás de ServiceReference.IKBpTipEvWCF: el real es el
// servidor del fabricante con su base de datos, que no se puede obtener aquí. Responde solo con lo que
// recibe y con el usuario y la empresa de la sesión.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KBpTipEvBD.ServiceReference;

namespace KBpTipEvServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServidorKBpTipEv : IKBpTipEvWCF
    {
        //Programas que han reportado su salida
        public static List<string> Salidas = new List<string>();

        private string usuario;
        private object empresa;
        private List<string> proveedores = new List<string>();

        /// <summary>
        /// Abre el servidor (este u otro tipo de servicio dado) en la dirección dada, con el mismo binding y serializador que la DLL
        /// </summary>
        public static ServiceHost Abrir(string direccion, Type servicio = null)
        {
            ServiceHost host = new ServiceHost(servicio ?? typeof(ServidorKBpTipEv));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKBpTipEvWCF), new NetTcpBinding(SecurityMode.Transport), direccion);
            SerializadorTiposConocidos.Aplicar(endpoint);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "net.tcp://localhost:8523/KBpTipEvWCF";
            Abrir(direccion);
            Console.WriteLine("Servidor escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        private void UsarProveedor(string ProviderName)
        {
            if (!proveedores.Contains(ProviderName))
                proveedores.Add(ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pStError = "Debe ingresar el usuario";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { empresa }.Concat(pDataIN).ToArray();
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            lock (Salidas)
            {
                Salidas.Add(pStCodProg);
            }
            Console.WriteLine("Salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)string.Join("/", pStTipUsua, pStCodUsua, codigo, pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            UsarProveedor(ProviderName);
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText, usuario }.Concat(Params).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            UsarProveedor(ProviderName);
            ErrorCount = 0;
            return null;
        }

        //Los nombres van en una cadena: esta operación del contrato no declara object[] como tipo conocido
        public object AS_GetProviderNames()
        {
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return new object[] { ProviderName, Row, RequestType };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = new object[] { CommandText, Params };
        }
    }
}
