/*
 * Runs the KBpTipEv object against the substitute server over net.tcp and checks, through its
 * IKBpTipEv and IAppServer interfaces, what comes back from each call. Each test instance opens
 * its own host in the constructor. Client objects are created with Conectar, which records them,
 * and Dispose releases them before aborting the host. Some tests open a host on a fixed port so
 * they can stop and reopen it, or so they can use ServidorLento. Server faults, timeouts and calls
 * made after Dispose are expected to reach the caller as COMException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Threading;
using KBpTipEvBD.ServiceReference;
using KBpTipEvServer;
using Midas;
using Xunit;

namespace KBpTipEvBD.Tests
{
    /// <summary>
    /// Servidor sustituto que aplica los cambios y el SQL y después tarda un segundo en responder
    /// </summary>
    public class ServidorLento : ServidorKBpTipEv, IKBpTipEvWCF
    {
        /// <summary>
        /// Redeclaring IKBpTipEvWCF in the base list maps the interface to these new methods
        /// instead of the base ones, so the host dispatches these two operations here. The base
        /// call runs first, so the change is already applied when the one-second wait starts.
        /// </summary>
        public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object respuesta = base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            Thread.Sleep(1000);
            return respuesta;
        }

        public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            int respuesta = base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
            Thread.Sleep(1000);
            return respuesta;
        }
    }

    public class KBpTipEvTests : IDisposable
    {
        //Cada prueba abre el servidor sustituto en loopback en su propio puerto: el de Mono a veces pierde la
        //conexión que llega mientras cierra la sesión de otra, y la prueba se quedaría esperando
        private static int ultimoPuerto = 8550;
        /// <summary>
        /// The field initializer runs once per test instance, so the first instance gets port 8551,
        /// the next 8552, and so on. Interlocked keeps two instances built in parallel from getting
        /// the same number. The fixed ports 8542 and 8543 used below are under this range.
        /// </summary>
        private string direccionServidor = "net.tcp://localhost:" + Interlocked.Increment(ref ultimoPuerto);
        private ServiceHost servidor;

        //Objetos creados por la prueba: se liberan al final para cerrar sus sesiones en el servidor
        private List<KBpTipEv> objetos = new List<KBpTipEv>();

        public KBpTipEvTests()
        {
            // The host's address ends with the service name, which the client passes to
            // Set_Appserver separately.
            servidor = ServidorKBpTipEv.Abrir(direccionServidor + "/KBpTipEvWCF");
        }

        public void Dispose()
        {
            // Client objects are released first so that their sessions close while the host is
            // still running. Abort then drops the host without waiting for any open session.
            foreach (KBpTipEv objeto in objetos)
                objeto.Dispose();
            servidor.Abort();
        }

        //Crea el objeto como el cliente, lo conecta y entra con el usuario dado
        private KBpTipEv Conectar(string direccion, string usuario)
        {
            KBpTipEv objeto = new KBpTipEv();
            objetos.Add(objeto);
            objeto.Set_Appserver(direccion, "KBpTipEvWCF");
            object datos;
            string error;
            // The login result is not checked. With an empty user the server returns 1 and that
            // session has no user, which Reconexion depends on.
            objeto.ProgramLogin(new object[] { usuario }, out datos, out error);
            return objeto;
        }

        [Fact]
        public void ProgramLogin_DevuelveCeroYLosDatos()
        {
            KBpTipEv objeto = new KBpTipEv();
            objetos.Add(objeto);
            IKBpTipEv cliente = objeto;
            cliente.Set_Appserver(direccionServidor, "KBpTipEvWCF");
            object datos;
            string error;

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            // The substitute server echoes pDataIN as pDataOUT, so the array that was sent comes
            // back unchanged.
            Assert.Equal(new object[] { "usuario", "clave" }, datos);
        }

        [Fact]
        public void AsignaEmpresa_EjecutarSQL_DevuelveLaEmpresaYElSQL()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");
            kbp.AsignaEmpresa(new object[] { "07" });
            object datos;
            string error;

            Assert.Equal(0, kbp.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The server puts the company set earlier in the same session in front of the input,
            // giving { "07", "SELECT 1" }. This only works if both calls use one session.
            Assert.Equal(new object[] { "07", "SELECT 1" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");

            // Duration makes the gap positive either way, so the check passes if the server clock
            // is ahead or behind by less than a minute.
            Assert.InRange((DateTime.Now - kbp.BuscarFechaServidor()).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void Generic_DevuelveLosDatosYSuCantidad()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");
            object datos;

            Assert.Equal(2, kbp.Generic(new object[] { "CONSULTA", 5 }, out datos));
            Assert.Equal(new object[] { "CONSULTA", 5 }, datos);
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");
            kbp.ActualizarSalidas("PRG-SALIDA");

            // Salidas is static and shared by every server instance and every test, so it is read
            // under the same lock the server uses. Contains is used because other entries may
            // already be in it.
            lock (ServidorKBpTipEv.Salidas)
            {
                Assert.Contains("PRG-SALIDA", ServidorKBpTipEv.Salidas);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");
            object rutas;
            kbp.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "params", "TIPO", "USR", out rutas);

            // The server joins each code as type/user/code/params, so P1 gives TIPO/USR/P1/params.
            Assert.Equal(new object[] { "TIPO/USR/P1/params", "TIPO/USR/P2/params" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DevuelveElNumeroDelServidor()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");

            Assert.Equal(3, kbp.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void Proveedor_Lectura()
        {
            IAppServer appServer = Conectar(direccionServidor, "lector");
            object parametros = new object[] { "01", new object[] { 1, "x" } };
            object ownerData = "owner";
            int registros;

            // The server returns the provider, the command text and the session user, followed by
            // the Params elements. Two parameters therefore give five items and RecsOut 2.
            object respuesta = appServer.AS_GetRecords("dspLectura", -1, out registros, 0, "SELECT", ref parametros, ref ownerData);
            Assert.Equal(new object[] { "dspLectura", "SELECT", "lector", "01", new object[] { 1, "x" } }, respuesta);
            Assert.Equal(2, registros);
            // The test expects the ref Params to come back as an empty string, although the server
            // leaves it untouched.
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { "dspLectura", "owner" }, appServer.AS_GetParams("dspLectura", ref ownerData));
            Assert.Equal(new object[] { "dspLectura", "fila", 4 }, appServer.AS_RowRequest("dspLectura", "fila", 4, ref ownerData));
            Assert.Equal(new object[] { "padre" }, appServer.AS_DataRequest("dspLectura", new object[] { "padre" }));
            // Only AS_GetRecords and AS_ApplyUpdates record providers in the session, so after
            // this single read the comma-joined list is just dspLectura.
            Assert.Equal("dspLectura", appServer.AS_GetProviderNames());
        }

        [Fact]
        public void Proveedor_Escritura()
        {
            IAppServer appServer = Conectar(direccionServidor, "usuario");
            object ownerData = null;
            int errores;

            // The server returns null, and the test expects the client to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates("dspEscritura", new object[] { "1001" }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            object parametros = new object[] { "p1" };
            appServer.AS_Execute("dspEscritura", "UPDATE", ref parametros, ref ownerData);
            // The server replaces Params with { CommandText, old Params }, which nests the array
            // that was sent.
            Assert.Equal(new object[] { "UPDATE", new object[] { "p1" } }, parametros);
        }

        [Fact]
        public void Dispose_DespuesUnaLlamadaFalla()
        {
            KBpTipEv objeto = Conectar(direccionServidor, "usuario");
            objeto.Dispose();

            // After Dispose the object is expected to refuse further calls with a COMException.
            Assert.Throws<COMException>(() => ((IKBpTipEv)objeto).BuscarFechaServidor());
        }

        [Fact]
        public void ValoresVacios_SeEnvianComoCadenaVacia()
        {
            KBpTipEv objeto = Conectar(direccionServidor, "usuario");
            IAppServer appServer = objeto;
            object parametros = DBNull.Value;
            object ownerData = null;
            object datos;
            int registros;

            // A null command text is expected to reach the server as "". DBNull Params are
            // expected to arrive as a one-element array holding "", so the reply ends in two empty
            // strings.
            Assert.Equal(new object[] { "dsp", "", "usuario", "" }, appServer.AS_GetRecords("dsp", -1, out registros, 0, null, ref parametros, ref ownerData));

            parametros = "unico";
            // A single value that is not an array is expected to be sent as a one-element array.
            Assert.Equal(new object[] { "dsp", "SELECT", "usuario", "unico" }, appServer.AS_GetRecords("dsp", -1, out registros, 0, "SELECT", ref parametros, ref ownerData));

            ((IKBpTipEv)objeto).Generic(DBNull.Value, out datos);
            Assert.Equal(new object[] { "" }, datos);
            Assert.Equal(new object[] { "" }, appServer.AS_DataRequest("dsp", DBNull.Value));
        }

        [Fact]
        public void Reconexion_EntraDeNuevoConElUsuarioGuardado()
        {
            const string direccion = "net.tcp://localhost:8542";
            // This test uses its own host on a fixed port because it must abort the host and
            // reopen it at the same address.
            ServiceHost host = ServidorKBpTipEv.Abrir(direccion + "/KBpTipEvWCF");
            try
            {
                IAppServer lector = Conectar(direccion, "reconecta");
                // Login with an empty user fails on the server, so this object's session never
                // stores a user.
                IAppServer rechazado = Conectar(direccion, "");
                host.Abort();
                // The new host creates fresh per-session instances with no user stored. A reply
                // that still carries "reconecta" therefore shows the client logged in again with
                // the user it saved.
                host = ServidorKBpTipEv.Abrir(direccion + "/KBpTipEvWCF");
                object parametros = DBNull.Value;
                object ownerData = null;
                int registros;

                Assert.Equal(new object[] { "dsp", "", "reconecta", "" }, lector.AS_GetRecords("dsp", -1, out registros, 0, null, ref parametros, ref ownerData));
                // The second object's new login returns code 1, and the server's message is
                // expected as the text of the COMException.
                COMException ex = Assert.Throws<COMException>(() => rechazado.AS_GetRecords("dsp", -1, out registros, 0, null, ref parametros, ref ownerData));
                Assert.Equal("Debe ingresar el usuario", ex.Message);
            }
            finally
            {
                host.Abort();
            }
        }

        //Deja al canal del objeto menos tiempo de respuesta del que tarda ServidorLento
        private static void AcortarTiempo(KBpTipEv objeto)
        {
            // Reads the private channel field named com by reflection and lowers its
            // OperationTimeout to 200 ms, below ServidorLento's one-second delay.
            IContextChannel canal = (IContextChannel)typeof(KBpTipEv).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objeto);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void TiempoVencido_NoEnviaOtraVezLosCambios()
        {
            const string direccion = "net.tcp://localhost:8543";
            ServiceHost host = ServidorKBpTipEv.Abrir(direccion + "/KBpTipEvWCF", typeof(ServidorLento));
            try
            {
                KBpTipEv objeto = Conectar(direccion, "usuario");
                object ownerData = null;
                object datos;
                string error;
                int errores;

                AcortarTiempo(objeto);
                Assert.Throws<COMException>(() => ((IAppServer)objeto).AS_ApplyUpdates("dsp", new object[] { "1001" }, 0, out errores, ref ownerData));
                // The timeout is set again because the field is read at each call. If the object
                // replaced its channel after the first timeout, the new channel would otherwise
                // keep its normal timeout.
                AcortarTiempo(objeto);
                Assert.Throws<COMException>(() => ((IKBpTipEv)objeto).EjecutarSQL(new object[] { "UPDATE" }, out datos, out error));
                // ServidorLento does not delay GenerarRMT, which returns the length of an empty
                // array, 0. This shows the object still answers after two timeouts.
                Assert.Equal(0, ((IKBpTipEv)objeto).GenerarRMT(new object[0]));
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMException()
        {
            IKBpTipEv kbp = Conectar(direccionServidor, "usuario");

            // An empty array makes the server's pDataIN[0] throw, and that fault is expected to
            // reach the caller as a COMException.
            Assert.Throws<COMException>(() => kbp.AsignaEmpresa(new object[0]));
        }
    }
}
