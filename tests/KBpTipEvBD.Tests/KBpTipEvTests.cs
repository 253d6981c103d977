using System;
using System.ServiceModel;
using KBpTipEvServer;
using Xunit;

namespace KBpTipEvBD.Tests
{
    /// <summary>
    /// Servidor sustituto compartido por las pruebas, abierto en loopback dentro del proceso
    /// </summary>
    public class ServidorCompartido : IDisposable
    {
        public const string Direccion = "net.tcp://localhost:8541";
        public ServiceHost Host = ServidorKBpTipEv.Abrir(Direccion + "/KBpTipEvWCF");

        public void Dispose()
        {
            Host.Abort();
        }
    }

    public class KBpTipEvTests : IClassFixture<ServidorCompartido>
    {
        [Fact]
        public void ProgramLogin_DevuelveCeroYLosDatos()
        {
            IKBpTipEv cliente = new KBpTipEv();
            cliente.Set_Appserver(ServidorCompartido.Direccion, "KBpTipEvWCF");
            object datos;
            string error;

            Assert.Equal(0, cliente.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "usuario", "clave" }, datos);
        }
    }
}
