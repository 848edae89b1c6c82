namespace KNmSurelBD.Tests
{
    using System;
    using System.IO;
    using AppServer;

    /// <summary>
    /// Starts the stand-in application server on a free loopback port, and a KNmSurel set to it.
    /// </summary>
    public abstract class ConServidor : IDisposable
    {
        protected const string Servicio = "KNmSurelWCF";
        protected readonly StringWriter log = new StringWriter();
        protected readonly KNmSurel servidor = new KNmSurel();
        private Listener appServer;

        protected ConServidor()
        {
            appServer = new Listener("127.0.0.1:0", Servicio, log);
            servidor.Set_Appserver("127.0.0.1:" + appServer.Port, Servicio);
        }

        /// <summary>
        /// Stops the stand-in, which closes its sessions, and starts it again on the same port.
        /// </summary>
        protected void Reiniciar()
        {
            int puerto = appServer.Port;
            appServer.Dispose();
            appServer = new Listener("127.0.0.1:" + puerto, Servicio, log);
        }

        protected int Login(string usuario, string clave, out object datos, out string error)
        {
            return servidor.ProgramLogin(new object[] { usuario, clave }, out datos, out error);
        }

        public void Dispose()
        {
            servidor.Dispose();
            appServer.Dispose();
        }
    }
}
