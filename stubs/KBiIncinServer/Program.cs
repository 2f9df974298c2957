// Stand-in for the Kactus application server, a host program that can't be had here: it serves
// IKBiIncinWCF over net.tcp from one in-memory SQLite database, each table a provider.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Mono.Data.Sqlite;
using KBiIncinBD.ServiceReference;

namespace KBiIncinServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KBiIncinWCF : IKBiIncinWCF
    {
        static SqliteConnection conexion;
        object empresa;

        object[] Ejecutar(string sql, object[] parametros, out int cambiadas, out object[] columnas)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                {
                    comando.Parameters.AddWithValue("@EMPRESA", empresa);
                    for (int i = 0; parametros != null && i < parametros.Length; i++)
                        comando.Parameters.AddWithValue("@P" + i, parametros[i]);
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        List<object> filas = new List<object>();
                        columnas = Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
                        while (lector.Read())
                            filas.Add(Enumerable.Range(0, lector.FieldCount).Select(i => lector.IsDBNull(i) ? null : lector.GetValue(i)).ToArray());
                        lector.Close();
                        cambiadas = lector.RecordsAffected;
                        return filas.ToArray();
                    }
                }
            }
        }

        object[] Consultar(string sql, params object[] parametros)
        {
            int cambiadas;
            object[] columnas;
            return Ejecutar(sql, parametros, out cambiadas, out columnas);
        }

        object[] Columnas(string proveedor)
        {
            int cambiadas;
            object[] columnas;
            Ejecutar("SELECT * FROM [" + proveedor + "] LIMIT 0", null, out cambiadas, out columnas);
            return columnas;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "" + pDataIN[0] == "" ? "Falta el usuario" : "" + pDataIN[1] == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            pDataOUT = new object[] { pDataIN[0], OperationContext.Current.SessionId };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = Consultar((string)pDataIN[0]);
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return Consultar("SELECT name FROM sqlite_master WHERE type = 'table'").Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(CommandText != "" ? CommandText : "SELECT * FROM [" + ProviderName + "]", Params);
            if (Count > 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string sql = "INSERT INTO [" + ProviderName + "] VALUES (" + string.Join(", ", Columnas(ProviderName).Select((c, i) => "@P" + i)) + ")";
            List<object> rechazadas = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar(sql, fila);
                }
                catch (SqliteException)
                {
                    rechazadas.Add(fila);
                }
            }
            ErrorCount = rechazadas.Count;
            return ErrorCount == 0 ? null : rechazadas.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] filas = Consultar("SELECT * FROM [" + ProviderName + "] WHERE [" + Columnas(ProviderName)[0] + "] = @P0", Row);
            return filas.FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int cambiadas;
            object[] columnas;
            Ejecutar(CommandText, Params as object[], out cambiadas, out columnas);
            Params = cambiadas;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("INSERT INTO SALIDAS VALUES (@P0, @P1)", pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (object dato in pDataIN)
                Consultar("INSERT INTO RMT VALUES (@P0)", dato);
            return 0;
        }

        static void Main(string[] args)
        {
            conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (PROGRAMA, FECHA); CREATE TABLE RMT (DATO)", conexion).ExecuteNonQuery();
            ServiceHost host = new ServiceHost(typeof(KBiIncinWCF));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IKBiIncinWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KBiIncinWCF");
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new Serializador(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
                despachador.ErrorHandlers.Add(new Errores());
            Console.WriteLine("KBiIncinServer escucha en " + punto.Address);
            Console.ReadLine();
            Environment.Exit(0);
        }
    }

    // Mono's WCF ignores [ServiceKnownType]: each operation's serializer gets object[] as known type here.
    class Serializador : DataContractSerializerOperationBehavior
    {
        public Serializador(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono's faults carry no RelatesTo, without which Microsoft's WCF client takes no fault for an answer.
    class Errores : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
