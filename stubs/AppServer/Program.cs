// Plain stand-in for the application server, a host this machine lacks: it hosts the project's own
// contract over net.tcp on 127.0.0.1 and computes its answers from each call and its session.
// Run under Mono: mono AppServer.exe PORT [DELAY_MS], where DELAY_MS holds back each call after the
// login, as a slow server does. While a call of a dropped connection is held back, Mono loses any new
// connection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using AppServerBridge.ServiceReference;

namespace AppServer
{
    // Mono 6.8 leaves the known types of synchronous operations out of their serializers: this
    // behaviour gives each serializer the known types that the contract declares for its operation.
    class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }
    }

    // Mono 6.8 answers an exception with a fault that has neither the FaultException's reason nor the
    // RelatesTo by which the client matches it to its request: this handler sends both. An error that
    // no request is behind (a reply to a dropped connection) has no RelatesTo.
    class FaultReplies : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription service, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription service, ServiceHostBase host) { }

        public void ApplyDispatchBehavior(ServiceDescription service, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(this);
        }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current?.IncomingMessageHeaders.MessageId;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerWcfService
    {
        static readonly Dictionary<string, object> Store = new Dictionary<string, object>();
        static int delay;

        string user;
        object company;

        static string Show(object value)
        {
            var array = value as object[];
            if (array != null) return "[" + string.Join(", ", array.Select(Show)) + "]";
            return value is string ? "\"" + value + "\"" : value == null ? "null" : value.ToString();
        }

        void Call(string operation, params object[] args)
        {
            Console.WriteLine("{0} user={1} {2}", operation, user ?? "-", string.Join(" ", args.Select(Show)));
            if (user == null) throw new FaultException(operation + ": the session has not logged in");
            System.Threading.Thread.Sleep(delay);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin {0}", Show(pDataIN));
            var name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(name))
            {
                pStError = "Login rejected: no user";
                return 1;
            }
            user = name;
            pDataOUT = pDataIN;
            return 2;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Store) Store[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object delta;
            lock (Store) Store.TryGetValue(ProviderName, out delta);
            var records = delta as object[] ?? (delta == null ? new object[0] : new[] { delta });
            if (Count >= 0) records = records.Take(Count).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Store) return string.Join(",", Store.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = pDataIN;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Procesar", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Progreso", pDataIn, out pDataOut, out pStError);
        }

        int Echo(string operation, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Call(operation, (object)pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }

        static void Main(string[] args)
        {
            if (args.Length > 1) delay = int.Parse(args[1]);
            var host = new ServiceHost(typeof(AppServerService));
            host.Description.Behaviors.Add(new FaultReplies());
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerWcfService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + args[0] + "/AppServer");
            foreach (var operation in endpoint.Contract.Operations)
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            host.Open();
            Console.WriteLine("listening on " + endpoint.Address);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
