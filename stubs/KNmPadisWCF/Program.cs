// Stand-in for the application server that KNmPadis reaches through IKNmPadisWCF. Each company has
// its own in-memory SQLite database, and every answer is computed from the call that asks for it.
// Start: mono KNmPadisWCF.exe PORT (it runs until its process is ended).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmPadisBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPadisWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmPadisWCF : IKNmPadisWCF
    {
        // La empresa es global al servidor, como la asigna AsignaEmpresa; cada una tiene su base.
        private static string empresa = "";
        private static readonly Dictionary<string, SqliteConnection> bases = new Dictionary<string, SqliteConnection>();
        private string usuario;

        private void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
        }

        private static object[] Ejecutar(string sql, object[] parametros, int maximo = -1)
        {
            lock (bases)
            {
                SqliteConnection con;
                if (!bases.TryGetValue(empresa, out con))
                {
                    con = new SqliteConnection("Data Source=:memory:");
                    con.Open();
                    bases[empresa] = con;
                }
                using (SqliteCommand cmd = new SqliteCommand(sql, con))
                {
                    foreach (object valor in parametros ?? new object[0])
                        cmd.Parameters.Add(new SqliteParameter { Value = valor });
                    List<object> filas = new List<object>();
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                        while ((maximo < 0 || filas.Count < maximo) && reader.Read())
                        {
                            object[] fila = new object[reader.FieldCount];
                            reader.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    return filas.ToArray();
                }
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("insert into " + ProviderName + " values (" + string.Join(",", fila.Select(v => "?")) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas = Ejecutar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            return string.Join(",", Ejecutar("select name from sqlite_master where type = 'table'", null).Cast<object[]>().Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Ejecutar("select name from pragma_table_info(?)", new object[] { ProviderName }).Cast<object[]>().Select(f => f[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pDataOUT = new object[0];
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Console.WriteLine("ActualizarSalidas " + pStCodProg + " " + usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => (object)string.Format("{0}.exe {1} {2} {3}", p, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            try
            {
                pDataOUT = Ejecutar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        /// <summary>
        /// Mono's service side ignores [ServiceKnownType] on synchronous operations, so every
        /// operation's serializer is given object[] as a known type here.
        /// </summary>
        private class ConArreglos : DataContractSerializerOperationBehavior
        {
            public ConArreglos(OperationDescription operacion) : base(operacion) { }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }).ToList());
            }
        }

        /// <summary>
        /// Mono's own fault reply lacks the RelatesTo header, so the client never matches it to its
        /// request and times out; this fault carries it.
        /// </summary>
        private class Fallas : IErrorHandler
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

        public static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KNmPadisWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPadisWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/IKNmPadisWCF");
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new ConArreglos(operacion));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new Fallas());
            Console.WriteLine("KNmPadisWCF escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
