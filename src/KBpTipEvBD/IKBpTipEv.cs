/*
 * Declares the COM contract for the wrapper class. Set_Appserver has to be called first, because
 * every other member forwards to the service channel that it creates.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpTipEvBD
{
    [ComVisible(true)]
    [Guid("32FB8824-FCB5-44FB-824D-319E03D14511")]
    public interface IKBpTipEv
    {
        void Set_Appserver(string pStDireccion, string pStServicio);              
        /// <summary>
        /// The reconnect logic treats a result of 1 as a failed login and raises p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
