/*
 * Declares the COM-visible contract that a COM client calls on the component: channel setup,
 * login, and pass-through calls whose arrays travel as object.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPicexBD
{
    [Guid("FCF02127-9B5D-48F5-A7FA-CECD165E5BE5")]
    [ComVisible(true)]
    public interface IKNmPicex
    {
        /// <summary>
        /// Must run before any other member, because the implementation builds its service channel
        /// here.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                        string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
