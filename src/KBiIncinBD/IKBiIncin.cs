/*
 * COM-visible contract for the client object. A caller selects the application server and logs in,
 * then makes generic, SQL, date, program-path and company calls. These pass loosely typed object
 * data that the implementation casts to arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiIncinBD
{
    // Para COM
    [ComVisible(true)]
    [Guid("4F8B593C-4512-4B3F-8FC5-3713EB803443")]

    public interface IKBiIncin
    {
        void Set_Appserver(string servidor, String puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime    BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
