/*
 * Hosts an EchoService over basic HTTP on a free loopback port for test classes that take EchoHost
 * as fixture; tests set Service.Probe to run code inside each call, and Client<T> builds
 * ObjectClients to the same address already carrying token-1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using BrimeRia.Infra.Communication.Client;
using BrimeRia.Infra.Security.Entities;

namespace Backend.Tests.BrimeRia
{
    [ServiceContract(Name = "IEcho", Namespace = "urn:tests")]
    public interface IEcho
    {
        [OperationContract]
        string Echo(string text);
    }

    /// <summary>
    /// Same contract name and namespace as IEcho, so BeginEcho and EndEcho form one Echo operation
    /// that the host's IEcho endpoint serves.
    /// </summary>
    [ServiceContract(Name = "IEcho", Namespace = "urn:tests")]
    public interface IEchoAsync
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginEcho(string text, AsyncCallback callback, object state);

        string EndEcho(IAsyncResult result);
    }

    /// <summary>
    /// Single is needed because ServiceHost is given this instance; WCF refuses a service instance
    /// with any other mode.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class EchoService : IEcho
    {
        public Action<OperationContext> Probe { get; set; }

        public string Echo(string text)
        {
            Probe?.Invoke(OperationContext.Current);
            return "echo:" + text;
        }
    }

    public sealed class EchoHost : IDisposable
    {
        readonly ServiceHost host;

        public EchoHost()
        {
            // Port 0 lets the system pick a free port, which is read and then released so
            // ServiceHost can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var uri = new Uri("http://127.0.0.1:" + port + "/echo");
            host = new ServiceHost(Service, uri);
            host.AddServiceEndpoint(typeof(IEcho), new BasicHttpBinding(), "");
            host.Open();
            Address = new EndpointAddress(uri);
        }

        public EchoService Service { get; } = new EchoService();

        public EndpointAddress Address { get; }

        public ObjectClient<T> Client<T>() where T : class
        {
            return new ObjectClient<T>(new BasicHttpBinding(), Address) { Token = new UserToken("token-1") };
        }

        public void Dispose()
        {
            host.Close();
        }
    }
}
