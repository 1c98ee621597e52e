/*
 * COM-visible contract with a fixed GUID through which COM clients choose a server and port, log
 * in, and forward generic, server-date, program-path, RMT, company and SQL requests.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmBasrbBD
{
    [Guid("B6AEA78D-4016-4509-835F-9231072F19B1")]
    [ComVisible(true)]
    public interface IAppServerClient
    {
        /// <summary>
        /// The implementation builds its service channel here, so this must run before any other
        /// member.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
