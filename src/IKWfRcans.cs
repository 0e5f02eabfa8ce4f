/*
 * Declares the COM-visible contract, under a fixed Guid, through which COM clients reach the
 * workflow operations. Apart from Set_Appserver, its members match the service contract's non-AS_
 * operations, and arrays are typed as object so COM variants can pass through.
 */
using System;
using System.Runtime.InteropServices;

namespace KWfRcansBD
{
    [Guid("C8671BAD-A4B7-4673-9829-A8BB4A3CD6D7"),ComVisible(true)]
    public interface IKWfRcans
    {
        void Set_Appserver(string host, string port);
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
