// Stand-in: the Kactus application server (KNmAsnivWCF), a whole host program that can't be had here.
// Serves the contract IRemoteDataService of src/ServiceReference over net.tcp under Mono, one instance per session,
// and answers every operation from what it was sent and from one in-memory SQLite database.
// Start: mono stubs/AppServer/bin/AppServer.exe [port] [idleSeconds]   (defaults 8523 and 600)
namespace KNmAsnivBD.AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;
    using Mono.Data.Sqlite;
    using ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class RemoteDataService : IRemoteDataService
    {
        static readonly SqliteConnection db = AbrirBaseDatos();

        string usuario;
        object empresa;

        static SqliteConnection AbrirBaseDatos()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            new SqliteCommand("create table programas(codigo, path); create table salidas(codigo, usuario); create table rmt(datos)", conexion).ExecuteNonQuery();
            return conexion;
        }

        static SqliteCommand Comando(string sql, IEnumerable<object> parametros)
        {
            SqliteCommand comando = new SqliteCommand(sql, db);
            foreach (object valor in parametros)
            {
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return comando;
        }

        static int Ejecutar(string sql, IEnumerable<object> parametros)
        {
            lock (db)
            {
                using (SqliteCommand comando = Comando(sql, parametros))
                {
                    return comando.ExecuteNonQuery();
                }
            }
        }

        // Las filas que da sql, cada una un object[]; a lo sumo max (todas si max < 0)
        static object[] Consultar(string sql, IEnumerable<object> parametros, int max)
        {
            lock (db)
            {
                using (SqliteCommand comando = Comando(sql, parametros))
                using (SqliteDataReader reader = comando.ExecuteReader())
                {
                    List<object> filas = new List<object>();
                    while ((max < 0 || filas.Count < max) && reader.Read())
                    {
                        object[] fila = new object[reader.FieldCount];
                        reader.GetValues(fila);
                        filas.Add(Array.ConvertAll(fila, valor => valor is DBNull ? null : valor));
                    }
                    return filas.ToArray();
                }
            }
        }

        static object[] Columnas(string tabla)
        {
            lock (db)
            {
                using (SqliteCommand comando = Comando("select * from " + tabla + " limit 0", new object[0]))
                using (SqliteDataReader reader = comando.ExecuteReader())
                {
                    object[] nombres = new object[reader.FieldCount];
                    for (int i = 0; i < nombres.Length; i++)
                    {
                        nombres[i] = reader.GetName(i);
                    }
                    return nombres;
                }
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            ErrorCount = 0;
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("insert or replace into " + ProviderName + " values (" + string.Join(", ", fila.Select(valor => "?")) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                    ErrorCount++;
                    if (MaxErrors != -1 && ErrorCount > MaxErrors)
                    {
                        break;
                    }
                }
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = CommandText == "" ? "select * from " + ProviderName : CommandText;
            object[] filas = Consultar(sql, Params.Where(valor => valor != null && !"".Equals(valor)), Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Consultar("select * from " + ProviderName + " where " + Columnas(ProviderName)[0] + " = ?", new object[] { Data[0] }, -1);
        }

        public object AS_GetProviderNames()
        {
            return Array.ConvertAll(Consultar("select name from sqlite_master where type = 'table'", new object[0], -1), fila => ((object[])fila)[0]);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] filas = Consultar("select * from " + ProviderName + " where rowid = ?", new object[] { Row }, 1);
            return filas.Length > 0 ? filas[0] : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (user == "")
            {
                pStError = "Usuario no informado";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("insert into salidas values (?, ?)", new object[] { pStCodProg, usuario });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo =>
            {
                object[] filas = Consultar("select path from programas where codigo = ?", new object[] { codigo }, 1);
                return filas.Length > 0 ? ((object[])filas[0])[0] : "";
            });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Ejecutar("insert into rmt values (?)", new object[] { string.Join("|", pDataIN) });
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
                pDataOUT = Consultar(Convert.ToString(pDataIN[0]), pDataIN.Skip(1), -1);
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }
    }

    // Mono no aplica [ServiceKnownType] en operaciones sincronas: object[] se agrega aqui
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Mono escribe la falla sin codigo ni RelatesTo y el cliente .NET no la reconoce: se arma aqui.
    // Mono tampoco cierra la sesion que supera ReceiveTimeout sin llamadas: se aborta aqui, como el servidor real.
    class ComportamientoServidor : IServiceBehavior, IErrorHandler, IDispatchMessageInspector
    {
        readonly TimeSpan inactividad;
        readonly Dictionary<InstanceContext, Timer> relojes = new Dictionary<InstanceContext, Timer>();

        public ComportamientoServidor(TimeSpan inactividad)
        {
            this.inactividad = inactividad;
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                {
                    endpoint.DispatchRuntime.MessageInspectors.Add(this);
                }
            }
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            IContextChannel sesion = OperationContext.Current.Channel;
            lock (relojes)
            {
                Timer reloj;
                if (!relojes.TryGetValue(instanceContext, out reloj))
                {
                    reloj = new Timer(estado => sesion.Abort());
                    relojes.Add(instanceContext, reloj);
                }
                reloj.Change(Timeout.Infinite, Timeout.Infinite);
                return reloj;
            }
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            ((Timer)correlationState).Change(inactividad, Timeout.InfiniteTimeSpan);
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string puerto = args.Length > 0 ? args[0] : "8523";
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.ReceiveTimeout = TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 600);
            string direccion = "net.tcp://localhost:" + puerto + "/KNmAsnivWCF";

            ServiceHost host = new ServiceHost(typeof(RemoteDataService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IRemoteDataService), binding, direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ComportamientoServidor(binding.ReceiveTimeout));
            host.Open();
            Console.WriteLine("KNmAsnivWCF escuchando en " + direccion);

            while (Console.ReadLine() != null) { }
            host.Close();
        }
    }
}
