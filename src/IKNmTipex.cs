/*
 * Declares the COM interface for the session calls that KNmTipex forwards to its service:
 * connection setup, login, a generic call, the server date, program paths and SQL execution.
 * Arguments and results travel as untyped objects, which usually carry arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmTipexBD
{
  [ComVisible(true)]
  [GuidAttribute("07D4F3DC-17BB-4BB1-A13B-C26B46A38BD2")]
  public interface IKNmTipex
  {
        void Set_Appserver(string pStServidor, string pStPuerto);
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
